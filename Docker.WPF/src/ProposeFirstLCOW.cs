/*
 * Offers the Linux Containers on Windows preview, warns that Windows containers stop working in
 * that mode, and returns the dialog's yes/no answer.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    public static class ProposeFirstLCOW
    {
        public static bool ShowConfirm()
        {
            var confirm = new DialogBox();
            confirm.Title = "Switch to Linux Containers on Windows";
            confirm.Message.Text = "You can use Linux Containers on Windows (Tech Preview)";
            confirm.Description = "Warning : Windows containers will not work until you switch back to standard mode.\n\nYou can switch to LCOW or switch back when you want in Settings.";
            confirm.OkButton.Content = "Try LCOW";
            confirm.CancelButton.Content = "Later";
            // This prompt uses the about-docker image rather than the Toolbox image used by the
            // migration prompts.
            confirm.Image.Source = new BitmapImage(new Uri("Images/about-docker.png", UriKind.Relative));
            return confirm.ShowYesNo();
        }
    }
}
