/*
 * The user's settings as plain properties that Json.NET reads from and writes to settings.json.
 * The initializers are the defaults a fresh Settings starts with: the Linux engine, both dialogs
 * shown, no shared drives, and everything else off or null. EnterpriseConfigurationFileLoader
 * serializes such a fresh instance to list the defaults.
 */
using System.Collections.Generic;

namespace Docker.Core
{
    /// <summary>
    /// The user's settings, kept in settings.json.
    /// </summary>
    public class Settings
    {
        public ContainerEngineMode EngineMode { get; set; } = ContainerEngineMode.Linux;
        public bool SwarmFederationExplicitlyLoggedOut { get; set; }
        public bool KubernetesEnabled { get; set; }
        public bool ShowKubernetesSystemContainers { get; set; }
        public bool KubernetesInitialInstallPerformed { get; set; }
        /// <summary>
        /// Starts empty rather than null, so lookups and additions need no null check.
        /// </summary>
        public Dictionary<string, bool> SharedDrives { get; set; } = new Dictionary<string, bool>();
        /// <summary>
        /// Null, empty or "default" all mean the built-in version pack, per
        /// VersionPackUtils.IsDefaultVersion.
        /// </summary>
        public string VersionPack { get; set; }
        public string DiskPath { get; set; }
        public bool DisplayRestartDialog { get; set; } = true;
        public bool DisplaySwitchWinLinContainers { get; set; } = true;
        public bool UseHttpProxy { get; set; }
        public string ProxyHttp { get; set; }
        public string ProxyHttps { get; set; }
        public string ProxyExclude { get; set; }
    }
}
