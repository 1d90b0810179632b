/*
 * Checks CrashReport's diagnostics flow: GatherDiagnostics returns an id and leaves a zip named
 * after it in the temp folder, and UploadDiagnostics posts that zip to the address in
 * DOCKER_DIAGNOSTICS_URL. The upload test first lets the call fail against TestEnvironment's
 * closed port, then with an already cancelled token, and finally lets a local HttpListener receive
 * the request. The body it receives is compared byte for byte with the zip on disk.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Docker.Core;
using Docker.WPF;
using Docker.WPF.Crash;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Docker.Tests.Wpf
{
    public class CrashReportTests
    {
        [Fact]
        public void GatherDiagnosticsZipsTheLogAndSettingsUnderANewId()
        {
            // A recognisable ProxyExclude value proves that the zip holds the current
            // settings.json.
            new SettingsLoader().SaveChanges(s => s.ProxyExclude = "gathered.example");
            var id = new CrashReport().GatherDiagnostics();
            var zipPath = Path.Combine(Path.GetTempPath(), id + ".zip");
            try
            {
                using (var zip = new ZipFile(zipPath))
                {
                    // The log inside the zip already contains the line written while gathering, so
                    // the log is added after that line is logged.
                    Assert.Contains($"Gathering diagnostics into {zipPath}", Read(zip, "log.txt"));
                    Assert.Contains("gathered.example", Read(zip, "settings.json"));
                }
            }
            finally
            {
                File.Delete(zipPath);
            }
        }

        [Fact]
        public async Task UploadPostsTheZipUnderItsIdAndFailsWhenItCannotBeDone()
        {
            var report = new CrashReport();
            var id = report.GatherDiagnostics();
            var zipPath = Path.Combine(Path.GetTempPath(), id + ".zip");
            // FreePort picks a port no other listener holds, so the HttpListener can claim it.
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                // TestEnvironment points the upload at a closed port.
                Assert.ThrowsAny<HttpRequestException>(() => report.UploadDiagnostics(id, new CancellationTokenSource()));

                Environment.SetEnvironmentVariable("DOCKER_DIAGNOSTICS_URL", $"http://127.0.0.1:{port}/upload");
                var cancelled = new CancellationTokenSource();
                // The token is cancelled before the call, so the upload must throw
                // OperationCanceledException.
                cancelled.Cancel();
                Assert.ThrowsAny<OperationCanceledException>(() => report.UploadDiagnostics(id, cancelled));

                // GetContext blocks until one request arrives, so it runs on another task before
                // the synchronous upload starts.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    // Closing the response completes the request, so UploadDiagnostics can return.
                    context.Response.Close();
                    return (context.Request.HttpMethod, context.Request.Url.AbsolutePath, body.ToArray());
                });
                report.UploadDiagnostics(id, new CancellationTokenSource());
                var (method, path, body) = await received;
                // The id is appended to the configured path, e.g. ".../upload" becomes
                // "/upload/<id>".
                Assert.Equal(("POST", "/upload/" + id), (method, path));
                Assert.Equal(File.ReadAllBytes(zipPath), body);
            }
            finally
            {
                // Environment variables are process-wide, so the closed port is restored for the
                // other tests.
                Environment.SetEnvironmentVariable("DOCKER_DIAGNOSTICS_URL", "http://127.0.0.1:9");
                listener.Close();
                File.Delete(zipPath);
            }
        }

        private static string Read(ZipFile zip, string entry)
        {
            using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(entry))))
            {
                return reader.ReadToEnd();
            }
        }

        private static int FreePort()
        {
            // Binding port 0 makes the system assign a free port; the socket is then stopped so
            // the port can be used again.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
