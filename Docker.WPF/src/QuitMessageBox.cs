/*
 * Provides two one-button dialogs that show a caller-supplied message: one is titled as an error
 * and has no image, the other is titled as a warning and uses the warning image. Neither returns
 * anything to the caller.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    public static class QuitMessageBox
    {
        public static void ShowOk(string message)
        {
            new DialogBox
            {
                Title = "Error",
                Message = { Text = "An error occurred" },
                Description = message,
            }.ShowOk();
        }
    }

    public static class WarnMessageBox
    {
        public static void ShowConfirm(string message)
        {
            new DialogBox
            {
                Title = "Warning",
                Message = { Text = "Warning" },
                Description = message,
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))}
            }.ShowOk();
        }
    }
}
