/*
 * Builds the file and folder paths the program uses from three roots. The roaming application-data
 * Docker folder holds per-user state, the program's base directory holds shipped resources, and
 * the user profile holds the client configuration. Each property is computed on every read, so an
 * environment change such as DOCKER_CONFIG takes effect on the next call.
 * EnsureParentDirectoryIsCreated is the one step that touches the disk.
 */
using System;
using System.IO;

namespace Docker.Core
{
    /// <summary>
    /// User files live under the user's application-data folder; schemas and resources ship beside
    /// the program.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The roaming per-user folder plus Docker, typically %APPDATA%\Docker.
        /// </summary>
        private static string AppData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Docker");
        /// <summary>
        /// The running app domain's base directory; Path.Combine copes with its trailing separator.
        /// </summary>
        private static string ProgramDir => AppDomain.CurrentDomain.BaseDirectory;
        private static string UserProfile => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public static string SettingsFile => Path.Combine(AppData, "settings.json");
        public static string LogFilename => Path.Combine(AppData, "log.txt");
        /// <summary>
        /// DOCKER_CONFIG names the client's configuration folder, as the client itself reads it.
        /// </summary>
        public static string DockerClientConfigFile => Path.Combine(Environment.GetEnvironmentVariable("DOCKER_CONFIG") ?? Path.Combine(UserProfile, ".docker"), "config.json");
        /// <summary>
        /// Each engine setup keeps its own daemon file under AppData, so switching engines does not
        /// overwrite another setup's configuration.
        /// </summary>
        public static string LinuxDaemonConfigFile => Path.Combine(AppData, "daemon.json");
        public static string WindowsDaemonConfigFile => Path.Combine(AppData, "windows-daemon.json");
        public static string LCOWDaemonConfigFile => Path.Combine(AppData, "lcow-daemon.json");
        public static string LinuxDaemonOptionsFile => InResourcesDir("linux-daemon-options.json");
        public static string WindowsDaemonOptionsFile => InResourcesDir("windows-daemon-options.json");
        public static string DockerWincred => Path.Combine(ProgramDir, "resources", "bin", "docker-credential-wincred.exe");
        public static string KitematicPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Kitematic", "Kitematic.exe");

        /// <summary>
        /// The file name is combined under resources, so "components.json" becomes
        /// &lt;ProgramDir&gt;\resources\components.json.
        /// </summary>
        public static string InResourcesDir(string fileName)
        {
            return Path.Combine(ProgramDir, "resources", fileName);
        }

        /// <summary>
        /// One folder per installed version; version "18.09" gives ...\Docker\version-packs\18.09.
        /// </summary>
        public static string VersionPackFolder(string version)
        {
            return Path.Combine(AppData, "version-packs", version);
        }

        /// <summary>
        /// The installed version packs and each one's disk (VersionPackConfig as JSON).
        /// </summary>
        public static string VersionPackConfigFile => Path.Combine(AppData, "version-packs.json");

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so this can run before
        /// every write. The path is returned unchanged so the call can wrap the write, as Logger
        /// does.
        /// </summary>
        public static string EnsureParentDirectoryIsCreated(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }
    }
}
