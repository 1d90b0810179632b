/*
 * The program's own error type; BackendClient throws it for backend errors, connect timeouts and
 * dropped connections.
 */
using System;

namespace Docker.Core
{
    public class DockerException : Exception
    {
        public DockerException(string message) : base(message)
        {
        }

        public DockerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
