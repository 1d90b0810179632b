/*
 * Fills OutputPath from one of three sources, chosen by the form of InputPath, and streams the
 * data in 80 KB chunks while it updates the shared progress. Both paths must be set before DoAsync
 * runs. Undo deletes the output file.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    /// <summary>
    /// Brings the package to OutputPath: "res:NAME" from the installer's embedded resource NAME, an
    /// http or https address downloaded, anything else copied as a local path.
    /// </summary>
    class DownloadStep : StepBase
    {
        public string InputPath { get; set; }
        public string OutputPath { get; set; }
        public WizardProgress Progress { get; }
        public override string Description => "Download the package";

        public DownloadStep(WizardProgress progress)
        {
            Progress = progress;
        }

        public override async Task DoAsync(CancellationToken cancelToken)
        {
            Progress.MainText = "Downloading...";
            Progress.SubText = InputPath;
            if (InputPath.StartsWith("res:"))
            {
                // Drops the four-character "res:" prefix; for example, "res:pkg.zip" looks up the
                // resource "pkg.zip".
                var name = InputPath.Substring(4);
                using (var input = typeof(DownloadStep).Assembly.GetManifestResourceStream(name)
                                   ?? throw new FileNotFoundException("No embedded package " + name))
                {
                    await CopyAsync(input, input.Length, cancelToken);
                }
            }
            else if (InputPath.StartsWith("http://") || InputPath.StartsWith("https://"))
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(InputPath, HttpCompletionOption.ResponseHeadersRead, cancelToken))
                {
                    response.EnsureSuccessStatusCode();
                    using (var input = await response.Content.ReadAsStreamAsync())
                    {
                        // Without a Content-Length header the length is 0, which switches the
                        // progress to indeterminate.
                        await CopyAsync(input, response.Content.Headers.ContentLength ?? 0, cancelToken);
                    }
                }
            }
            else
            {
                using (var input = File.OpenRead(InputPath))
                {
                    await CopyAsync(input, input.Length, cancelToken);
                }
            }
        }

        async Task CopyAsync(Stream input, long length, CancellationToken cancelToken)
        {
            Progress.IsIndeterminate = length <= 0;
            var buffer = new byte[81920];
            long done = 0;
            int read;
            // File.Create truncates an existing file. A cancellation or a failure leaves a partial
            // file for UndoAsync to remove.
            using (var output = File.Create(OutputPath))
            {
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length, cancelToken)) > 0)
                {
                    await output.WriteAsync(buffer, 0, read, cancelToken);
                    done += read;
                    if (length > 0)
                    {
                        // Example: 40,960 of 163,840 bytes gives 25.0.
                        Progress.Value = 100.0 * done / length;
                    }
                }
            }
        }

        public override Task UndoAsync()
        {
            if (File.Exists(OutputPath))
            {
                File.Delete(OutputPath);
            }
            return Task.FromResult(true);
        }
    }
}
