/*
 * Install step that extracts the package zip into BasePath with SharpZipLib's FastZip. It updates
 * the shared WizardProgress for each file and records every written path, so UndoAsync deletes
 * exactly those files. PackagePath and BasePath must be set before DoAsync.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;

namespace LightweightInstaller
{
    /// <summary>
    /// Extracts the package's files under BasePath, keeping their folders; the manifest is left to
    /// RegisterProductStep.
    /// </summary>
    class UnpackArtifactsStep : StepBase
    {
        readonly List<string> _written = new List<string>();

        public string PackagePath { get; set; }
        public WizardProgress Progress { get; }
        public override string Description => "Unpack the files";

        public UnpackArtifactsStep(WizardProgress progress)
        {
            Progress = progress;
        }

        public override async Task DoAsync(CancellationToken cancelToken)
        {
            long total;
            using (var zip = new ZipFile(PackagePath))
            {
                // Count includes all entries, including directories and the excluded manifest,
                // while ProcessFile fires per extracted file. For example, 10 file entries with
                // the manifest excluded end at Value 90.
                total = zip.Count;
            }
            Progress.IsIndeterminate = false;
            Progress.MainText = "Unpacking files...";
            var events = new FastZipEvents
            {
                ProcessFile = (sender, e) =>
                {
                    _written.Add(Path.Combine(BasePath, e.Name));
                    Progress.SubText = e.Name;
                    Progress.Value = 100.0 * _written.Count / total;
                    // Clearing ContinueRunning stops FastZip after this file. The check after
                    // extraction then turns the cancel into an OperationCanceledException.
                    e.ContinueRunning = !cancelToken.IsCancellationRequested;
                }
            };
            // The filter "-^installationmanifest\.json$" excludes that name. Extraction runs on a
            // pool thread so the window stays responsive.
            await Task.Run(() => new FastZip(events).ExtractZip(PackagePath, BasePath, FastZip.Overwrite.Always, null,
                @"-^installationmanifest\.json$", null, false));
            cancelToken.ThrowIfCancellationRequested();
        }

        public override Task UndoAsync()
        {
            foreach (var file in _written)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            return Task.FromResult(true);
        }
    }
}
