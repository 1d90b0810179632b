using Docker.Core.di;

namespace Docker.Core.backend
{
    [ImplementedBy(typeof(BackendClient))]
    public interface IBackendClient
    {
        void EnableVersionPack(string version);
        InstallVersionPackResult InstallVersionPack(string archivePath);
        /// <summary>
        /// Sends the action with its arguments (an object serialized to JSON, or null); a backend
        /// error throws DockerException.
        /// </summary>
        void Request(string action, object arguments = null);
        /// <summary>
        /// As Request, returning the backend's answer.
        /// </summary>
        T Request<T>(string action, object arguments = null);
    }

    public class InstallVersionPackResult
    {
        public string Error { get; set; }
    }
}
