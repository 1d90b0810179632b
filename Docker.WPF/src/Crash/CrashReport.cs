/*
 * Zips the log file and the settings file into a new archive in the temp folder, named by a fresh
 * GUID, and returns that GUID. The archive can later be posted to the diagnostics upload address
 * under the same GUID. The GUID is the only link between gathering and uploading, so
 * UploadDiagnostics needs the id that GatherDiagnostics returned. StopGatherDiagnostics cancels
 * the most recent gathering through a token source that both methods share.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Docker.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Docker.WPF.Crash
{
    /// <summary>
    /// Diagnostics are the log file and settings.json, zipped as &lt;id&gt;.zip in the temp folder.
    /// </summary>
    public class CrashReport : ICrashReport
    {
        private readonly ILogger _logger = new Logger(typeof(CrashReport));
        /// <summary>
        /// Replaced by each GatherDiagnostics call, so StopGatherDiagnostics reaches only the
        /// newest gathering.
        /// </summary>
        private CancellationTokenSource _gatherCts;

        public string GatherDiagnostics()
        {
            var cts = new CancellationTokenSource();
            _gatherCts = cts;
            var id = Guid.NewGuid().ToString();
            var zipPath = Path.Combine(Path.GetTempPath(), id + ".zip");
            _logger.Info($"Gathering diagnostics into {zipPath}");
            try
            {
                using (var zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    foreach (var file in new[] { Paths.LogFilename, Paths.SettingsFile })
                    {
                        // Cancellation is checked only between files, so a copy that has already
                        // started finishes first.
                        cts.Token.ThrowIfCancellationRequested();
                        // A missing file is skipped; if neither file exists, the zip has no
                        // entries.
                        if (!File.Exists(file))
                        {
                            continue;
                        }
                        zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
                        // The logger keeps appending meanwhile.
                        using (var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            input.CopyTo(zip);
                        }
                    }
                }
            }
            catch
            {
                // Removes the partial archive on cancellation or I/O failure before rethrowing, so
                // no half-written zip is left under the id.
                File.Delete(zipPath);
                throw;
            }
            return id;
        }

        public void StopGatherDiagnostics()
        {
            _gatherCts?.Cancel();
        }

        public void UploadDiagnostics(string id, CancellationTokenSource cts)
        {
            _logger.Info($"Uploading diagnostics {id}");
            using (var client = new HttpClient())
            using (var content = new StreamContent(File.OpenRead(Path.Combine(Path.GetTempPath(), id + ".zip"))))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                // Blocks the calling thread until the post completes; a non-success status then
                // throws HttpRequestException.
                var response = client.PostAsync($"{Urls.DiagnosticsUpload}/{id}", content, cts.Token).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
