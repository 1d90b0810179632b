using System.Diagnostics;

namespace Docker.Core
{
    /// <summary>
    /// Starts programs: Run without a window, feeding standard input and collecting both outputs;
    /// RunWindowed through the shell.
    /// </summary>
    public class Cmd
    {
        public class Result
        {
            public int ExitCode { get; set; }
            public string StandardOutput { get; set; }
            public string ErrorOutput { get; set; }
        }

        /// <summary>
        /// Waits timeout milliseconds at most; a program still running then is killed and answers
        /// exit code -1.
        /// </summary>
        public Result Run(string exe, string args, string input, int timeout)
        {
            var startInfo = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();

                if (!process.WaitForExit(timeout))
                {
                    process.Kill();
                    process.WaitForExit();
                    return new Result { ExitCode = -1, StandardOutput = output.Result, ErrorOutput = $"{exe} {args} did not exit within {timeout} ms" };
                }

                return new Result { ExitCode = process.ExitCode, StandardOutput = output.Result, ErrorOutput = error.Result };
            }
        }

        public void RunWindowed(string path, string args)
        {
            Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true });
        }
    }
}
