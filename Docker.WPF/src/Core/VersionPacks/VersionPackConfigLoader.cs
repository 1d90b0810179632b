using System.IO;
using Newtonsoft.Json;

namespace Docker.Core.VersionPacks
{
    /// <summary>
    /// Reads the installed version packs from Paths.VersionPackConfigFile; a missing file lists none.
    /// </summary>
    public class VersionPackConfigLoader : IVersionPackConfigLoader
    {
        public VersionPackConfig Load()
        {
            if (!File.Exists(Paths.VersionPackConfigFile))
            {
                return new VersionPackConfig();
            }
            return JsonConvert.DeserializeObject<VersionPackConfig>(File.ReadAllText(Paths.VersionPackConfigFile));
        }
    }
}
