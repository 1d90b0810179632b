using System;
using System.IO;
using Newtonsoft.Json;

namespace LightweightInstaller
{
    /// <summary>
    /// What an uninstall hands to the next install; passed to a child installer through a
    /// temporary JSON file (--uninstall-info-file).
    /// </summary>
    class UninstallInfo
    {
        /// <summary>
        /// The version that was removed.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Returns the file written, or "" when nothing was removed or it could not be written.
        /// </summary>
        public string Serialize(ILog log)
        {
            if (Version == null)
            {
                return "";
            }
            try
            {
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
                File.WriteAllText(path, JsonConvert.SerializeObject(this));
                return path;
            }
            catch (Exception ex)
            {
                log.LogError("Failed to serialize uninstall info", ex);
                return "";
            }
        }

        /// <summary>
        /// Null when the file cannot be read.
        /// </summary>
        public static UninstallInfo DeserializeAndDelete(string path, ILog log)
        {
            try
            {
                var info = JsonConvert.DeserializeObject<UninstallInfo>(File.ReadAllText(path));
                File.Delete(path);
                return info;
            }
            catch (Exception ex)
            {
                log.LogError("Failed to read uninstall info", ex);
                return null;
            }
        }

        public override string ToString() => $"Uninstall info: removed version {Version}";
    }
}
