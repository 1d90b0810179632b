/*
 * Drives the Kubernetes settings panel, where the user enables Kubernetes, chooses whether its
 * system containers are shown, and picks Swarm or Kubernetes as the stack orchestrator. Refresh
 * loads the saved settings into the controls. Every click then runs HasChanged, which compares the
 * controls with the saved settings and with the CLI config's orchestrator, and enables OK only if
 * something differs. OnApply writes the orchestrator, requests the new Kubernetes state, opens the
 * install modal on a first enable, and saves the system-containers flag. Status events from the
 * Kubernetes state disable the whole panel while Kubernetes is starting or stopping.
 */
namespace Docker.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ClientConfig;
    using Core;
    using Tracking;

    public partial class KubernetesSettings : UserControl, IActivable
    {
        private readonly ISettingsLoader _settingsLoader;
        private readonly IDriverClient _driverClient;
        private readonly IKubernetesState _kubernetesState;
        private readonly IAnalytics _analytics;
        private readonly KubernetesInstallModal _kubernetesInstallModal;
        private readonly IDockerCLISettings _dockerCLISettings;

        public KubernetesSettings(ISettingsLoader settingsLoader, IDriverClient driverClient, IKubernetesState kubernetesState, IAnalytics analytics, KubernetesInstallModal kubernetesInstallModal, IDockerCLISettings dockerCLISettings)
        {
            _settingsLoader = settingsLoader;
            _driverClient = driverClient;
            _kubernetesState = kubernetesState;
            _analytics = analytics;
            _kubernetesInstallModal = kubernetesInstallModal;
            _dockerCLISettings = dockerCLISettings;
            InitializeComponent();
            // The status handler only queues work on the dispatcher, so the panel can follow
            // status changes from the moment it is built.
            kubernetesState.OnStatusChange += this.OnKubernetesStatusChange;
        }

        private void EnableKubernetesBox_Checked(object sender, RoutedEventArgs e)
        {
            this.RefreshKubernetesContainerBoxState();
        }

        internal void OnKubernetesStatusChange(KubernetesStatus status)
        {
            // BeginInvoke queues the update onto the control's UI thread and returns before it
            // runs, so the event can be raised from any thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The panel is disabled only for Starting and Stopping; every other status enables
                // it again.
                this.IsEnabled = status != KubernetesStatus.Starting && status != KubernetesStatus.Stopping;
            }));
        }

        public void Refresh(Settings settings)
        {
            this.EnableKubernetesBox.IsChecked = settings.KubernetesEnabled;
            this.ShowKubernetesContainersBox.IsChecked = settings.ShowKubernetesSystemContainers;
            this.RefreshKubernetesContainerBoxState();
            this.HasChanged();
        }

        private void RefreshKubernetesContainerBoxState()
        {
            // An indeterminate (null) checkbox counts as Kubernetes being disabled.
            bool kubeEnabled = this.EnableKubernetesBox.IsChecked ?? false;
            this.ShowKubernetesContainersBox.IsEnabled = kubeEnabled;
            this.kubeOrchestrator.IsEnabled = kubeEnabled;
            this.SwarmOrchestrator.IsEnabled = kubeEnabled;
            // Both orchestrator checks are reloaded from the CLI config here, which discards any
            // unsaved orchestrator pick; a config value other than "swarm" or "kubernetes" leaves
            // both unchecked.
            this.SwarmOrchestrator.IsChecked = _dockerCLISettings.LoadConfig().StackOrchestrator == "swarm";
            this.kubeOrchestrator.IsChecked = _dockerCLISettings.LoadConfig().StackOrchestrator == "kubernetes";
            this.HasChanged();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnApply();
        }
        
        public void OnApply()
        {
            var settings = _settingsLoader.Get();
            
            var newKubernetesValue = this.EnableKubernetesBox.IsChecked ?? false;
            var newShowSystemContainersValue = this.ShowKubernetesContainersBox.IsChecked ?? false;

            var kubeEnableChanged = settings.KubernetesEnabled != newKubernetesValue;
            var needsShowContainersChange = settings.ShowKubernetesSystemContainers != newShowSystemContainersValue;
            // The first-install path runs only when Kubernetes is being switched on and has never
            // been installed; for example, saved Enabled false, box checked and
            // InitialInstallPerformed false gives true.
            var needsInitialInstall = !settings.KubernetesInitialInstallPerformed && kubeEnableChanged && newKubernetesValue;

            // Short-circuit evaluation means the confirmation box is shown only when an initial
            // install is needed.
            bool shouldContinue = !needsInitialInstall || PerformInitialKubernetesInstallBox.ShowConfirm();
            this.OkButton.IsEnabled = false;
            // The orchestrator is written before the cancel check, so declining the confirmation
            // still saves it; anything but a checked Kubernetes option is stored as "swarm".
            this._kubernetesState.UpdateDockerConfigOrchestrator(this.kubeOrchestrator.IsChecked == true ? "kubernetes" : "swarm");

            // Cancelling skips both the Kubernetes state change and the system-containers save.
            if (!shouldContinue)
            {
                return;
            }

            if (kubeEnableChanged)
            {
                this._kubernetesState.ChangeState(newKubernetesValue);
                if (needsInitialInstall)
                {
                    _kubernetesInstallModal.Open();
                }
            }

            if (needsShowContainersChange)
            {
                // The driver is told about the new flag before the setting is persisted.
                this._driverClient.ToggleShowKubernetesSystemContainers(newShowSystemContainersValue);
                this._settingsLoader.SaveChanges(s => { s.ShowKubernetesSystemContainers = newShowSystemContainersValue; }, _analytics);
            }
        }

        public bool IsValid()
        {
            return true;
        }

        public bool HasChanged()
        {
            var oldSettings = _settingsLoader.Get();
            var currentSettings = _dockerCLISettings.LoadConfig();
            var currentState = _kubernetesState.GetCurrentState();
            
            // Unchecking Kubernetes forces Swarm, so this query also changes the controls.
            if(this.EnableKubernetesBox.IsChecked == false)
            {
                this.SwarmOrchestrator.IsChecked = true;
                this.kubeOrchestrator.IsChecked = false;
            }

            var orchestratorChanged = false;
            // Any other orchestrator value in the CLI config leaves orchestratorChanged false.
            switch (currentSettings.StackOrchestrator)
            {
                case "kubernetes":
                    orchestratorChanged = this.kubeOrchestrator.IsChecked == false;
                    break;
                case "swarm":
                    orchestratorChanged = this.SwarmOrchestrator.IsChecked == false;
                    break;
            }            

            // OK is enabled only when Kubernetes is neither starting nor stopping and at least one
            // of the three values differs; for example, saved Enabled true with the box unchecked
            // enables it.
            this.OkButton.IsEnabled = currentState != KubernetesStatus.Starting && currentState != KubernetesStatus.Stopping && (oldSettings.KubernetesEnabled != (this.EnableKubernetesBox.IsChecked ?? false)
                                      || oldSettings.ShowKubernetesSystemContainers != (this.ShowKubernetesContainersBox.IsChecked ?? false) || orchestratorChanged);
            return this.OkButton.IsEnabled;
        }
        
        /// <summary>
        /// All four click handlers do the same thing: they re-run HasChanged so the OK button
        /// follows every edit.
        /// </summary>
        private void EnableKubernetesBox_Click(object sender, RoutedEventArgs e)
        {
            this.HasChanged();
        }

        private void ShowKubernetesContainersBox_Click(object sender, RoutedEventArgs e)
        {
            this.HasChanged();
        }

        private void KubeOrchestrator_Click(object sender, RoutedEventArgs e)
        {
            this.HasChanged();
        }

        private void SwarmOrchestrator_Click(object sender, RoutedEventArgs e)
        {
            this.HasChanged();
        }
    }
}
