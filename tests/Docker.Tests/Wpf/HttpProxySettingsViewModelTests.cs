using System;
using System.Threading.Tasks;
using Docker.Core;
using Docker.WPF;
using Xunit;

namespace Docker.Tests.Wpf
{
    public class HttpProxySettingsViewModelTests
    {
        [Fact]
        public void ApplySavesThroughRestartVmAndThenNothingHasChanged()
        {
            var loader = new SettingsLoader();
            loader.SaveChanges(s => { s.UseHttpProxy = false; s.ProxyHttp = s.ProxyHttps = s.ProxyExclude = null; });
            var actions = new SavingActions();
            var model = HttpProxySettingsViewModel.Load(loader.Get(), actions);
            Assert.False(model.CheckIfSettingsChanged());

            model.UseHttpProxy = true;
            model.ProxyHttp = "http://proxy.local:3128";
            model.ProxyExclude = "localhost";
            Assert.True(model.CheckIfSettingsChanged());

            model.Apply();
            Assert.Equal(1, actions.VmRestarts);
            Assert.False(model.CheckIfSettingsChanged());
            var saved = loader.Get();
            Assert.Equal((true, "http://proxy.local:3128", null, "localhost"), (saved.UseHttpProxy, saved.ProxyHttp, saved.ProxyHttps, saved.ProxyExclude));
        }

        /// <summary>
        /// Restarts the VM as Actions does, without a backend: the changes are saved.
        /// </summary>
        private class SavingActions : IActions
        {
            public int VmRestarts { get; private set; }

            public Task RestartVm(Action<Settings> changes = null)
            {
                VmRestarts++;
                new SettingsLoader().SaveChanges(changes ?? (s => { }));
                return Task.CompletedTask;
            }

            public void Start() => throw new NotSupportedException();
            public void StopVm() => throw new NotSupportedException();
            public void ResetToDefault() => throw new NotSupportedException();
            public void Destroy(ContainerEngineMode mode, bool keepDisk) => throw new NotSupportedException();
            public void ShutdownVm() => throw new NotSupportedException();
            public Task RestartDaemon(string daemonJson = null) => throw new NotSupportedException();
            public void SwitchDaemon(ContainerEngineMode? mode) => throw new NotSupportedException();
            public void MoveVhd(string physicalPath) => throw new NotSupportedException();
            public void ResizeVhd(string physicalPath, long newSize) => throw new NotSupportedException();
            public long GetVhdSize(string physicalPath) => throw new NotSupportedException();
            public string GetDefaultVhdxDirectory() => throw new NotSupportedException();
            public bool LinuxBackendStarted() => throw new NotSupportedException();
        }
    }
}
