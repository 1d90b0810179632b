using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Docker.Core;
using Docker.Core.backend;
using Docker.Core.di;
using Docker.Tests.Backend;
using Docker.WPF;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.Tests.GuiApi
{
    /// <summary>
    /// Wires the program as its start does, serves the GUI API on a pipe of its own and talks to it
    /// as a client: each request and reply is a 4-byte little-endian length, then UTF-8 JSON. A
    /// given backend stand-in replaces the backend the program's BackendClient would reach.
    /// </summary>
    internal sealed class GuiApiConnection : IDisposable
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly NamedPipeClientStream _pipe;
        private readonly string _dockerConfig = Environment.GetEnvironmentVariable("DOCKER_CONFIG");

        public Container Container { get; }

        public GuiApiConnection(BackendStub backend = null)
        {
            File.Delete(Paths.SettingsFile);
            // The login sync watches the client's config folder for good: give it one of its own.
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N")));
            Container = new Container();
            if (backend != null)
            {
                Container.Register<IBackendClient>(new BackendClient(backend.PipeName));
            }
            Program.RegisterInstances(Container, new CommandLineOptions(new[] { "--unattended" }));
            Program.Wire(Container);
            var pipeName = "guiapi-test-" + Guid.NewGuid().ToString("N");
            Container.Get<IGuiApiServer>().Start(_cancel.Token, pipeName);
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            _pipe.Connect(10000);
        }

        public void Send(object request)
        {
            var payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
            SendLength(payload.Length);
            _pipe.Write(payload, 0, payload.Length);
        }

        public void SendLength(int length)
        {
            _pipe.Write(BitConverter.GetBytes(length), 0, 4);
        }

        /// <summary>
        /// The next reply, or null when the server ended the connection.
        /// </summary>
        public JObject Receive()
        {
            var size = Read(4);
            return size == null ? null : JObject.Parse(Encoding.UTF8.GetString(Read(BitConverter.ToInt32(size, 0))));
        }

        public JObject Request(object request)
        {
            Send(request);
            return Receive();
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (var done = 0; done < count;)
            {
                var read = _pipe.Read(buffer, done, count - done);
                if (read == 0)
                {
                    return null;
                }
                done += read;
            }
            return buffer;
        }

        public void Dispose()
        {
            _pipe.Dispose();
            _cancel.Cancel();
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", _dockerConfig);
        }
    }
}
