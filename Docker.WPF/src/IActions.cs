/*
 * Operations on the Docker backend VM and daemon: start, stop, shutdown, reset, destroy with an
 * engine mode and disk choice, daemon switching, and VHD move, resize, size and directory queries.
 * The two restarts are asynchronous and take optional daemon JSON or a settings change.
 */
using Docker.Core;
using Docker.Core.Pipe;
using Docker.WPF.win32;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Threading.Tasks;

namespace Docker.WPF
{
    public interface IActions
    {
        void Start();
        void StopVm();
        void ResetToDefault();
        void Destroy(ContainerEngineMode mode, bool keepDisk);
        void ShutdownVm();
        Task RestartDaemon(string daemonJson = null);
        Task RestartVm(Action<Settings> changes = null);
        void SwitchDaemon(ContainerEngineMode? mode);
        void MoveVhd(string physicalPath);
        void ResizeVhd(string physicalPath, long newSize);
        long GetVhdSize(string physicalPath);
        string GetDefaultVhdxDirectory();
        bool LinuxBackendStarted();
    }
}
