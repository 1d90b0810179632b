/*
 * Builds a confirmation dialog asking whether to import Docker Toolbox content, fills in its
 * title, texts, image and confirm-button label, then returns the dialog's yes/no result.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{    
    public static class ImportFromToolBox
    {
        public static bool ShowConfirm()
        {
            var confirm = new DialogBox();
            confirm.Title = "Toolbox migration";
            confirm.Message.Text = "Import Docker Toolbox content";
            confirm.Description = "This will import the \"default\" Docker Toolbox VirtualBox machine images and containers. The VirtualBox VM will not be deleted";
            confirm.Image.Source = new BitmapImage(new Uri("Images/toolbox.png", UriKind.Relative));
            confirm.OkButton.Content = "Import";
            // The caller receives ShowYesNo's bool unchanged; the dialog is not kept after this
            // call.
            return confirm.ShowYesNo();
        }
    }
}
