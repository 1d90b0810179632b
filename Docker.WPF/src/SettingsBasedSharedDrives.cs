/*
 * Exposes the shared-drive flags kept in the application settings: List reads the settings'
 * name-to-enabled dictionary, and SetShared updates one entry through the settings loader with
 * analytics.
 */
using System.Collections.Generic;
using Docker.Core;
using Docker.WPF;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
    public class SettingsBasedSharedDrives : ISharedDrives
    {
        private readonly ISettingsLoader _settingsLoader;
        private readonly IAnalytics _analytics;

        public SettingsBasedSharedDrives(ISettingsLoader settingsLoader, IAnalytics analytics)
        {
            _settingsLoader = settingsLoader;
            _analytics = analytics;
        }

        public Dictionary<string, bool> List()
        {
            return _settingsLoader.Get().SharedDrives;
        }

        public void SetShared(string shareName, bool enabled)
        {
            // Indexer assignment adds a new drive name or overwrites an existing one, so repeating
            // a name updates it instead of throwing.
            _settingsLoader.SaveChanges(a => { a.SharedDrives[shareName] = enabled; }, _analytics);
        }
    }
}
