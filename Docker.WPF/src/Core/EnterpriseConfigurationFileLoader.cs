using System.IO;
using Newtonsoft.Json.Linq;

namespace Docker.Core
{
    public class EnterpriseConfigurationFileLoader
    {
        /// <summary>
        /// Writes every setting with its default value, none of them locked.
        /// </summary>
        public static void DumpDefaultConfiguration(string path)
        {
            var configuration = new JObject();
            foreach (var setting in JObject.FromObject(new Settings()).Properties())
            {
                configuration[setting.Name] = new JObject { { "value", setting.Value }, { "locked", false } };
            }
            File.WriteAllText(path, configuration.ToString());
        }
    }
}
