/*
 * Checks that SegmentApi's Track and Identify return without waiting for the network. A listener
 * that never answers shows that Track does not block, and TestEnvironment's closed port makes
 * Identify fail so that its error can be found in the log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Docker.Core;
using Docker.WPF.Tracking;
using Xunit;

namespace Docker.Tests.Wpf
{
    public class SegmentApiTests
    {
        [Fact]
        public void CallsReturnAtOnceAndFailuresAreLoggedWhenTheAddressCannotBeReached()
        {
            var analytics = new SegmentApi();
            // Accepts connections but never answers: a call made in line would wait out the 100 s
            // HttpClient timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Connections queue without being accepted, so a request would wait with no answer.
            silent.Start();
            try
            {
                Environment.SetEnvironmentVariable("DOCKER_ANALYTICS_URL", $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}");
                var watch = Stopwatch.StartNew();
                analytics.Track(AnalyticEvents.AppLaunched, new Dictionary<string, object> { ["key"] = "value" });
                // Returning in under 5 s shows that Track does not wait for the request to finish.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), $"Track took {watch.Elapsed}");
            }
            finally
            {
                Environment.SetEnvironmentVariable("DOCKER_ANALYTICS_URL", "http://127.0.0.1:9");
            }

            // The closed port set by TestEnvironment.
            analytics.Identify(new Dictionary<IdentityKey, object> { [IdentityKey.Username] = "someone" });
            // The failure is logged later, so the log is polled for up to 10 s.
            Assert.True(SpinWait.SpinUntil(() => ReadLog().Contains("Could not send analytics identify"), TimeSpan.FromSeconds(10)));
            silent.Stop();
        }

        private static string ReadLog()
        {
            if (!File.Exists(Paths.LogFilename))
            {
                // No log file yet counts as empty, so the poll keeps going instead of throwing.
                return "";
            }
            // FileShare.ReadWrite lets the file be read while the logger may still have it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(Paths.LogFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
