/*
 * Reads version data that the build stamps into assembly attributes: the informational version,
 * and metadata entries looked up by key.
 */
using System.Linq;
using System.Reflection;

namespace Docker.Core
{
    /// <summary>
    /// The version the build stamps into the program's assembly.
    /// </summary>
    public class AssemblyVersion : IVersion
    {
        public string Informational => typeof(AssemblyVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        /// <summary>
        /// Throws when the BuildNumber entry is missing or is not an integer.
        /// </summary>
        public int BuildNumber => int.Parse(Metadata("BuildNumber"));

        /// <summary>
        /// First throws InvalidOperationException when no entry has the key; with duplicate keys
        /// the first one found wins.
        /// </summary>
        internal static string Metadata(string key)
        {
            return typeof(AssemblyVersion).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
        }
    }
}
