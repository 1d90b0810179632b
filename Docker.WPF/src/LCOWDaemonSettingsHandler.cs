/*
 * Reads, checks and applies daemon JSON settings for the LCOW setup. Reads fall back to a built-in
 * default, and checks go through DaemonOptionsValidator. Applying records analytics, saves the
 * file, then restarts the daemon with the same JSON.
 */
using System;
using System.IO;
using System.Windows.Documents;
using Docker.Core;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
    class LCOWDaemonSettingsHandler : IDaemonSettingsHandler
    {
        private readonly IActions _actions;
        private readonly IAnalytics _analytics;
        private readonly DaemonOptionsValidator _validator;

        public LCOWDaemonSettingsHandler(IActions actions, IAnalytics analytics)
        {
            _actions = actions;
            _analytics = analytics;
            _validator = new DaemonOptionsValidator(Paths.WindowsDaemonOptionsFile);
        }

        public void SetDocumentationUrl(Hyperlink hyperlink)
        {
            hyperlink.NavigateUri = new Uri("https://docs.docker.com/engine/reference/commandline/dockerd/#windows-configuration-file");
        }

        public void ApplyDaemonJson(string json)
        {
            // Tracking runs before the write, so the event is recorded even if saving later
            // throws.
            _analytics.Track(AnalyticEvents.ActionSettingsChanged, _validator.TrackingProperties(json));
            // Creates the folder first, so the first save doesn't fail when it is missing.
            Paths.EnsureParentDirectoryIsCreated(Paths.LCOWDaemonConfigFile);
            File.WriteAllText(Paths.LCOWDaemonConfigFile, json);
            // Runs after the write, so the saved file already holds the new settings when the
            // restart starts.
            _actions.RestartDaemon(json);
        }

        public string GetDaemonJson()
        {
            try
            {
                return File.ReadAllText(Paths.LCOWDaemonConfigFile);
            }
            catch
            {
                // Any read failure, such as a missing or locked file, returns this default, so
                // callers always get JSON text.
                return @"{""registry-mirrors"":[],""insecure-registries"":[], ""debug"":true, ""experimental"": true}";
            }
        }

        public (DaemonOptionsValidator.Severity, string) Validate(string json)
        {
            return _validator.Check(json);
        }
    }
}
