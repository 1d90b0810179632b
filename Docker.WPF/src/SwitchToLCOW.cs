/*
 * Asks the user to confirm switching to Linux containers on Windows, warns that running containers
 * will stop, and returns the dialog's yes/no answer.
 */
namespace Docker.WPF
{    
    public static class SwitchToLCOW
    {
        public static bool ShowConfirm()
        {
            var confirm = new DialogBox();
            confirm.Title = "Switch to Linux containers on Windows";
            confirm.Message.Text = "Switch to Linux containers on Windows";
            confirm.Description = "You are about to switch to Linux containers on Windows tech preview feature. This will stop all your running containers and Windows containers will not work until you switch back to standard mode.\n\nAre you sure you want to continue?";
            // No image or button labels are set, so the dialog keeps whatever defaults DialogBox
            // provides.
            return confirm.ShowYesNo();
        }
    }
}
