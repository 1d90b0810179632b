/*
 * Drives the GUI API end to end through GuiApiConnection, which starts a fresh server and client
 * for each test. Commands are anonymous objects serialized to JSON with a "command" field, and
 * replies are read back as JObject. Commands sent with Send get no reply; the following Request
 * therefore reads the reply to its own command only if the command before it really stayed silent.
 * Several tests also check the settings file on disk through SettingsLoader after the connection
 * is disposed, and check which requests a BackendStub received.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.VersionPacks;
using Docker.Tests.Backend;
using Docker.WPF;
using Docker.WPF.VersionPack;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docker.Tests.GuiApi
{
    public class GuiApiTests
    {
        [Fact]
        public void InfoAnswersTheStampedCommitsVersionAndEdition()
        {
            using (var api = new GuiApiConnection())
            {
                var info = api.Request(new { command = "info" });

                // GitHead runs git in the test's working folder, so this needs git on the path and
                // a checkout; the server must report the same commit.
                Assert.Equal(GitHead(), (string)info["gitCommit"]);
                // A full commit hash is 40 lowercase hexadecimal characters.
                Assert.Matches("^[0-9a-f]{40}$", (string)info["versionPackGitCommit"]);
                Assert.StartsWith("1.0.0+", (string)info["appVersion"]);
                // buildNumber comes back as a string and must parse to a positive integer.
                Assert.True(int.Parse((string)info["buildNumber"]) > 0);
                Assert.Equal("community", (string)info["edition"]);
            }
        }

        [Fact]
        public void DumpAdminSettingsWritesEachDefaultUnlockedOrAnswersTheError()
        {
            var path = Path.Combine(TestEnvironment.Root, "admin-settings.json");
            using (var api = new GuiApiConnection())
            {
                // A path inside a folder that does not exist makes the write fail, and the error
                // text comes back in message; a successful write answers an empty message.
                Assert.NotEmpty((string)api.Request(new { command = "dumpadminsettings", path = Path.Combine(TestEnvironment.Root, "missing", "x.json") })["message"]);

                Assert.Equal("", (string)api.Request(new { command = "dumpadminsettings", path })["message"]);
            }
            var dump = JObject.Parse(File.ReadAllText(path));
            // The dump has one entry per public property of Settings, and each entry carries a
            // value and a locked flag.
            Assert.Equal(typeof(Settings).GetProperties().Length, dump.Count);
            Assert.True((bool)dump["DisplayRestartDialog"]["value"]);
            Assert.All(dump.Properties(), p => Assert.False((bool)p.Value["locked"]));
        }

        [Fact]
        public void KubernetesStateSetThenGetAndAnUnknownCodeGivesUnknown()
        {
            using (var api = new GuiApiConnection())
            {
                // setState is sent with Send because it gets no reply; the Request that follows
                // reads the getState answer.
                api.Send(new { command = "kubernetesstate", setState = "running" });
                Assert.Equal("running", (string)api.Request(new { command = "kubernetesstate", getState = "state" })["state"]);

                // "sleeping" is not a state the server knows, so getState answers "unknown" rather
                // than keeping "running".
                api.Send(new { command = "kubernetesstate", setState = "sleeping" });
                Assert.Equal("unknown", (string)api.Request(new { command = "kubernetesstate", getState = "state" })["state"]);
            }
        }

        [Fact]
        public void KubernetesEnableThenStateRunningSavesBothFlags()
        {
            // Removing the settings file first means the flags read at the end can only have been
            // written by this run.
            File.Delete(Paths.SettingsFile);
            using (var backend = new BackendStub())
            using (var api = new GuiApiConnection(backend))
            {
                api.Send(new { command = "kubernetes", enable = true });
                api.Send(new { command = "kubernetesstate", setState = "running" });

                Assert.Equal("running", (string)api.Request(new { command = "kubernetesstate", getState = "state" })["state"]);
                // LoggedRequest answers non-null only if the stub received a StartKubernetes
                // request.
                Assert.NotNull(backend.LoggedRequest("StartKubernetes"));
            }
            // Settings are read back from disk after both the connection and the stub are
            // disposed.
            var settings = new SettingsLoader().Get();
            Assert.True(settings.KubernetesEnabled);
            Assert.True(settings.KubernetesInitialInstallPerformed);
        }

        [Fact]
        public void VpInstallsAnArchiveAndEnablesItsVersionWithTheListedDisk()
        {
            File.Delete(Paths.SettingsFile);
            var version = "vp-" + Guid.NewGuid().ToString("N");
            var source = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, version)).FullName;
            // A minimal manifest whose kubernetes version 4.5.6 is checked again once the pack is
            // enabled.
            File.WriteAllText(Path.Combine(source, "version.json"), "{\"name\":\"" + version + "\",\"docker\":{\"version\":\"1.2.3\"},\"kubernetes\":{\"version\":\"4.5.6\"}}");
            // Recursion is off and the filter is null, so the zip holds only the files at the top
            // of the folder, here just version.json.
            new FastZip().CreateZip(source + ".zip", source, false, null);
            var config = new VersionPackConfig();
            // The pack config maps the version to a disk path, and the saved settings are expected
            // to take their DiskPath from this entry.
            config.Versions[version] = new VersionPackConfig.VersionPackEntry { DiskPath = Path.Combine(source, "disk.vhdx") };
            File.WriteAllText(Paths.EnsureParentDirectoryIsCreated(Paths.VersionPackConfigFile), JsonConvert.SerializeObject(config));

            using (var backend = new BackendStub())
            using (var api = new GuiApiConnection(backend))
            {
                var reply = api.Request(new { command = "vp", archive = source + ".zip", version });

                Assert.Equal("OK", (string)reply["status"]);
                Assert.Equal(version, (string)reply["versionPack"]);
                Assert.Equal("4.5.6", api.Container.Get<IVersionPacksHelper>().GetEnabledVersionPackManifest().Kubernetes.Version);
                Assert.NotNull(backend.LoggedRequest("EnableVersionPack"));
                Assert.NotNull(backend.LoggedRequest("RestartVm"));
            }
            var settings = new SettingsLoader().Get();
            Assert.Equal(version, settings.VersionPack);
            Assert.Equal(Path.Combine(source, "disk.vhdx"), settings.DiskPath);
            // Both files are removed so later tests do not find this pack configured.
            File.Delete(Paths.VersionPackConfigFile);
            File.Delete(Paths.SettingsFile);
        }

        [Fact]
        public async Task EnableVersionPackWithABackendErrorGivesFalse()
        {
            File.Delete(Paths.SettingsFile);
            // The stub options make the EnableVersionPack request fail; the helper then answers
            // false and no settings file may appear.
            using (var backend = new BackendStub("--error", "EnableVersionPack=disk-full"))
            using (var api = new GuiApiConnection(backend))
            {
                Assert.False(await (Task<bool>)api.Container.Get<IVersionPacksHelper>().EnableVersionPack("vp-x"));
            }
            Assert.False(File.Exists(Paths.SettingsFile));
        }

        [Fact]
        public void KubernetesWithNoFlagChangesNothing()
        {
            File.Delete(Paths.SettingsFile);
            using (var api = new GuiApiConnection())
            {
                // With no enable flag, the command leaves the state at "stopped" and writes no
                // settings.
                api.Send(new { command = "kubernetes" });
                Assert.Equal("stopped", (string)api.Request(new { command = "kubernetesstate", getState = "state" })["state"]);
            }
            Assert.False(File.Exists(Paths.SettingsFile));
        }

        [Fact]
        public void AnUnknownCommandGetsNoReplyAndTheConnectionServesTheNext()
        {
            using (var api = new GuiApiConnection())
            {
                // Had the unknown command been answered, the Request below would read that reply
                // and the edition check would fail.
                api.Send(new { command = "no-such-command" });
                Assert.Equal("community", (string)api.Request(new { command = "info" })["edition"]);
            }
        }

        [Fact]
        public void ANegativeLengthEndsTheConnection()
        {
            using (var api = new GuiApiConnection())
            {
                // A length of -1 with no body makes the server close the pipe, so Receive sees end
                // of stream and answers null.
                api.SendLength(-1);
                Assert.Null(api.Receive());
            }
        }

        private static string GitHead()
        {
            // Runs without a shell and with standard output redirected; ReadToEnd returns once git
            // closes its output, and Trim drops the trailing newline.
            var git = Process.Start(new ProcessStartInfo("git", "rev-parse HEAD") { RedirectStandardOutput = true, UseShellExecute = false });
            return git.StandardOutput.ReadToEnd().Trim();
        }
    }
}
