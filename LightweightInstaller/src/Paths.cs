/*
 * Builds paths under the user's roaming application data folder and creates the folder on every
 * read.
 */
using System;
using System.IO;

namespace LightweightInstaller
{
    static public class Paths
    {
        public static string LocalRoamingApplicationData
        {
            get
            {
                // Creating an existing directory does nothing, so repeated reads are harmless.
                return EnsureDirectoryIsCreated(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Docker"));
            }
        }
        public static string SettingsJson
        {
            get
            {
                return FullPath(LocalRoamingApplicationData, "settings.json");
            }
        }

        public static string EnsureDirectoryIsCreated(string directoryPath)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);
            directoryInfo.Create();
            return directoryPath;
        }

        public static string FullPath(params string[] args) => Path.GetFullPath(Path.Combine(args));
    }
}
