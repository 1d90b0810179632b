using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    interface IStep
    {
        ILog Log { set; }
        string Description { get; }
        bool IsOptional { get; }
        bool Enabled { get; set; }
        string BasePath { set; }
        UninstallInfo Info { set; }

        Task DoAsync(CancellationToken cancelToken);

        /// <summary>
        /// Reverts what DoAsync did; rollback and uninstall call it.
        /// </summary>
        Task UndoAsync();
    }
}
