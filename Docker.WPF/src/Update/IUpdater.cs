/*
 * Checks for updates with starting and up-to-date callbacks; ignoring can be turned off.
 */
using System.Threading.Tasks;

namespace Docker.WPF.Update
{
    public interface IUpdater
    {
        Task CheckForUpdates(System.Action startingUpdate, System.Action upToDate, bool disableIgnoring);
    }
}
