/*
 * Shows a first-start prompt offering to copy data from a local machine named "default", set up
 * like the plain Toolbox import dialog but with Copy and No as its button labels.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{    
    public static class ImportFromToolBoxOnFirstStart
    {
        public static bool ShowConfirm()
        {
            var confirm = new DialogBox();
            confirm.Title = "Toolbox migration";
            confirm.Message.Text = "Toolbox migration assistant";
            confirm.Description = "A local machine named \"default\" has been found. It is probably the one hosting your Docker images and containers if you previously used Docker Toolbox. Do you want to copy data from that machine?";
            confirm.Image.Source = new BitmapImage(new Uri("Images/toolbox.png", UriKind.Relative));
            confirm.OkButton.Content = "Copy";
            // Unlike the plain import prompt, the cancel button's label is also replaced here.
            confirm.CancelButton.Content = "No";
            return confirm.ShowYesNo();
        }
    }
}
