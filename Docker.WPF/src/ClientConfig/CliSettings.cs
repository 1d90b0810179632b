/*
 * Reads and writes the Docker CLI client configuration file as JSON. LoadConfig parses the file
 * when it exists; otherwise it calls ResetConfig, which writes a default instance through
 * SaveConfig and returns it. Each of these methods returns or writes a separate CliSettings
 * instance and leaves the instance it is called on unchanged.
 */
using System.Collections.Generic;
using System.IO;
using Docker.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.WPF.ClientConfig
{
    public class CliSettings : IDockerCLISettings
    {
        /// <summary>
        /// Newtonsoft collects here every JSON property that has no matching member, and SaveConfig
        /// writes them back, so keys this class does not model survive a load and save.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken> ExtensionData;

        [JsonProperty("credsStore")] public string CredsStore { get; set; }

        [JsonProperty("auths")] public Dictionary<string, object> Auths { get; set; }

        /// <summary>
        /// Deserialization runs this constructor first, so keys missing from the file keep these
        /// values: a file holding only {"auths":{}} loads with StackOrchestrator "swarm" and
        /// CredsStore "".
        /// </summary>
        public CliSettings()
        {
            StackOrchestrator = "swarm";
            CredsStore = "";
            Auths = new Dictionary<string, object>();
        }

        [JsonProperty("stackOrchestrator")] public string StackOrchestrator { get; set; }

        public CliSettings LoadConfig()
        {
            if (File.Exists(Paths.DockerClientConfigFile))
            {
                CliSettings config;
                try
                {
                    var contents = File.ReadAllText(Paths.DockerClientConfigFile);
                    // An empty or "null" file holds no settings, so it loads as the defaults.
                    config = JsonConvert.DeserializeObject<CliSettings>(contents) ?? new CliSettings();
                }
                catch (System.Exception e)
                {
                    throw new DockerException($"Could not get file {Paths.DockerClientConfigFile}: {e.Message}", e);
                }

                return config;
            }
            else
            {
                return ResetConfig();
            }
        }

        public void SaveConfig(CliSettings config)
        {
            try
            {
                // File.CreateText truncates an existing file, so every save rewrites the whole
                // config; any failure, including the parent directory step, becomes a
                // DockerException with the original as inner exception.
                using (var file = File.CreateText(Paths.EnsureParentDirectoryIsCreated(Paths.DockerClientConfigFile)))
                {
                    var serializer = new JsonSerializer {Formatting = Newtonsoft.Json.Formatting.Indented};
                    serializer.Serialize(file, config);
                }
            }
            catch (System.Exception e)
            {
                throw new DockerException($"Could not write to file {Paths.DockerClientConfigFile}: {e.Message}", e);
            }
        }

        public CliSettings ResetConfig()
        {
            var config = new CliSettings();
            SaveConfig(config);
            return config;
        }
    }
}
