/*
 * Provides two confirmation dialogs for switching between Linux and Windows container modes,
 * identical except for title, headline and description. Each returns the result of
 * ShowYesNoIfNotAutoConfirmed with the OK button relabelled Switch.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class SwitchToLinuxContainersBox
    {        
        public static bool ShowConfirm()
        {
            // Both boxes pass the same key DisplaySwitchWinLinContainers, so whatever that key
            // controls applies to the switch in either direction.
            return new DialogBox
            {
                Title = "Switch to Linux containers",
                Message = { Text = "Switch to Linux containers"},
                Description = "You are about to switch to Linux containers. Existing containers will continue to run, but you will not be able to manage them until you switch back to Windows containers. No data will be lost otherwise.\n\nDo you want to continue?",
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))},
                OkButton = { Content = "Switch"}
            }.ShowYesNoIfNotAutoConfirmed("DisplaySwitchWinLinContainers");
        }
    }

    // ReSharper disable once InconsistentNaming
    public static class SwitchToWindowsContainersBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Switch to Windows containers",
                Message = { Text = "Switch to Windows containers"},
                Description = "You are about to switch to Windows containers. Existing containers will continue to run, but you will not be able to manage them until you switch back to Linux containers. No data will be lost otherwise.\n\nDo you want to continue?",
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))},
                OkButton = { Content = "Switch"}
            }.ShowYesNoIfNotAutoConfirmed("DisplaySwitchWinLinContainers");
        }
    }
}
