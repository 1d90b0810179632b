/*
 * Forwards each Kubernetes command to the backend as a named request that expects no reply value.
 * Any error the backend reports surfaces from the call as DockerException, because Request throws
 * it.
 */
using Docker.Core.backend;

namespace Docker.Core
{
    /// <summary>
    /// Drives the Kubernetes cluster through the backend.
    /// </summary>
    public class DriverClient : IDriverClient
    {
        private readonly IBackendClient _backendClient;

        public DriverClient(IBackendClient backendClient)
        {
            _backendClient = backendClient;
        }

        public void StartKubernetes() => _backendClient.Request("StartKubernetes");
        public void StopKubernetes() => _backendClient.Request("StopKubernetes");
        public void ResetKubernetes() => _backendClient.Request("ResetKubernetes");
        /// <summary>
        /// The flag is sent as the argument object's only field, for example {"show":true}.
        /// </summary>
        public void ToggleShowKubernetesSystemContainers(bool show) => _backendClient.Request("ToggleShowKubernetesSystemContainers", new { show });
    }
}
