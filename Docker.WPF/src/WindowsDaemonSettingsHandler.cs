/*
 * Windows counterpart of the daemon settings handler. It validates JSON against the Windows
 * options file, returns the saved config or the defaults, and on apply tracks, writes and restarts
 * the daemon.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using Docker.Core;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
    internal class WindowsDaemonSettingsHandler : IDaemonSettingsHandler
    {
        private readonly IActions _actions;
        private readonly IAnalytics _analytics;
        private readonly DaemonOptionsValidator _validator;

        public WindowsDaemonSettingsHandler(IActions actions, IAnalytics analytics)
        {
            _actions = actions;
            _analytics = analytics;
            // Bound to the Windows options file, which is separate from the Windows config file
            // that is read and written.
            _validator = new DaemonOptionsValidator(Paths.WindowsDaemonOptionsFile);
        }

        public void SetDocumentationUrl(Hyperlink hyperlink)
        {
            hyperlink.NavigateUri = new Uri("https://docs.docker.com/engine/reference/commandline/dockerd/#daemon-configuration-file");
        }

        /// <summary>
        /// Analytics are recorded before the write. The directory is created so a first save does
        /// not fail, and the daemon restart follows the write so it picks up the new content.
        /// </summary>
        public void ApplyDaemonJson(string json)
        {
            _analytics.Track(AnalyticEvents.ActionSettingsChanged, _validator.TrackingProperties(json));
            Paths.EnsureParentDirectoryIsCreated(Paths.WindowsDaemonConfigFile);
            File.WriteAllText(Paths.WindowsDaemonConfigFile, json);
            _actions.RestartDaemon();
        }

        public string GetDaemonJson()
        {
            try
            {
                // A failed read, for example when no config exists yet, falls through to the
                // default options text.
                return File.ReadAllText(Paths.WindowsDaemonConfigFile);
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
