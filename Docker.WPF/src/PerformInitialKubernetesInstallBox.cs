/*
 * Asks whether to run the first cluster installation, warning that it takes minutes and needs
 * network access, and returns ShowYesNo's result with the OK button relabelled Install.
 */
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class PerformInitialKubernetesInstallBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Kubernetes cluster installation",
                Message = { Text = "Kubernetes cluster installation"},
                Description = "The initial Kubernetes cluster installation takes a few minutes and requires an Internet connection.\n\nInstall the Kubernetes cluster now?",
                Image = { Source = new BitmapImage(new System.Uri("Images/KubernetesLogo.png", System.UriKind.Relative))},
                OkButton = { Content = "Install"}
            }.ShowYesNo();
        }
    }
}
