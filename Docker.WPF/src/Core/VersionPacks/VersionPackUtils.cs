using System.IO;
using Newtonsoft.Json;

namespace Docker.Core.VersionPacks
{
    public static class VersionPackUtils
    {
        /// <summary>
        /// The version pack built into the program, which has no folder or manifest of its own.
        /// </summary>
        public const string DefaultVersion = "default";

        public static bool IsDefaultVersion(string version) => string.IsNullOrEmpty(version) || version == DefaultVersion;

        public static VersionPackManifest ParseManifest(string path) => JsonConvert.DeserializeObject<VersionPackManifest>(File.ReadAllText(path));
    }
}
