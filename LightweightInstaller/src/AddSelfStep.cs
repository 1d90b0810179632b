/*
 * Copies the running executable into the install folder under the given file name, overwriting any
 * earlier copy; undo deletes that copy. When the installer already runs from the destination, no
 * copy is made.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    /// <summary>
    /// Copies the running installer into BasePath, where it later serves as the uninstaller.
    /// </summary>
    class AddSelfStep : StepBase
    {
        readonly string _fileName;

        public override string Description => "Add the installer";

        public AddSelfStep(string fileName)
        {
            _fileName = fileName;
        }

        string Destination => Path.Combine(BasePath, _fileName);

        public override Task DoAsync(CancellationToken cancelToken)
        {
            var myPath = Process.GetCurrentProcess().MainModule.FileName;
            // Ordinal, case-sensitive comparison: the same path written in a different case or
            // form counts as different.
            if (myPath != Destination)
            {
                File.Copy(myPath, Destination, overwrite: true);
            }
            // The step runs synchronously; the completed task only satisfies the async step
            // interface.
            return Task.FromResult(true);
        }

        public override Task UndoAsync()
        {
            if (File.Exists(Destination))
            {
                File.Delete(Destination);
            }
            return Task.FromResult(true);
        }
    }
}
