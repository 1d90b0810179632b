/*
 * Reads the product's uninstall entry from the local machine registry hive and exposes the
 * version, display version and install location stored there.
 */
using Microsoft.Win32;

namespace LightweightInstaller
{
    /// <summary>
    /// The installed product, as RegisterProductStep registered it.
    /// </summary>
    class D4WEnvironment
    {
        public string Version { get; private set; }
        public string DisplayVersion { get; private set; }
        public string BasePath { get; private set; }

        /// <summary>
        /// Null when the product is not installed.
        /// </summary>
        public static D4WEnvironment FromRegistry()
        {
            using (var productKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Docker for Windows"))
            {
                if (productKey == null)
                {
                    return null;
                }
                // A missing value reads as null; a value stored with a non-string type makes the
                // cast throw InvalidCastException.
                return new D4WEnvironment
                {
                    Version = (string)productKey.GetValue("Version"),
                    DisplayVersion = (string)productKey.GetValue("DisplayVersion"),
                    BasePath = (string)productKey.GetValue("InstallLocation")
                };
            }
        }
    }
}
