/*
 * The JSON shape of version-packs.json: each installed version maps to an entry holding its disk
 * path.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Docker.Core.VersionPacks
{
    /// <summary>
    /// The installed version packs, by version.
    /// </summary>
    public class VersionPackConfig
    {
        [JsonProperty("versions")]
        public Dictionary<string, VersionPackEntry> Versions { get; set; } = new Dictionary<string, VersionPackEntry>();

        public class VersionPackEntry
        {
            [JsonProperty("diskPath")]
            public string DiskPath { get; set; }
        }
    }
}
