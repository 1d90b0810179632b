/*
 * Turns each UI action into a named request on the backend client. Arguments are passed as an
 * anonymous object that the client serializes to JSON. Most calls block the caller until the
 * backend replies, but RestartDaemon and RestartVm run on the thread pool and return a Task. Two
 * actions also touch local settings through the settings loader: ResetToDefault deletes them after
 * its request, and RestartVm saves changes before its request.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.backend;

namespace Docker.WPF
{
    /// <summary>
    /// Each action is a request to the backend service, which runs the VM and the engine.
    /// </summary>
    public class Actions : IActions
    {
        private readonly IBackendClient _backendClient;
        private readonly ISettingsLoader _settingsLoader;

        public Actions(IBackendClient backendClient, ISettingsLoader settingsLoader)
        {
            _backendClient = backendClient;
            _settingsLoader = settingsLoader;
        }

        public void Start() => _backendClient.Request("Start");

        public void StopVm() => _backendClient.Request("StopVm");

        /// <summary>
        /// The backend request comes first, so a DockerException from it leaves the local settings
        /// file undeleted.
        /// </summary>
        public void ResetToDefault()
        {
            _backendClient.Request("ResetToDefault");
            _settingsLoader.Delete();
        }

        /// <summary>
        /// The mode travels as its enum name, for example {"mode":"Windows","keepDisk":true}.
        /// </summary>
        public void Destroy(ContainerEngineMode mode, bool keepDisk) => _backendClient.Request("Destroy", new { mode = mode.ToString(), keepDisk });

        public void ShutdownVm() => _backendClient.Request("ShutdownVm");

        /// <summary>
        /// Runs on the thread pool so the caller is not blocked; a backend error faults the
        /// returned task instead of throwing here. A null daemonJson is sent as a null argument.
        /// </summary>
        public Task RestartDaemon(string daemonJson = null)
        {
            return Task.Run(() => _backendClient.Request("RestartDaemon", new { daemonJson }));
        }

        /// <summary>
        /// Changes are saved before the restart request so the VM comes back with them; a null
        /// changes skips saving entirely.
        /// </summary>
        public Task RestartVm(Action<Settings> changes = null)
        {
            return Task.Run(() =>
            {
                if (changes != null)
                {
                    _settingsLoader.SaveChanges(changes);
                }
                _backendClient.Request("RestartVm");
            });
        }

        /// <summary>
        /// A null mode is sent as {"mode":null}.
        /// </summary>
        public void SwitchDaemon(ContainerEngineMode? mode) => _backendClient.Request("SwitchDaemon", new { mode = mode?.ToString() });

        public void MoveVhd(string physicalPath) => _backendClient.Request("MoveVhd", new { physicalPath });

        public void ResizeVhd(string physicalPath, long newSize) => _backendClient.Request("ResizeVhd", new { physicalPath, newSize });

        /// <summary>
        /// When the backend's reply has no result, Request&lt;long&gt; gives default(long), so this
        /// returns 0.
        /// </summary>
        public long GetVhdSize(string physicalPath) => _backendClient.Request<long>("GetVhdSize", new { physicalPath });

        /// <summary>
        /// Machine-wide, not per-user: the common application-data folder plus Docker\vm, typically
        /// C:\ProgramData\Docker\vm.
        /// </summary>
        public string GetDefaultVhdxDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Docker", "vm");
        }

        /// <summary>
        /// A reply without a result reads as false.
        /// </summary>
        public bool LinuxBackendStarted() => _backendClient.Request<bool>("LinuxBackendStarted");
    }
}
