using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    /// <summary>
    /// What the workflow's own steps share: they are never optional and take no uninstall info.
    /// </summary>
    abstract class StepBase : IStep
    {
        public ILog Log { get; set; }
        public abstract string Description { get; }
        public bool IsOptional => false;
        public bool Enabled { get; set; } = true;
        public string BasePath { get; set; }
        public UninstallInfo Info { get; set; }

        public abstract Task DoAsync(CancellationToken cancelToken);
        public abstract Task UndoAsync();
    }
}
