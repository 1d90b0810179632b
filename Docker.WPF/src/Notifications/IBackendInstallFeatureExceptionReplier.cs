/*
 * Answers a BackendInstallFeatureException by asking the user through a task queue, with a
 * settable quit action.
 */
using Docker.Core;
using Docker.Core.backend;

namespace Docker.WPF.Notifications
{
    public interface IBackendInstallFeatureExceptionReplier
    {
        void SetQuitAction(System.Action action);
        void AskToUser(BackendInstallFeatureException exception, ITaskQueue taskQueue);
    }
}
