/*
 * Shows Kubernetes installation progress in a window that follows status changes. The constructor
 * applies the current state once and then subscribes, so the window is correct before the first
 * event arrives. Each update is queued on the window's dispatcher: Running shows completion, and
 * any other status shows progress. Closing hides the window instead of destroying it.
 */
namespace Docker.WPF
{
    using System;
    using System.Windows;

    /// <summary>
    /// Interaction logic for KubernetesInstallModal.xaml
    /// </summary>
    public partial class KubernetesInstallModal : Window
    {
        public KubernetesInstallModal(IKubernetesState kubernetesState)
        {
            this.InitializeComponent();
            this.OnKubernetesStatusChangeHandler(kubernetesState.GetCurrentState());
            kubernetesState.OnStatusChange += this.OnKubernetesStatusChangeHandler;
        }

        /// <summary>
        /// ShowDialog blocks the caller until the dialog ends, and Activate runs only after that.
        /// </summary>
        public void Open()
        {
            this.ShowDialog();
            this.Activate();
        }

        private void OnKubernetesStatusChangeHandler(KubernetesStatus status)
        {
            // BeginInvoke queues the control updates on the window's UI thread, so the status
            // event can be raised from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (status == KubernetesStatus.Running)
                {
                    this.TitleText.Text = "Installation complete!";
                    this.StatusText.Text = "Kubernetes successfully installed.";
                    this.ProgressBar.Visibility = Visibility.Hidden;
                    this.CloseButton.Content = "Close";
                }
                else
                {
                    this.TitleText.Text = "Cluster installation in progress";
                    this.StatusText.Text = "Waiting for Kubernetes to be up and running.";
                    this.ProgressBar.Visibility = Visibility.Visible;
                    this.CloseButton.Content = "Run in the background";
                }
            }));
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive, so Open can show it again and status
        /// updates still reach it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
