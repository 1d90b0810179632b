/*
 * Checks that HttpProxySettingsViewModel tracks its edits against the loaded settings and that
 * Apply writes them through Actions, which asks the backend stub to restart the VM.
 */
using Docker.Core.backend;
using Docker.Tests.Backend;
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
            // Settings live in one file shared by the tests in this process, so the proxy fields
            // are reset to a known baseline first.
            loader.SaveChanges(s => { s.UseHttpProxy = false; s.ProxyHttp = s.ProxyHttps = s.ProxyExclude = null; });
            using (var backend = new BackendStub())
            {
                var model = HttpProxySettingsViewModel.Load(loader.Get(), new Actions(new BackendClient(backend.PipeName), loader));
                Assert.False(model.CheckIfSettingsChanged());

                model.UseHttpProxy = true;
                model.ProxyHttp = "http://proxy.local:3128";
                model.ProxyExclude = "localhost";
                Assert.True(model.CheckIfSettingsChanged());

                model.Apply();
                // The restart saves the changes before it asks the backend.
                Assert.NotNull(backend.LoggedRequest("RestartVm"));
                // After Apply the model compares against the saved values, so nothing counts as
                // changed.
                Assert.False(model.CheckIfSettingsChanged());
                var saved = loader.Get();
                // ProxyHttps was never set and stays null.
                Assert.Equal((true, "http://proxy.local:3128", null, "localhost"), (saved.UseHttpProxy, saved.ProxyHttp, saved.ProxyHttps, saved.ProxyExclude));
            }
        }
    }
}
