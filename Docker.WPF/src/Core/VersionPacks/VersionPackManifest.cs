/*
 * The Json.NET shape of a pack's version.json: its name, plus the engine and Kubernetes versions
 * it carries, each nested as {"version": ...}.
 */
using Newtonsoft.Json;

namespace Docker.Core.VersionPacks
{
    /// <summary>
    /// The version.json a version pack carries.
    /// </summary>
    public class VersionPackManifest
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("docker")]
        public ComponentVersion Docker { get; set; }
        [JsonProperty("kubernetes")]
        public ComponentVersion Kubernetes { get; set; }

        /// <summary>
        /// A component absent from the file deserializes as null, so check Docker and Kubernetes
        /// for null before reading Version.
        /// </summary>
        public class ComponentVersion
        {
            [JsonProperty("version")]
            public string Version { get; set; }
        }
    }
}
