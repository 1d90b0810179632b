using System.IO;
using Newtonsoft.Json.Linq;

namespace Docker.Core
{
    /// <summary>
    /// Read from the components file shipped in the program's resources folder.
    /// </summary>
    public class ComponentVersions
    {
        public string Edition => (string)JObject.Parse(File.ReadAllText(Paths.InResourcesDir("components.json")))["edition"];
    }
}
