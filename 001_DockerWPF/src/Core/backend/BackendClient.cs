using System;

namespace Docker.Core.backend
{
    public class BackendClient : IBackendClient
    {
        public void EnableVersionPack(string version) => throw new NotImplementedException();
        public InstallVersionPackResult InstallVersionPack(string archivePath) => throw new NotImplementedException();
    }
}
