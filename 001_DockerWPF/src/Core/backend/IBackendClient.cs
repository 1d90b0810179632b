using Docker.Core.di;

namespace Docker.Core.backend
{
    [ImplementedBy(typeof(BackendClient))]
    public interface IBackendClient
    {
        void EnableVersionPack(string version);
        InstallVersionPackResult InstallVersionPack(string archivePath);
    }

    public class InstallVersionPackResult
    {
        public string Error { get; set; }
    }
}
