/*
 * Kubernetes commands; the container resolves this interface to DriverClient through the
 * ImplementedBy attribute.
 */
using Docker.Core.di;

namespace Docker.Core
{
    [ImplementedBy(typeof(DriverClient))]
    public interface IDriverClient
    {
        void StartKubernetes();
        void StopKubernetes();
        void ResetKubernetes();
        void ToggleShowKubernetesSystemContainers(bool show);
    }
}
