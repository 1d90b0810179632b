/*
 * Tests the systray's remote share request by sending JSON requests to a SystrayRemoteHost and
 * checking the integer status it returns, the drives it records in SharedDrives and the requests
 * it logs on its Backend stub. Extra string pairs passed to the host, such as "--error" with
 * "Mount=...", set how the stub answers Mount. Hosts built with false show a toast that the test
 * must answer. The other tests pass true and get a reply without one.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Docker.Win32Helpers;
using Docker.WPF.win32;
using Windows.UI.Notifications;
using Xunit;

namespace Docker.Tests.Systray
{
    public class SystrayRemoteTests
    {
        /// <summary>
        /// Action 1 with the single argument "/" asks to share the root drive; every test except
        /// the malformed ones sends this request.
        /// </summary>
        private const string ShareRoot = "{\"action\":1,\"arguments\":[\"/\"]}";

        [Fact]
        public async Task UnattendedShareMountsTheDriveWithTheStoredCredentialAndRecordsIt()
        {
            var store = new CredentialStore(ShareHelper.CredentialTarget);
            // The credential goes into the store under the same target ShareHelper uses, so the
            // mount can find it.
            store.Store(new StoredCredentials { Login = "alice", EncryptedPassword = Encoding.UTF8.GetBytes("secret") });
            using (var host = new SystrayRemoteHost(true))
            {
                Assert.Equal(0, await host.Send(ShareRoot));
                Assert.True(host.SharedDrives.List()["/"]);
                // The logged Mount request carries the stored login, but the password is written
                // as "***" and not as "secret".
                Assert.Contains("{\"drive\":\"/\",\"user\":\"alice\",\"password\":\"***\"}", host.Backend.LoggedRequest("Mount"));
            }
            // Resetting through ShareHelper is checked with the test's own store: TryLoad must
            // find nothing afterwards.
            new ShareHelper(null, null).ResetCredential();
            Assert.False(store.TryLoad(out _));
        }

        [Fact]
        public async Task AlreadySharedDriveSucceedsWithoutTheBackend()
        {
            // The stub would fail any Mount, so a status of 0 shows that the drive already marked
            // as shared is answered without asking the backend.
            using (var host = new SystrayRemoteHost(true, "--error", "Mount=not to be asked"))
            {
                host.SharedDrives.SetShared("/", true);

                Assert.Equal(0, await host.Send(ShareRoot));
            }
        }

        [Theory]
        [InlineData("--result", "Mount=firewall", 3)]
        [InlineData("--error", "Mount=access denied", 4)]
        public async Task FailedMountIsReportedAndNotRecorded(string option, string answer, int status)
        {
            using (var host = new SystrayRemoteHost(true, option, answer))
            {
                // Both a "firewall" result (status 3) and an error answer (status 4) fail the
                // request, and the drive must stay out of SharedDrives.
                Assert.Equal(status, await host.Send(ShareRoot));
                Assert.False(host.SharedDrives.List().ContainsKey("/"));
            }
        }

        [Theory]
        [InlineData("ok", 0)]
        [InlineData("cancel", 2)]
        [InlineData(null, 2)]
        public async Task ToastAnswerDecidesTheShare(string activation, int status)
        {
            var shown = new TaskCompletionSource<ToastNotification>();
            Action<ToastNotification> onShown = t => shown.TrySetResult(t);
            // ToastShown is static, so the handler is removed in finally; otherwise it would stay
            // attached after this test.
            ToastNotificationManager.ToastShown += onShown;
            try
            {
                using (var host = new SystrayRemoteHost(false))
                {
                    // Send is not awaited yet, because the reply only arrives once the toast is
                    // answered.
                    var reply = host.Send(ShareRoot);
                    // Racing a 5 s delay keeps the test from hanging if no toast appears;
                    // Assert.Same then fails instead.
                    Assert.Same(shown.Task, await Task.WhenAny(shown.Task, Task.Delay(5000)));
                    var toast = await shown.Task;
                    Assert.Contains("tile-icon.png", toast.Content.GetXml());
                    // A null activation dismisses the toast, which gives status 2, the same as
                    // "cancel".
                    if (activation == null)
                    {
                        toast.Dismiss();
                    }
                    else
                    {
                        toast.Activate(activation);
                    }

                    Assert.Equal(status, await reply);
                    // The drive is recorded only when the status is 0, i.e. only for "ok".
                    Assert.Equal(status == 0, host.SharedDrives.List().ContainsKey("/"));
                }
            }
            finally
            {
                ToastNotificationManager.ToastShown -= onShown;
            }
        }

        [Theory]
        [InlineData("{\"action\":1}", -3)]
        [InlineData("{\"action\":2,\"arguments\":[\"/\"]}", -1)]
        public async Task MalformedRequestIsRefused(string request, int status)
        {
            using (var host = new SystrayRemoteHost(true))
            {
                // Action 1 with no arguments gives -3, and action 2 gives -1, even with a valid
                // argument.
                Assert.Equal(status, await host.Send(request));
            }
        }
    }
}
