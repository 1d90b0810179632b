/*
 * Settings page with three actions, each asked to confirm first: reset everything to defaults,
 * reset the Kubernetes cluster and restart the VM. It has nothing to refresh, validate or apply.
 * The Kubernetes reset row is shown only while that feature is enabled, and it follows later
 * activation changes.
 */
using System;
using Docker.Core;
using System.Windows;
using System.Windows.Controls;

namespace Docker.WPF
{
    public partial class ResetSettings : UserControl, IActivable
    {
        private readonly IActions _actions;
        private readonly LocalUserCleanup _userCleanup;
        private readonly IKubernetesState _kubernetesState;

        public ResetSettings(IActions actions, LocalUserCleanup userCleanup, IKubernetesState kubernetesState)
        {
            _actions = actions;
            _userCleanup = userCleanup;
            _kubernetesState = kubernetesState;
            InitializeComponent();

            // Sizes the row for the current state before subscribing, so the page is right from
            // the start and stays in sync afterwards.
            OnKubernetesActivationChange(kubernetesState.IsFeatureEnabled());
            kubernetesState.OnActivationChange += OnKubernetesActivationChange;
        }

        private void OnKubernetesActivationChange(bool enabled)
        {
            // Posted to the Dispatcher so the row height always changes on the UI thread, whatever
            // thread raises the event. A height of 0 hides the row, and 26 shows it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ResetKubeRow.Height = new GridLength(enabled ? 26 : 0);
            }));
        }

        public void Refresh(Core.Settings settings)
        {
            // NOOP
        }

        public bool HasChanged()
        {
            return false;
        }

        public bool IsValid()
        {
            return false;
        }

        public void OnApply()
        {
            // NOOP
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (ResetToDefaultBox.ShowConfirm())
            {
                // Kubernetes is switched off first, then settings are reset, and local user
                // cleanup runs last.
                _kubernetesState.ChangeState(false);
                _actions.ResetToDefault();
                _userCleanup.Proceed();
            }
        }

        private void ResetClusterButton_Click(object sender, RoutedEventArgs e)
        {
            if (ResetKubernetesClusterBox.ShowConfirm())
            {
                _kubernetesState.ResetKubernetes();
            }
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            if (RestartVmBox.ShowConfirm())
            {
                _actions.RestartVm(null);
            }
        }
    }
}
