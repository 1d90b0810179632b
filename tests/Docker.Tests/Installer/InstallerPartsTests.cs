/*
 * Unit tests for installer pieces used by the workflows: the build number comparer, the parser for
 * OS version predicates, the OS prerequisite, rotation of the file log, the round trip of
 * uninstall info and the HTTP download step with its undo. Every test builds its own objects and
 * files; the download test also serves one response from a local HTTP listener.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LightweightInstaller;
using Xunit;

namespace Docker.Tests.Installer
{
    public class InstallerPartsTests
    {
        [Theory]
        [InlineData("100", "101", true)]
        [InlineData("101", "100", false)]
        [InlineData("100", "100", false)]
        [InlineData("17.9.0", "17.10.0", true)]
        [InlineData("1.2", "1.2.1", true)]
        public void BuildComparer_ComparesNumbersPartByPart(string existing, string candidate, bool superior)
        {
            Assert.Equal(superior, new BuildComparer().IsVersionSuperior(existing, candidate));
        }

        [Theory]
        [InlineData(">= 10.0.14393", "10.0.14393", true)]
        [InlineData(">= 10.0.14393", "10.0.10586", false)]
        [InlineData("<10.0", "6.3.9600", true)]
        [InlineData("> 10.0.0", "10.0.0", false)]
        [InlineData("== 10.0.1", "10.0.1", true)]
        [InlineData("!= 10.0.1", "10.0.1", false)]
        public void ParsePredicate_ComparesTheOsVersion(string expression, string os, bool expected)
        {
            Assert.Equal(expected, WindowsOSVersion.ParsePredicate(expression).Invoke(new WindowsOSVersion(Version.Parse(os))));
        }

        [Fact]
        public void OsVersionPreRequisite_WithBadExpression_IsNotFulfilled()
        {
            // An expression that cannot be parsed leaves the prerequisite unfulfilled, and reading
            // IsFullFilled does not throw.
            Assert.False(new OsVersionPreRequisite { Expression = "newer than 10" }.IsFullFilled);
        }

        [Fact]
        public void FileLogManager_KeepsNineRotatedFilesAndForwardsItsFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var log = Path.Combine(dir, "install.log");
                File.WriteAllText(log, "current");
                // With the current log and nine numbered logs, the folder starts with 10 files.
                for (var i = 1; i <= 9; i++)
                {
                    File.WriteAllText(Path.Combine(dir, $"install{i}.log"), "old" + i);
                }

                // Without append, opening the log rotates: the current log becomes install1, each
                // installN moves to N+1, and the old install9 is dropped, so the count stays at
                // 10.
                var manager = new FileLogManager(log, appendLogs: false);
                manager.GetLog("test").LogOut("fresh");

                Assert.Equal(10, Directory.GetFiles(dir).Length);
                Assert.Equal("current", File.ReadAllText(Path.Combine(dir, "install1.log")));
                // install9 now holds what was install8 ("old8"), and "old9" is gone.
                Assert.Equal("old8", File.ReadAllText(Path.Combine(dir, "install9.log")));
                // A new line in the fresh log ends with the logger name in brackets and the
                // message.
                Assert.EndsWith("[test] fresh", File.ReadAllText(log).Trim());
                // ForwardingArg puts the log path in quotes so that a path with spaces survives as
                // one argument.
                Assert.Equal($"--log-output-file=\"{log}\"", manager.ForwardingArg);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UninstallInfo_SerializedIsReadBackOnceAndDeleted()
        {
            // appendLogs is true here, so no rotation takes place.
            var log = new FileLogManager(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log"), true).GetLog("test");
            var path = new UninstallInfo { Version = "100" }.Serialize(log);

            // Reading the info back returns the version and deletes the file.
            Assert.Equal("100", UninstallInfo.DeserializeAndDelete(path, log).Version);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task DownloadStep_FetchesHttpPackageAndUndoDeletesIt()
        {
            // Binding port 0 makes the system pick a free port; its number is read and the
            // listener is stopped so that HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/");
                http.Start();
                // Serves one request with 200000 bytes whose values run from 0 to 255 and repeat;
                // ContentLength64 gives the download a known size.
                var serve = http.GetContextAsync().ContinueWith(t =>
                {
                    var body = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
                    t.Result.Response.ContentLength64 = body.Length;
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });
                var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
                var step = new DownloadStep(new WizardProgress("1")) { InputPath = $"http://127.0.0.1:{port}/package.zip", OutputPath = output };

                await step.DoAsync(CancellationToken.None);
                // Awaiting the server task makes any error thrown while serving fail the test.
                await serve;

                Assert.Equal(200000, new FileInfo(output).Length);
                // After a completed download, the step's progress reads 100.
                Assert.Equal(100, step.Progress.Value);
                await step.UndoAsync();
                Assert.False(File.Exists(output));
            }
        }
    }
}
