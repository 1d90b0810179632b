/*
 * Asks for confirmation before a factory reset, warning that local containers and images are
 * destroyed, and returns ShowYesNo's result with the OK button relabelled Reset.
 */
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class ResetToDefaultBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Reset to factory defaults",
                Message = { Text = "Reset Docker to factory defaults"},
                Description = "You are about to reset Docker. A factory reset destroys all Docker containers and images local to the machine, and restores the application to its original state, as when it was first installed.\n\nDo you want to continue?",
                Image = { Source = new BitmapImage(new System.Uri("Images/WhaleWarning.png", System.UriKind.Relative))},
                OkButton = { Content = "Reset"}
            }.ShowYesNo();
        }
    }
}
