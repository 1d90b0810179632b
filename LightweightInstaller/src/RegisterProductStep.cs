/*
 * Records a finished install: writes the manifest JSON into the install folder, copies the running
 * launcher there, and fills the system's Uninstall registry entry and a legacy product key.
 * Unregister removes those keys.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace LightweightInstaller
{
    static class RegisterProductStep
    {
        public static void Register(string basePath, Manifest manifest, string manifestJson)
        {
            // An existing installationmanifest.json is replaced.
            File.WriteAllText(Path.Combine(basePath, "installationmanifest.json"), manifestJson);
            // Copy the launcher itself (used for the uninstaller anyway)
            var myPath = Process.GetCurrentProcess().MainModule.FileName;
            var dest = Path.Combine(basePath, "Docker for Windows Installer.exe");
            // Nothing is copied when the launcher already runs from the destination, and an
            // existing file there is left as is.
            if (myPath != dest)
            {
                // Maybe already done
                if ( !File.Exists( dest ) )
                {
                    File.Copy(myPath, dest, overwrite : true );
                }
            }

            // These values feed the Windows Programs list; UninstallString runs the copied
            // launcher with the "uninstall" verb, its path quoted because it contains spaces.
            using (var productKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Docker for Windows"))
            {
                productKey.SetValue("DisplayIcon", Path.Combine(basePath, "Docker for Windows Installer.exe"));
                productKey.SetValue("DisplayName", "Docker for Windows");
                productKey.SetValue("DisplayVersion", manifest.DisplayVersion);
                productKey.SetValue("Version", manifest.Version);
                productKey.SetValue("InstallLocation", basePath);
                productKey.SetValue("NoModify", 1);
                productKey.SetValue("NoRepair", 1);
                productKey.SetValue("Publisher", "Docker Inc.");
                productKey.SetValue("ChannelName", manifest.Channel);
                productKey.SetValue("ChannelUrl", manifest.ChannelUrl);
                productKey.SetValue("UninstallString", $"\"{Path.Combine(basePath, "Docker for Windows Installer.exe")}\" uninstall");
            }

            // We need to support some very legacy version where some flags are keyed off legacy keys
            RegisterLegacy(basePath, manifest, manifestJson);
        }

        public static void Unregister()
        {
            // Each deletion has its own empty catch, so a missing key neither stops the next one
            // nor reaches the caller.
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Docker for Windows");
            }
            catch { }
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Docker Inc.\Docker for Windows");
            }
            catch { }

            UnregisterLegacy();
        }

        static void RegisterLegacy(string basePath, Manifest manifest, string manifestJson)
        {
            // Writes the legacy per-machine key with app and bin paths, both versions and an
            // UninstallId of 0.
            using (var productKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Docker Inc.\Docker\1.0"))
            {
                productKey.SetValue("AppPath", basePath);
                productKey.SetValue("BinPath", Path.Combine(basePath, "resources", "bin"));
                productKey.SetValue("Version", manifest.Version);
                productKey.SetValue("HumanVersion", manifest.DisplayVersion);
                productKey.SetValue("UninstallId", 0);
            }
        }

        static void UnregisterLegacy()
        {
            try
            {
                // Deletes the whole parent tree, including the 1.0 key written by RegisterLegacy.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Docker Inc.\Docker");
            }
            catch { }
        }

    }
}
