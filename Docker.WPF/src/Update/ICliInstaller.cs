/*
 * Checks for updates asynchronously and yields an UpdateStatus; the flag turns off ignorings.
 */
using System.Threading.Tasks;

namespace Docker.WPF.Update
{
    public interface ICliInstaller
    {
        Task<UpdateStatus> CheckForUpdates(bool disableIgnorings);
    }
}
