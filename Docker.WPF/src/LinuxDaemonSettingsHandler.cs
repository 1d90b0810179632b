/*
 * Reads, checks and writes the Linux daemon JSON configuration. Validation uses the Linux options
 * file, and applying JSON records analytics, saves it and restarts the daemon.
 */
using System;
using System.IO;
using System.Windows.Documents;
using Docker.Core;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
    internal class LinuxDaemonSettingsHandler : IDaemonSettingsHandler
    {
        private readonly IActions _actions;
        private readonly IAnalytics _analytics;
        private readonly DaemonOptionsValidator _validator;

        public LinuxDaemonSettingsHandler(IActions actions, IAnalytics analytics)
        {
            _actions = actions;
            _analytics = analytics;
            // The validator gets the options file path, not the config file that is read and
            // written below.
            _validator = new DaemonOptionsValidator(Paths.LinuxDaemonOptionsFile);
        }

        public void SetDocumentationUrl(Hyperlink hyperlink)
        {
            hyperlink.NavigateUri = new Uri("https://docs.docker.com/engine/reference/commandline/dockerd/#daemon-configuration-file");
        }

        /// <summary>
        /// Tracks the change before writing. Creating the parent directory lets the first save
        /// succeed, and the restart comes last so the daemon starts with the new file.
        /// </summary>
        public void ApplyDaemonJson(string json)
        {
            _analytics.Track(AnalyticEvents.ActionSettingsChanged, _validator.TrackingProperties(json));
            Paths.EnsureParentDirectoryIsCreated(Paths.LinuxDaemonConfigFile);
            File.WriteAllText(Paths.LinuxDaemonConfigFile, json);
            _actions.RestartDaemon();
        }

        public string GetDaemonJson()
        {
            try
            {
                // Any read error, such as a missing file, is swallowed, and the default options
                // text is returned.
                return File.ReadAllText(Paths.LinuxDaemonConfigFile);
            }
            catch
            {
            }
            return DaemonOptions.Default;
        }

        public (DaemonOptionsValidator.Severity, string) Validate(string json)
        {
            return _validator.Check(json);
        }
    }
}
