/*
 * Drives the client classes against the backend stub process over a named pipe. The first test
 * runs Actions and DriverClient calls through one BackendClient, then finds each request in the
 * stub's log and checks its JSON payload. The second starts the stub with canned errors:
 * StartKubernetes must throw a DockerException carrying the message, while InstallVersionPack
 * hands the message back in its result's Error. The third opens three server streams under one
 * pipe name and checks that each one accepts a client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.backend;
using Docker.Core.Pipe;
using Docker.WPF;
using Xunit;

namespace Docker.Tests.Backend
{
    public class BackendTests
    {
        [Fact]
        public async Task ActionsAndDriverClientReachTheBackend()
        {
            using (var backend = new BackendStub())
            {
                var client = new BackendClient(backend.PipeName);
                var settingsLoader = new SettingsLoader();
                var actions = new Actions(client, settingsLoader);

                await actions.RestartVm(s => s.DiskPath = "restarted");
                Assert.Equal("restarted", settingsLoader.Get().DiskPath);
                await actions.RestartDaemon("{\"debug\":true}");
                new DriverClient(client).ToggleShowKubernetesSystemContainers(true);
                // 64L << 30 is 64 × 2^30 = 68,719,476,736 bytes, the size expected back for
                // disk.vhdx.
                Assert.Equal(64L << 30, actions.GetVhdSize("disk.vhdx"));
                Assert.True(actions.LinuxBackendStarted());
                actions.ResetToDefault();

                Assert.False(File.Exists(Paths.SettingsFile));
                Assert.NotNull(backend.LoggedRequest("RestartVm"));
                // The daemon JSON travels as a string inside the request JSON, so its quotes are
                // escaped once more in the logged line.
                Assert.Contains("{\"daemonJson\":\"{\\\"debug\\\":true}\"}", backend.LoggedRequest("RestartDaemon"));
                Assert.Contains("{\"show\":true}", backend.LoggedRequest("ToggleShowKubernetesSystemContainers"));
                Assert.NotNull(backend.LoggedRequest("ResetToDefault"));
            }
        }

        [Fact]
        public void BackendErrorIsThrownExceptByInstallVersionPack()
        {
            // Each canned error is a pair of arguments, "--error" then "Action=message";
            // BackendStub quotes every argument.
            using (var backend = new BackendStub("--error", "StartKubernetes=cluster failed", "--error", "InstallVersionPack=disk full"))
            {
                var client = new BackendClient(backend.PipeName);

                Assert.Equal("cluster failed", Assert.Throws<DockerException>(() => new DriverClient(client).StartKubernetes()).Message);
                Assert.Equal("disk full", client.InstallVersionPack("any.zip").Error);
            }
        }

        [Fact]
        public async Task ServerStreamsWaitTogetherOnOneName()
        {
            var name = "pipe-test-" + Guid.NewGuid().ToString("N");
            var servers = Enumerable.Range(0, 3).Select(_ => PipeHelper.NewServerStream(name, new DockerUsersGroup().Sid)).ToList();
            var connections = servers.Select(s => s.WaitForConnectionAsync()).ToArray();
            var clients = servers.Select(_ => new NamedPipeClientStream(".", name, PipeDirection.InOut)).ToList();
            // Each client waits up to 5000 ms to connect, and each connection pairs with a
            // different waiting server instance.
            clients.ForEach(c => c.Connect(5000));

            await Task.WhenAll(connections);
            Assert.All(servers, s => Assert.True(s.IsConnected));
            clients.Concat<Stream>(servers).ToList().ForEach(s => s.Dispose());
        }
    }
}
