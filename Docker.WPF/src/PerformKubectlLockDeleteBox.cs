/*
 * Asks the user whether to unlock a config lock that has been held for a long time, with the OK
 * button relabelled Unlock, and returns the result of the Yes/No dialog.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    public static class PerformKubectlLockDeleteBox
    {
        public static bool ShowConfirm()
        {
            var dialog = new DialogBox();
            dialog.Title = "The kubectl config is locked";
            dialog.Message.Text = "The kubectl config is locked.";
            dialog.Image.Source = new BitmapImage(new Uri("Images/KubernetesLogo.png", UriKind.Relative));

            dialog.RichDescription = new Paragraph[]{
                new Paragraph { Inlines = { new Run ("The kubectl config cannot be modified while the lock is held. The lock has been held for a long time which means it may have leaked.") } },
                new Paragraph {Inlines = { new Run ("Unlock the config?") } }
            };
            dialog.OkButton.Content = "Unlock";
            return dialog.ShowYesNo();
        }
    }
}
