/*
 * Holds editable copies of the four proxy settings for binding, and each setter raises a change
 * notification. Load copies the values from a Settings object and keeps the actions for later.
 * Apply hands the current values to a VM restart that writes them into the settings.
 * CheckIfSettingsChanged rereads the stored settings and compares all four values, so it reports
 * edits not yet saved.
 */
using Docker.Core;

namespace Docker.WPF
{
    /// <summary>
    /// The proxy the VM uses: the system's, or the manual http, https and exclusion values.
    /// </summary>
    public class HttpProxySettingsViewModel : BindableBase
    {
        /// <summary>
        /// Load is the only place that assigns this, so Apply needs an instance created by Load.
        /// </summary>
        private IActions _actions;
        private bool _useHttpProxy;
        private string _proxyHttp;
        private string _proxyHttps;
        private string _proxyExclude;

        public bool UseHttpProxy
        {
            get => _useHttpProxy;
            set { _useHttpProxy = value; OnPropertyChanged(); }
        }

        public string ProxyHttp
        {
            get => _proxyHttp;
            set { _proxyHttp = value; OnPropertyChanged(); }
        }

        public string ProxyHttps
        {
            get => _proxyHttps;
            set { _proxyHttps = value; OnPropertyChanged(); }
        }

        public string ProxyExclude
        {
            get => _proxyExclude;
            set { _proxyExclude = value; OnPropertyChanged(); }
        }

        public static HttpProxySettingsViewModel Load(Settings settings, IActions actions)
        {
            // The initializer can set the private field because Load is inside the class; the
            // property setters raise notifications before anything can be listening.
            return new HttpProxySettingsViewModel
            {
                _actions = actions,
                UseHttpProxy = settings.UseHttpProxy,
                ProxyHttp = settings.ProxyHttp,
                ProxyHttps = settings.ProxyHttps,
                ProxyExclude = settings.ProxyExclude
            };
        }

        /// <summary>
        /// The VM restart saves the values, as ResetSettings' restart does, without waiting for it.
        /// </summary>
        public void Apply()
        {
            // The properties are read when the lambda runs, not when Apply is called.
            _actions.RestartVm(settings =>
            {
                settings.UseHttpProxy = UseHttpProxy;
                settings.ProxyHttp = ProxyHttp;
                settings.ProxyHttps = ProxyHttps;
                settings.ProxyExclude = ProxyExclude;
            });
        }

        public bool CheckIfSettingsChanged()
        {
            // Reads the file again on each call, so the comparison is against what is stored now,
            // not what Load saw. A stored null ProxyHttp compared with an edited "" counts as a
            // change.
            var settings = new SettingsLoader().Get();
            return settings.UseHttpProxy != UseHttpProxy
                || settings.ProxyHttp != ProxyHttp
                || settings.ProxyHttps != ProxyHttps
                || settings.ProxyExclude != ProxyExclude;
        }
    }
}
