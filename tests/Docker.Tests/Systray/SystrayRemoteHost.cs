using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.backend;
using Docker.Tests.Backend;
using Docker.WPF;
using Docker.WPF.win32;
using Newtonsoft.Json.Linq;

namespace Docker.Tests.Systray
{
    /// <summary>
    /// SystrayRemote serving its pipe, with ShareHelper asking stubs/Backend (run with the given
    /// options) to mount drives.
    /// </summary>
    public sealed class SystrayRemoteHost : IDisposable
    {
        private const string PipeName = "docker_d4w_systray";
        private const int Listeners = 5;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Task _serving;

        public BackendStub Backend { get; }
        public SettingsBasedSharedDrives SharedDrives { get; } = new SettingsBasedSharedDrives(new SettingsLoader(), null);

        public SystrayRemoteHost(bool unattended, params string[] backendOptions)
        {
            File.Delete(Paths.SettingsFile);
            Backend = new BackendStub(backendOptions);
            var shareHelper = new ShareHelper(new BackendClient(Backend.PipeName), SharedDrives);
            var options = new CommandLineOptions(unattended ? new[] { "--unattended" } : new string[0]);
            _serving = new SystrayRemote(shareHelper, SharedDrives, options).Start(_cancel.Token);
        }

        /// <summary>
        /// Sends one request and answers the reply's status code.
        /// </summary>
        public Task<int> Send(string json)
        {
            return Task.Run(() =>
            {
                using (var client = new FramedPipeClient(PipeName))
                {
                    return (int)client.Request(JToken.Parse(json))["status_code"];
                }
            });
        }

        public void Dispose()
        {
            _cancel.Cancel();
            // Mono does not end a pending wait for a connection on cancellation: one connection
            // per listener lets each of them see it.
            for (var i = 0; i < Listeners; i++)
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName))
                {
                    pipe.Connect(5000);
                }
            }
            _serving.Wait(5000);
            Backend.Dispose();
        }
    }
}
