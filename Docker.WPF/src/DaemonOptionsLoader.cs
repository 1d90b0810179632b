/*
 * Loads and saves the daemon options file for each container engine mode, with one file for Linux
 * and one for Windows. Get reads the file and verifies it against the enterprise configuration. If
 * that fails and no file is present, Get builds defaults, applies enterprise overrides, saves them
 * and records the file's write date in the settings field for that mode. Save verifies before
 * writing, so defaults pass the same check as user edits.
 */
using System;
using System.IO;
using Docker.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.WPF
{
    class DaemonOptionsLoader : IDaemonOptionsLoader
    {
        private readonly IEnterpriseConfigurationFileLoader _enterpriseConfigurationFileLoader;
        private readonly ISettingsLoader _settingsLoader;
        private readonly Channel _channel;
        private readonly Core.Enterprise _enterprise;
        private readonly CommandLineOptions _commandLineOptions;

        public DaemonOptionsLoader(IEnterpriseConfigurationFileLoader enterpriseConfigurationFileLoader, ISettingsLoader settingsLoader, Channel channel, Core.Enterprise enterprise, CommandLineOptions commandLineOptions)
        {
            _enterpriseConfigurationFileLoader = enterpriseConfigurationFileLoader;
            _settingsLoader = settingsLoader;
            _channel = channel;
            _enterprise = enterprise;
            _commandLineOptions = commandLineOptions;
        }

        /// <summary>
        /// Any mode other than Linux or Windows throws. Inside Get this throw is caught, but the
        /// second call in the catch throws again, so the caller still gets this DockerException.
        /// </summary>
        private string FileName(ContainerEngineMode mode)
        {
            switch (mode)
            {
                case ContainerEngineMode.Linux:
                    return Paths.LinuxDaemonConfigFile;
                case ContainerEngineMode.Windows:
                    return Paths.WindowsDaemonConfigFile;
                default:
                    throw new DockerException("Invalid mode, must be Linux or Windows");
            }
        }

        public DaemonOptions Get(ContainerEngineMode mode)
        {
            var enterprise = _enterpriseConfigurationFileLoader.Get();

            try
            {
                var options = new DaemonOptions(File.ReadAllText(FileName(mode)));
                enterprise?.VerifyDaemonOptions(mode, options);

                return options;
            }
            catch
            {
                // Only a missing file leads to defaults; read, parse and verification errors on an
                // existing file rethrow.
                if (!File.Exists(FileName(mode)))
                {
                    // This is a dev build only when the channel is not stable and enterprise is
                    // not activated; a stable channel gives false whatever the enterprise state.
                    var isDevBuild = !_channel.IsStable() && !_enterprise.IsActivated;
                    var options = new DaemonOptions(_commandLineOptions.AddHostDockerInternalRegistry, isDevBuild);
                    enterprise?.OverrideDaemonOptions(mode, options);

                    try
                    {
                        this.Save(mode, options);
                        // The date goes to the settings field of the mode whose file was just
                        // written. No default case is needed because FileName has already rejected
                        // other modes.
                        switch (mode)
                        {
                            case ContainerEngineMode.Linux:
                                _settingsLoader.SaveChanges((settings) => settings.LinuxDaemonConfigCreationDate = SettingsLoader.LastWriteFileDate(FileName(mode)));
                                break;
                            case ContainerEngineMode.Windows:
                                _settingsLoader.SaveChanges((settings) => settings.WindowsDaemonConfigCreationDate = SettingsLoader.LastWriteFileDate(FileName(mode)));
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        throw new DockerException("Could not save daemon configuration to " + FileName(mode) + ": " + e.Message, e);
                    }

                    return options;
                }
                throw;
            }
        }

        public string GetAsJson(ContainerEngineMode mode)
        {
            return Get(mode).Json;
        }

        public void Save(ContainerEngineMode mode, DaemonOptions options)
        {
            var enterprise = _enterpriseConfigurationFileLoader.Get();
            enterprise?.VerifyDaemonOptions(mode, options);


            // The parent directory is created first. The JSON is then parsed again and written
            // indented, replacing any existing file.
            using (StreamWriter file = File.CreateText(Paths.EnsureParentDirectoryIsCreated(FileName(mode))))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                serializer.Serialize(file, JObject.Parse(options.Json));
            }
        }
    }
}
