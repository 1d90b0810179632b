using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    /// <summary>
    /// A workflow the wizard window drives.
    /// </summary>
    public interface IWizardStateMachine
    {
        string Title { get; }

        void Initialize(IWizardVisualStateCallback callback);
        Task ProcessAsync(CancellationToken cancelToken);

        /// <summary>
        /// A null or empty packagePath cancels.
        /// </summary>
        void OnPackageSelected(string packagePath, string build, string humanVersion, bool forceUpdate);
        void OnOptionsSelected();
    }
}
