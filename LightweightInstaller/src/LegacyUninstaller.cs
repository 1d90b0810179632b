using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace LightweightInstaller
{
    /// <summary>
    /// The older MSI-based product: an entry of the uninstall registry keys with the product's name
    /// that Windows Installer owns; the key's name is its product code.
    /// </summary>
    class LegacyUninstaller
    {
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public bool IsLegacyPackagedInstalled => FindProductCode() != null;

        public void Uninstall()
        {
            var p = Process.Start(new ProcessStartInfo
            {
                FileName = "msiexec",
                Arguments = $"/x \"{FindProductCode()}\"",
                Verb = "runas",
                UseShellExecute = true
            });
            p.WaitForExit();
        }

        static string FindProductCode()
        {
            using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                return uninstall?.GetSubKeyNames().FirstOrDefault(name =>
                {
                    using (var product = uninstall.OpenSubKey(name))
                    {
                        return (product?.GetValue("DisplayName") as string) == "Docker for Windows"
                               && product.GetValue("WindowsInstaller") is int msi && msi == 1;
                    }
                });
            }
        }
    }
}
