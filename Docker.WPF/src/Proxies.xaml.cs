/*
 * Settings panel for HTTP proxies. It keeps a proxy view model as its DataContext. Refresh builds
 * the view model from the settings and the actions service, and both applying and change detection
 * are handed to that model.
 */
using System.Windows;
using System.Windows.Controls;
using Docker.Core;

namespace Docker.WPF
{
    public partial class ProxiesSettings : UserControl, IActivable
    {
        private readonly IActions _actions;
        private HttpProxySettingsViewModel Model
        {
            // The cast yields null if the DataContext is not set or is of another type.
            get => this.DataContext as HttpProxySettingsViewModel;
            set => this.DataContext = value;
        }

        public ProxiesSettings(IActions actions)
        {
            _actions = actions;
            InitializeComponent();
        }

        public void Refresh(Settings settings)
        {
            Model = HttpProxySettingsViewModel.Load(settings, _actions);
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            this.OnApply();
        }
        
        public void OnApply()
        {
            // The null-conditional operator makes Apply a no-op before Refresh has set a model.
            Model?.Apply();
        }

        public bool IsValid()
        {
            return true;
        }

        public bool HasChanged()
        {
            // Unlike OnApply, this dereferences Model directly, so Refresh must have run first.
            return Model.CheckIfSettingsChanged();
        }
    }
}
