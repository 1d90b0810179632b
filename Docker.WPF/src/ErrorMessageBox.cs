/*
 * Shows an error dialog with the given message and description, a warning image and a single OK
 * button.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    public static class ErrorMessageBox
    {
        public static void ShowOk(string message, string description)
        {
            var dialog = new DialogBox();
            dialog.Title = "Error";
            dialog.Message.Text = message;
            dialog.Description = description;
            dialog.Image.Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative));
            dialog.ShowOk();
        }
    }
}
