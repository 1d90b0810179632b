/*
 * Shows a one-button informational dialog about running Linux containers alongside Windows
 * containers, with a fixed description and an illustration loaded from a relative image path;
 * nothing is returned to the caller.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class LCOWPlatformInfoMessageBox
    {
        public static void Show()
        {
            new DialogBox
            {
                Title = "Linux Containers on Windows",
                Message = { Text = "Linux Containers on Windows" },
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWithBook.png", UriKind.Relative)) },
                Description = "LCOW containers can now be run alongside Windows containers. This is an experimental feature.\n\nWhen in Windows container mode, use '--platform=linux' to run Linux containers.\n\nIf you pull LCOW images and later disable the 'experimental' option, you must also reset to factory defaults otherwise the Windows daemon will be unable to start."
            }.ShowOk();
        }
    }
}
