/*
 * Runs a window that installs a version pack archive in steps: check the package, confirm,
 * install, then report success or error. Each slow step runs on a pool thread through Task.Run.
 * Inside its try/catch it picks the next step as an action, then hands that action to the window's
 * Dispatcher, because the controls may only be touched on the UI thread. Steps are visual states
 * of LayoutRoot, and every step first moves to HideAllImages so images from the previous state are
 * cleared.
 */
using System.Windows;

using Docker.Core.VersionPacks;
using System;
using System.Threading.Tasks;

namespace Docker.WPF.VersionPack
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;

    public partial class VersionPackInstallWindow : Window
    {
        private readonly IVersionPacksHelper _versionPacksHelper;
        private string _archivePath;
        private VersionPackManifest _manifest;

        public VersionPackInstallWindow(IVersionPacksHelper versionPacksHelper)
        {
            InitializeComponent();
            _versionPacksHelper = versionPacksHelper;
        }

        /// <summary>
        /// The window is shown before the manifest is read, so the check-package state is visible
        /// while extraction runs.
        /// </summary>
        public void StartInstallation(string archivePath)
        {
            Show();
            _archivePath = archivePath;
            // Reset the dialog
            VisualStateManager.GoToElementState(LayoutRoot, "HideAllImages", false);
            VisualStateManager.GoToElementState(LayoutRoot, "CheckPackage", false);

            Task.Run(() =>
            {
                Action cont;
                try
                {
                    // _manifest is written on the pool thread and read only by the continuation
                    // that is queued to the dispatcher after this write.
                    _manifest = _versionPacksHelper.ExtractManifest(_archivePath);
                    cont = () => this.ShowConfirmInstallStep();
                }
                catch (Exception e)
                {
                    cont = () => this.ShowErrorStep(e.Message);
                }
                // Invoke runs outside the try, so an exception thrown by the UI step does not
                // become an error step.
                this.Dispatcher.Invoke(cont);
            });
        }

        private void ShowConfirmInstallStep()
        {
            VersionLabel.Content = _manifest.Name;
            DockerLabel.Content = _manifest.Docker.Version;
            KubernetesLabel.Content = _manifest.Kubernetes.Version;
            VisualStateManager.GoToElementState(LayoutRoot, "HideAllImages", false);
            VisualStateManager.GoToElementState(LayoutRoot, "ConfirmInstall", false);
        }

        private void ShowInProgressStep()
        {
            VisualStateManager.GoToElementState(LayoutRoot, "HideAllImages", false);
            VisualStateManager.GoToElementState(LayoutRoot, "InstallInProgress", false);
        }

        private void ShowSuccessStep()
        {
            VisualStateManager.GoToElementState(LayoutRoot, "HideAllImages", false);
            VisualStateManager.GoToElementState(LayoutRoot, "InstallComplete", false);
        }

        private void ShowErrorStep(string error)
        {
            ErrorLabel.Content = error;
            VisualStateManager.GoToElementState(LayoutRoot, "HideAllImages", false);
            VisualStateManager.GoToElementState(LayoutRoot, "InstallError", false);
        }

        /// <summary>
        /// Switches to the in-progress state at once on the UI thread, then installs in the
        /// background; if the install fails, its message is shown in the error step.
        /// </summary>
        private void ConfirmInstall_Click(object sender, RoutedEventArgs e)
        {
            ShowInProgressStep();
            Task.Run(() =>
            {
                Action cont;
                try
                {
                    _versionPacksHelper.InstallVersionPack(_archivePath);
                    cont = () => this.ShowSuccessStep();
                }
                catch (Exception err)
                {
                    cont = () => this.ShowErrorStep(err.Message);
                }
                this.Dispatcher.Invoke(cont);
            });
        }

        private void CancelInstall_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Enables the pack named in the manifest and closes the window without awaiting the
        /// returned task.
        /// </summary>
        private void EnableVersion_Click(object sender, RoutedEventArgs e)
        {
            _versionPacksHelper.EnableVersionPack(_manifest.Name);
            this.Close();
        }
    }
}
