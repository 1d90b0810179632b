/*
 * Loads and saves the client CLI options file and enforces the enterprise configuration when one
 * is present. Get reads the file with retries and verifies it. If the read fails because the file
 * does not exist, Get builds default options, lets the enterprise configuration override them,
 * writes them through Save and records the file's write date in settings. Save verifies the
 * options before every write, so both paths pass the same enterprise check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Docker.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Docker.WPF
{
    class CliOptionsLoader : ICliOptionsLoader
    {
        readonly IEnterpriseConfigurationFileLoader _enterpriseConfigurationFileLoader;
        readonly ISettingsLoader _settingsLoader;

        public CliOptionsLoader(IEnterpriseConfigurationFileLoader enterpriseConfigurationFileLoader, ISettingsLoader settingsLoader)
        {
            _enterpriseConfigurationFileLoader = enterpriseConfigurationFileLoader;
            _settingsLoader = settingsLoader;
        }

        /// <summary>
        /// Makes up to five read attempts with a 100 ms pause between them. The first loop test
        /// takes retries from 5 to 4, and the attempt that leaves it at 0 rethrows, so the caller
        /// sees the fifth failure after about 400 ms of waiting.
        /// </summary>
        private string ReadFileWithRetry(string path)
        {
            var retries = 5;
            while (retries-- > 0)
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch
                {
                    if (retries == 0)
                    {
                        throw;
                    }
                }

                System.Threading.Thread.Sleep(100);
            }

            return null;
        }

        // Load DockerClientConfigFile
        public CliOptions Get()
        {
            var enterprise = _enterpriseConfigurationFileLoader.Get();

            // Any failure here lands in the catch below, whether it comes from reading, parsing or
            // enterprise verification.
            try
            {
                var cliOptions = new CliOptions(ReadFileWithRetry(Paths.DockerClientConfigFile));
                enterprise?.VerifyCliOptions(cliOptions);
                return cliOptions;
            }
            catch
            {
                // Only a missing file leads to defaults; an existing file that cannot be read,
                // parsed or verified rethrows the original exception.
                if (!File.Exists(Paths.DockerClientConfigFile))
                {
                    var cliOptions = new CliOptions();
                    enterprise?.OverrideCliOptions(cliOptions);
                    try
                    {
                        this.Save(cliOptions);
                        // Runs after Save, so the recorded creation date is the last write time of
                        // the file just written.
                        _settingsLoader.SaveChanges((settings) => settings.CliConfigCreationDate = SettingsLoader.LastWriteFileDate(Paths.DockerClientConfigFile));
                    }
                    catch (Exception e)
                    {
                        throw new DockerException("Could not save cli configuration to " + Paths.DockerClientConfigFile + ": " + e.Message, e);
                    }
                    return cliOptions;
                }
                throw;
            }
        }

        /// <summary>
        /// Explicit interface member; each call rereads the file through Get.
        /// </summary>
        Dictionary<string, object> ICliOptionsLoader.GetAsDictionnary()
        {
           return Get().AsDictionary;
        }

        public string GetAsJson()
        {
            return Get().Json;
        }

        public void Save(CliOptions options)
        {

            var enterprise = _enterpriseConfigurationFileLoader.Get();
            enterprise?.VerifyCliOptions(options);


            // File.CreateText replaces any existing file. The options JSON is parsed and
            // serialized again so the file is always written indented.
            using (StreamWriter file = File.CreateText(Paths.EnsureParentDirectoryIsCreated(Paths.DockerClientConfigFile)))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                serializer.Serialize(file, JObject.Parse(options.Json));
            }
        }

        public void Save(Dictionary<string, object> options)
        {
            Save(new CliOptions(options));
        }
    }
}
