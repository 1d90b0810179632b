/*
 * Defines a fixed set of cluster status values, each pairing a wire code with a display message
 * and a color name. The constructor is private, so these six static instances are the only ones
 * and can be compared by reference. ByCode turns a received code into one of them.
 */
namespace Docker.WPF
{
    public class KubernetesStatus
    {
        public static readonly KubernetesStatus Stopped = new KubernetesStatus("stopped", "Kubernetes is stopped", "red");
        public static readonly KubernetesStatus Starting = new KubernetesStatus("starting", "Kubernetes is starting...", "orange");
        public static readonly KubernetesStatus Running = new KubernetesStatus("running", "Kubernetes is running", "green");
        public static readonly KubernetesStatus Stopping = new KubernetesStatus("stopping", "Kubernetes is stopping...", "orange");
        public static readonly KubernetesStatus Unknown = new KubernetesStatus("unknown", "Kubernetes is in an unknown state", "red");
        public static readonly KubernetesStatus FailedToStart = new KubernetesStatus("failed to start", "Kubernetes failed to start", "red");

        public readonly string Code;

        public readonly string Message;

        public readonly string Color;
        
        private KubernetesStatus(string code, string message, string color)
        {
            Code = code;
            Message = message;
            Color = color;
        }

        /// <summary>
        /// Get the Kubernetes status from the code received
        /// * stopped
        /// * starting
        /// * running
        /// * stopping
        /// * failed to start
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static KubernetesStatus ByCode(string code)
        {
            // Matching is exact and case-sensitive. "Running", an empty string and null all fall
            // to Unknown, as does the code unknown itself, which has no case of its own.
            switch (code)
            {
                case "stopped":
                    return Stopped;
                case "starting":
                    return Starting;
                case "running":
                    return Running;
                case "stopping":
                    return Stopping;
                case "failed to start":
                    return FailedToStart;
                default:
                    return Unknown;
            }
        }
    }
}
