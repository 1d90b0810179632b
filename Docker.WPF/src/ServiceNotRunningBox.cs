/*
 * Asks whether to start the stopped background service, noting that elevation will be requested,
 * and returns ShowYesNo's result with the buttons relabelled Start and Quit.
 */
using System.Windows;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    public static class ServiceNotRunningBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Service is not running",
                Message = { Text = "Service is not running"},
                Description = "Docker for Windows service is not running, would you like to start it? Windows will ask you for elevated access.",
                OkButton = { Content = "Start"},
                CancelButton = { Content = "Quit"}
            }.ShowYesNo();
        }
    }
}
