using System;
using System.Threading.Tasks;
using Docker.Core;

namespace Docker.WPF
{
    public class Actions : IActions
    {
        public void Start() => throw new NotImplementedException();
        public void StopVm() => throw new NotImplementedException();
        public void ResetToDefault() => throw new NotImplementedException();
        public void Destroy(ContainerEngineMode mode, bool keepDisk) => throw new NotImplementedException();
        public void ShutdownVm() => throw new NotImplementedException();
        public Task RestartDaemon(string daemonJson = null) => throw new NotImplementedException();
        public Task RestartVm(Action<Settings> changes = null) => throw new NotImplementedException();
        public void SwitchDaemon(ContainerEngineMode? mode) => throw new NotImplementedException();
        public void MoveVhd(string physicalPath) => throw new NotImplementedException();
        public void ResizeVhd(string physicalPath, long newSize) => throw new NotImplementedException();
        public long GetVhdSize(string physicalPath) => throw new NotImplementedException();
        public string GetDefaultVhdxDirectory() => throw new NotImplementedException();
        public bool LinuxBackendStarted() => throw new NotImplementedException();
    }
}
