using System;

namespace Docker.Core
{
    public class DriverClient : IDriverClient
    {
        public void StartKubernetes() => throw new NotImplementedException();
        public void StopKubernetes() => throw new NotImplementedException();
        public void ResetKubernetes() => throw new NotImplementedException();
        public void ToggleShowKubernetesSystemContainers(bool show) => throw new NotImplementedException();
    }
}
