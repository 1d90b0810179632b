/*
 * Reads and writes the settings as indented JSON under one lock shared by the whole process.
 * Because of that lock, the read-modify-write in SaveChanges cannot interleave with a Get, save or
 * delete from another loader instance. Delete can keep the engine mode and nothing else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Docker.Core;
using Docker.WPF.Tracking;
using Newtonsoft.Json;

namespace Docker.WPF
{
    /// <summary>
    /// Keeps the settings in settings.json; a missing file reads as the defaults.
    /// </summary>
    public class SettingsLoader : ISettingsLoader
    {
        /// <summary>
        /// Static so that all instances share it. The lock is reentrant on the same thread, which
        /// lets SaveChanges and Delete call Get while they hold it.
        /// </summary>
        private static readonly object _fileLock = new object();

        public Settings Get()
        {
            lock (_fileLock)
            {
                if (!File.Exists(Paths.SettingsFile))
                {
                    return new Settings();
                }
                // A file that holds the JSON literal null deserializes to null and also falls back
                // to the defaults.
                return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Paths.SettingsFile)) ?? new Settings();
            }
        }

        public string GetAsJson()
        {
            return JsonConvert.SerializeObject(Get(), Formatting.Indented);
        }

        public void SaveChanges(Action<Settings> changes, IAnalytics analytics = null)
        {
            lock (_fileLock)
            {
                var settings = Get();
                changes(settings);
                Save(settings);
            }
            // Tracked only after the write succeeded, and outside the lock.
            analytics?.Track(AnalyticEvents.ActionSettingsChanged);
        }

        public void Delete(bool keepCurrentEngineInfo = false)
        {
            lock (_fileLock)
            {
                var engineMode = Get().EngineMode;
                File.Delete(Paths.SettingsFile);
                if (keepCurrentEngineInfo)
                {
                    // Writes a new file with default values except for the engine mode read before
                    // the delete.
                    Save(new Settings { EngineMode = engineMode });
                }
            }
        }

        private static void Save(Settings settings)
        {
            File.WriteAllText(Paths.EnsureParentDirectoryIsCreated(Paths.SettingsFile), JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }
}
