/*
 * Warns with a message or quits with one through a task queue, and takes the quit action to use.
 */
namespace Docker.WPF.Notifications
{
    public interface IBackendExceptionReplier
    {
        void SetQuitAction(System.Action action);
        void Warn(string message);
        void QuitWithMessage(string message, ITaskQueue taskQueue);
    }
}
