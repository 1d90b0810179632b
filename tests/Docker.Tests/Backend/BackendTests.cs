using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.backend;
using Docker.Core.Pipe;
using Docker.WPF;
using Docker.WPF.VersionPack;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Docker.Tests.Backend
{
    public class BackendTests
    {
        [Fact]
        public void ActionsAndDriverClientReachTheBackend()
        {
            using (var backend = new BackendStub())
            {
                var client = new BackendClient(backend.PipeName);
                var settingsLoader = new SettingsLoader();
                var actions = new Actions(client, settingsLoader);

                Assert.True(actions.RestartVm(s => s.DiskPath = "restarted").Wait(10000));
                Assert.Equal("restarted", settingsLoader.Get().DiskPath);
                Assert.True(actions.RestartDaemon("{\"debug\":true}").Wait(10000));
                new DriverClient(client).ToggleShowKubernetesSystemContainers(true);
                Assert.Equal(64L << 30, actions.GetVhdSize("disk.vhdx"));
                Assert.True(actions.LinuxBackendStarted());
                actions.ResetToDefault();

                Assert.False(File.Exists(Paths.SettingsFile));
                Assert.NotNull(backend.LoggedRequest("RestartVm"));
                Assert.Contains("{\"daemonJson\":\"{\\\"debug\\\":true}\"}", backend.LoggedRequest("RestartDaemon"));
                Assert.Contains("{\"show\":true}", backend.LoggedRequest("ToggleShowKubernetesSystemContainers"));
                Assert.NotNull(backend.LoggedRequest("ResetToDefault"));
            }
        }

        [Fact]
        public void BackendErrorIsThrownExceptByInstallVersionPack()
        {
            using (var backend = new BackendStub("--error", "StartKubernetes=cluster failed", "--error", "InstallVersionPack=disk full"))
            {
                var client = new BackendClient(backend.PipeName);

                Assert.Equal("cluster failed", Assert.Throws<DockerException>(() => new DriverClient(client).StartKubernetes()).Message);
                Assert.Equal("disk full", client.InstallVersionPack("any.zip").Error);
            }
        }

        [Fact]
        public void InstalledVersionPackIsUnpackedWhereItsFolderIs()
        {
            var version = "vp-" + Guid.NewGuid().ToString("N");
            var source = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, version)).FullName;
            File.WriteAllText(Path.Combine(source, "version.json"), "{\"name\":\"" + version + "\"}");
            File.WriteAllText(Path.Combine(source, "MobyLinuxVM.vhdx"), "disk");
            new FastZip().CreateZip(source + ".zip", source, false, null);
            File.WriteAllText(source + ".broken.zip", "not a zip");

            using (var backend = new BackendStub())
            {
                var helper = new VersionPacksHelper(new BackendClient(backend.PipeName), null, null, null, null, null);

                helper.InstallVersionPack(source + ".zip");
                Assert.Equal("disk", File.ReadAllText(Path.Combine(Paths.VersionPackFolder(version), "MobyLinuxVM.vhdx")));
                Assert.StartsWith("Error installing version pack:", Assert.ThrowsAny<Exception>(() => helper.InstallVersionPack(source + ".broken.zip")).Message);
            }
        }

        [Fact]
        public void ServerStreamsWaitTogetherOnOneName()
        {
            var name = "pipe-test-" + Guid.NewGuid().ToString("N");
            var servers = Enumerable.Range(0, 3).Select(_ => PipeHelper.NewServerStream(name, new DockerUsersGroup().Sid)).ToList();
            var connections = servers.Select(s => s.WaitForConnectionAsync()).ToArray();
            var clients = servers.Select(_ => new NamedPipeClientStream(".", name, PipeDirection.InOut)).ToList();
            clients.ForEach(c => c.Connect(5000));

            Assert.True(Task.WaitAll(connections, 5000));
            clients.Concat<Stream>(servers).ToList().ForEach(s => s.Dispose());
        }
    }
}
