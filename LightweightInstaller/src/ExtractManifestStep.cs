/*
 * Opens the package zip at PackagePath, reads the manifest entry as text into ManifestJson and
 * parses it into Manifest, so that later steps can use both.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;

namespace LightweightInstaller
{
    /// <summary>
    /// Reads installationmanifest.json from the package zip.
    /// </summary>
    class ExtractManifestStep : StepBase
    {
        readonly WizardProgress _progress;

        public const string ManifestFileName = "installationmanifest.json";

        public string PackagePath { get; set; }
        public Manifest Manifest { get; private set; }
        public string ManifestJson { get; private set; }
        public override string Description => "Read the package manifest";

        public ExtractManifestStep(WizardProgress progress)
        {
            _progress = progress;
        }

        public override Task DoAsync(CancellationToken cancelToken)
        {
            // The zip read reports no length, so the progress stays indeterminate.
            _progress.IsIndeterminate = true;
            _progress.MainText = "Reading package...";
            using (var zip = new ZipFile(PackagePath))
            {
                // A package without the manifest entry stops with InvalidDataException here
                // instead of passing a null entry on.
                var entry = zip.GetEntry(ManifestFileName) ?? throw new InvalidDataException("The package has no " + ManifestFileName);
                // StreamReader honours a byte order mark and otherwise reads UTF-8.
                using (var reader = new StreamReader(zip.GetInputStream(entry)))
                {
                    ManifestJson = reader.ReadToEnd();
                }
            }
            // Parsed after the zip is closed; if parsing throws, ManifestJson still holds the raw
            // text.
            Manifest = Manifest.FromJson(ManifestJson);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Nothing was written.
        /// </summary>
        public override Task UndoAsync() => Task.FromResult(true);
    }
}
