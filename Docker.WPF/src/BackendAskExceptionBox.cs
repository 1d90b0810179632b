/*
 * Asks a yes/no question whose text comes entirely from the caller and returns the bool from
 * ShowYesNo; the headline is set empty and the caller's message goes in the description.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    public static class BackendAskExceptionBox
    {
        public static bool Ask(string message)
        {
            return new DialogBox
            {
                Title = "Docker for Windows",
                Message = { Text = "" },
                Description = message,
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))}
            }.ShowYesNo();
        }
    }
}
