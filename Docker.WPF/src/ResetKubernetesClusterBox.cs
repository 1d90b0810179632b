/*
 * Asks for confirmation before resetting the cluster, warning that all stacks and cluster
 * resources are deleted, and returns ShowYesNo's result with the OK button relabelled Reset.
 */
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class ResetKubernetesClusterBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Reset Kubernetes cluster",
                Message = { Text = "Reset Kubernetes cluster"},
                Description = "You are about to reset the Kubernetes cluster. All stacks and Kubernetes resources will be deleted.\n\nDo you want to continue?",
                Image = { Source = new BitmapImage(new System.Uri("Images/WhaleWarning.png", System.UriKind.Relative))},
                OkButton = { Content = "Reset"}
            }.ShowYesNo();
        }
    }
}
