/*
 * Checks that settings are persisted to Paths.SettingsFile: shared drive flags written through
 * SettingsBasedSharedDrives, and SettingsLoader.Delete with and without keeping the engine mode.
 */
using System.IO;
using Docker.Core;
using Docker.WPF;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docker.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SharedDriveIsRecordedInSettingsJson()
        {
            // The test starts with no settings file, so only the two drives set below exist.
            File.Delete(Paths.SettingsFile);
            var drives = new SettingsBasedSharedDrives(new SettingsLoader(), null);

            drives.SetShared("C", true);
            drives.SetShared("D", false);

            Assert.True(drives.List()["C"]);
            Assert.False(drives.List()["D"]);
            // The flags are stored in the file under SharedDrives, keyed by drive letter.
            Assert.True((bool)JObject.Parse(File.ReadAllText(Paths.SettingsFile))["SharedDrives"]["C"]);
        }

        [Fact]
        public void DeleteKeepsTheEngineModeOnlyWhenAsked()
        {
            var loader = new SettingsLoader();
            loader.SaveChanges(s => { s.EngineMode = ContainerEngineMode.Windows; s.KubernetesEnabled = true; });

            // With keepCurrentEngineInfo, the Windows engine mode survives and the other settings,
            // such as the kubernetes flag, go back to their defaults.
            loader.Delete(keepCurrentEngineInfo: true);
            Assert.Equal(ContainerEngineMode.Windows, loader.Get().EngineMode);
            Assert.False(loader.Get().KubernetesEnabled);

            loader.Delete();
            Assert.False(File.Exists(Paths.SettingsFile));
            // With no file present, Get answers the default Linux engine mode.
            Assert.Equal(ContainerEngineMode.Linux, loader.Get().EngineMode);
        }
    }
}
