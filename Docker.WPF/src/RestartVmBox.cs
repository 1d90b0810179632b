/*
 * Asks for confirmation before a restart, warning that running containers stop, and returns the
 * result of ShowYesNoIfNotAutoConfirmed called with the key DisplayRestartDialog and the OK button
 * relabelled Restart.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class RestartVmBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Restart Docker",
                Message = { Text = "Restart Docker"},
                Description = "You are about to restart Docker. A restart stops all running containers. No data will be lost otherwise.\n\nDo you want to continue?",
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))},
                OkButton = { Content = "Restart"}
            }.ShowYesNoIfNotAutoConfirmed("DisplayRestartDialog");
        }
    }
}
