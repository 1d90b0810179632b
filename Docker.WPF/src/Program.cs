using System;
using System.Threading;
using System.Windows;
using Docker.Core;
using Docker.Core.di;
using Docker.WPF.ClientConfig;
using Docker.WPF.DockerHub;
using Docker.WPF.VersionPack;

namespace Docker.WPF
{
    public static class Program
    {
        /// <summary>
        /// The pipe the GUI API server listens on.
        /// </summary>
        public const string GuiApiPipe = "dockerGuiApi";

        private static readonly ILogger _log = new Logger(typeof(Program));

        [STAThread]
        public static void Main(string[] args)
        {
            var options = new CommandLineOptions(args);
            var container = new Container();
            RegisterInstances(container, options);
            Wire(container);

            using (var cancel = new CancellationTokenSource())
            {
                Action startServers = () =>
                {
                    container.Get<IGuiApiServer>().Start(cancel.Token, GuiApiPipe);
                    container.Get<ISystrayRemote>().Start(cancel.Token);
                    _log.Info($"Started, GUI API on pipe {GuiApiPipe}");
                };
                if (options.Unattended)
                {
                    startServers();
                    WaitForStop();
                }
                else
                {
                    RunApplication(startServers);
                }
                _log.Info("Stopping");
                cancel.Cancel();
            }
            GC.KeepAlive(container);
        }

        /// <summary>
        /// Registers the instances the start itself creates.
        /// </summary>
        public static void RegisterInstances(Container container, CommandLineOptions options)
        {
            container.Register(options);
            container.Register(new Cmd());
            container.Register(new Mediator<DockerLoginCredential>());
            container.Register(new Mediator<Auth>());
            container.Register<IActions>(container.Get<Actions>());
        }

        /// <summary>
        /// Registers the GUI API handlers, starts the login sync and initializes the version packs.
        /// </summary>
        public static void Wire(Container container)
        {
            container.Get<InfoCommandHandler>().RegisterHandlers();
            container.Get<DumpCommandHandler>().RegisterHandlers();
            container.Get<KubernetesState>().RegisterHandlers();
            container.Get<VersionPacksHelper>().RegisterHandlers();
            container.Get<DockerLogin>();
            container.Get<ICredentialManager>();
            container.Get<IVersionPacksHelper>().Initialize();
        }

        /// <summary>
        /// Returns on Ctrl-C, or on SIGTERM under Mono, whose Mono.Posix is then loaded by name.
        /// </summary>
        private static void WaitForStop()
        {
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            var unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (unixSignal != null)
            {
                var sigterm = (WaitHandle)Activator.CreateInstance(unixSignal, Enum.Parse(unixSignal.Assembly.GetType("Mono.Unix.Native.Signum"), "SIGTERM"));
                new Thread(() =>
                {
                    sigterm.WaitOne();
                    stop.Set();
                }) { IsBackground = true }.Start();
            }
            stop.Wait();
        }

        /// <summary>
        /// Kept apart from Main so that a headless start never loads WPF, which Mono lacks. The
        /// application exists before the servers start, as the install-VP window needs its dispatcher.
        /// </summary>
        private static void RunApplication(Action startServers)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            startServers();
            application.Run();
        }
    }
}
