/*
 * Kubernetes state: events for status and activation changes, enabling or disabling, reset,
 * feature and current-state queries, and an orchestrator update given as a string.
 */
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(KubernetesState))]
    public interface IKubernetesState
    {
        event KubernetesState.StatusDelegate OnStatusChange;
        event KubernetesState.ActivationDelegate OnActivationChange;
        void ChangeState(bool enable);
        void ResetKubernetes();
        bool IsFeatureEnabled();
        KubernetesStatus GetCurrentState();
        void UpdateDockerConfigOrchestrator(string orchestrator);
    }
}
