using System;
using System.IO;
using System.Threading;
using Docker.Core;
using Docker.Core.backend;
using Docker.Core.di;
using Docker.Tests.Backend;
using Docker.WPF;

namespace Docker.Tests.GuiApi
{
    /// <summary>
    /// Wires the program as its start does, serves the GUI API on a pipe of its own and talks to it
    /// as a client. A given backend stand-in replaces the backend the program's BackendClient would
    /// reach.
    /// </summary>
    internal sealed class GuiApiConnection : FramedPipeClient
    {
        private readonly CancellationTokenSource _cancel;
        private readonly string _dockerConfig = Environment.GetEnvironmentVariable("DOCKER_CONFIG");

        public Container Container { get; }

        public GuiApiConnection(BackendStub backend = null) : this(new Container(), new CancellationTokenSource(), backend)
        {
        }

        private GuiApiConnection(Container container, CancellationTokenSource cancel, BackendStub backend) : base(Serve(container, cancel.Token, backend))
        {
            Container = container;
            _cancel = cancel;
        }

        /// <summary>
        /// Starts the server on a pipe of its own and answers the pipe's name.
        /// </summary>
        private static string Serve(Container container, CancellationToken cancelToken, BackendStub backend)
        {
            File.Delete(Paths.SettingsFile);
            // The login sync watches the client's config folder for good: give it one of its own.
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N")));
            if (backend != null)
            {
                container.Register<IBackendClient>(new BackendClient(backend.PipeName));
            }
            Program.RegisterInstances(container, new CommandLineOptions(new[] { "--unattended" }));
            Program.Wire(container);
            var pipeName = "guiapi-test-" + Guid.NewGuid().ToString("N");
            container.Get<IGuiApiServer>().Start(cancelToken, pipeName);
            return pipeName;
        }

        public override void Dispose()
        {
            base.Dispose();
            _cancel.Cancel();
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", _dockerConfig);
        }
    }
}
