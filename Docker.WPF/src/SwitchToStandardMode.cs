/*
 * Asks the user to confirm returning to standard mode, warns that running containers will stop,
 * and returns the dialog's yes/no result.
 */
namespace Docker.WPF
{    
    public static class SwitchToStandardMode
    {
        public static bool ShowConfirm()
        {
            var confirm = new DialogBox();
            confirm.Title = "Switch to Standard mode (Linux VM/Windows daemon)";
            confirm.Message.Text = "Switch to Standard mode (Linux VM/Windows daemon)";
            confirm.Description = "You are about to switch to standard mode. This will stop all your running containers.\n\nAre you sure you want to continue?";
            // As in the LCOW switch prompt, the default image and button labels are kept.
            return confirm.ShowYesNo();
        }
    }
}
