using Docker.Backend;
using Docker.Backend.Models;
using Docker.Core;
using Docker.Core.Backend;
using Docker.Core.Pipe;
using Docker.Core.storage;
using Docker.WPF.win32;
using Docker.WPF.BackendProtocol;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Threading.Tasks;
using Docker.Core.DllInjection;
using Docker.WPF.Filesharing;
using Docker.WPF.Properties;

namespace Docker.WPF
{
    /// <summary>
    /// Engine and VM lifecycle operations, plus management of the VM's virtual disk.
    /// </summary>
    public interface IActions
    {
        void Start();
        void StopVm();
        void ResetToDefault();
        void Destroy(ContainerEngineMode mode, bool keepDisk);
        void ShutdownVm();
        Task RestartDaemon();
        /// <summary>
        /// The optional changes delegate lets settings be updated as part of the restart.
        /// </summary>
        Task RestartVm(Action<Settings> changes = null);
        void SwitchDaemon(ContainerEngineMode? mode);
        void MoveVhd(string physicalPath);
        /// <summary>
        /// newSize is a long, in the same unit that GetVhdSize returns.
        /// </summary>
        void ResizeVhd(string physicalPath, long newSize);
        long GetVhdSize(string physicalPath);
        string GetDefaultVhdxDirectory();
        bool LinuxBackendStarted();
    }
}
