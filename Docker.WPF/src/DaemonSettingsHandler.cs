/*
 * Backs the daemon settings editor for one container engine mode: it loads the current daemon
 * JSON, validates edits, applies them and points a hyperlink at the documentation. Applying sends
 * an analytics event, saves through the options loader (which checks enterprise rules) and then
 * restarts the daemon.
 */
using System;
using System.Windows.Documents;
using Docker.Core;
using Docker.WPF.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Docker.WPF
{
    class DaemonSettingsHandler
    {
        private readonly ContainerEngineMode _mode;
        private readonly IActions _actions;
        private readonly IAnalytics _analytics;
        private readonly DaemonOptionsValidator _validator;
        private readonly IDaemonOptionsLoader _daemonOptionsLoader;

        public DaemonSettingsHandler(ContainerEngineMode mode, IActions actions, IAnalytics analytics, IDaemonOptionsLoader daemonOptionsLoader,
            IEnterpriseConfigurationFileLoader enterpriseConfigurationFileLoader)
        {
            _mode = mode;
            _actions = actions;
            _analytics = analytics;
            _validator = new DaemonOptionsValidator(mode, enterpriseConfigurationFileLoader);
            _daemonOptionsLoader = daemonOptionsLoader;
        }

        public void SetDocumentationUrl(Hyperlink hyperlink)
        {
            hyperlink.NavigateUri = new Uri(Url(_mode));
        }

        /// <summary>
        /// The event is sent before saving, so it is tracked even if the save throws. The daemon
        /// restarts only after a successful save.
        /// </summary>
        public void ApplyDaemonJson(string json)
        {
            _analytics.Track(AnalyticEvents.ActionSettingsChanged, _validator.TrackingProperties(json));

            _daemonOptionsLoader.Save(_mode, new DaemonOptions(json));
            _actions.RestartDaemon();
        }
        public string GetDaemonJson()
        {
            return _daemonOptionsLoader.GetAsJson(_mode);
        }

        /// <summary>
        /// Returns the validator's severity and message and saves nothing.
        /// </summary>
        public (DaemonOptionsValidator.Severity, string) Validate(string json)
        {
            return _validator.Check(json);
        }

        /// <summary>
        /// Picks the documentation address by mode; any other mode throws DockerException.
        /// </summary>
        private string Url(ContainerEngineMode mode)
        {
            switch (_mode)
            {
                case ContainerEngineMode.Linux:
                    return "https://docs.example/engine/reference/commandline/daemon/#daemon-configuration-file";
                case ContainerEngineMode.Windows:
                    return "https://docs.example/engine/reference/commandline/daemon/#daemon-configuration-file";
                default:
                    throw new DockerException("Invalid mode, must be Linux or Windows");
            }
        }
    }
}
