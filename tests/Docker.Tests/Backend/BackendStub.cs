using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Docker.Tests.Backend
{
    /// <summary>
    /// Runs stubs/Backend as its own process on a fresh pipe name, keeping what it logs.
    /// </summary>
    public sealed class BackendStub : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _log = new List<string>();

        public string PipeName { get; } = "backend-test-" + Guid.NewGuid().ToString("N");

        public BackendStub(params string[] options)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe");
            var arguments = string.Join(" ", new[] { PipeName }.Concat(options).Select(a => "\"" + a + "\""));
            _process = Process.Start(new ProcessStartInfo(exe, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { lock (_log) { if (e.Data != null) _log.Add(e.Data); } };
            _process.BeginOutputReadLine();
        }

        /// <summary>
        /// The line logged for the action's request, waiting a little for it.
        /// </summary>
        public string LoggedRequest(string action)
        {
            for (var i = 0; i < 50; i++)
            {
                lock (_log)
                {
                    var line = _log.FirstOrDefault(l => l.Contains("] " + action + " "));
                    if (line != null)
                    {
                        return line;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
            // Mono serves a pipe from a Unix socket file, which a killed process leaves behind.
            File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName));
        }
    }
}
