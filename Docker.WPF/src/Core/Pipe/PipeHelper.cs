using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Docker.Core.Pipe
{
    /// <summary>
    /// Makes the asynchronous server ends of the program's pipes. Every instance of a name is one of
    /// several waiting at once, and only the current user (and the given group) may connect.
    /// </summary>
    public static class PipeHelper
    {
        public static NamedPipeServerStream NewServerStream(string pipeName, SecurityIdentifier sid)
        {
            return NewStream(pipeName, PipeTransmissionMode.Byte, 0, () =>
            {
                var security = CurrentUserSecurity();
                if (sid != null)
                {
                    security.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                }
                return security;
            });
        }

        public static NamedPipeServerStream NewCurrentUserServerStream(string pipeName, PipeTransmissionMode mode, int bufferSize)
        {
            return NewStream(pipeName, mode, bufferSize, CurrentUserSecurity);
        }

        /// <summary>
        /// Waits for a client; an instance that no client took is released before the
        /// cancellation or error reaches the caller.
        /// </summary>
        public static async Task WaitForClientAsync(NamedPipeServerStream stream, CancellationToken cancelToken)
        {
            try
            {
                await stream.WaitForConnectionAsync(cancelToken);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        private static PipeSecurity CurrentUserSecurity()
        {
            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            return security;
        }

        private static NamedPipeServerStream NewStream(string pipeName, PipeTransmissionMode mode, int bufferSize, Func<PipeSecurity> security)
        {
            try
            {
                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, mode, PipeOptions.Asynchronous, bufferSize, bufferSize, security());
            }
            catch (Exception e) when (e is NotImplementedException || e is PlatformNotSupportedException)
            {
                // Mono keeps no access rules on pipes (they are Unix sockets there): the same
                // stream without them.
                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, mode, PipeOptions.Asynchronous, bufferSize, bufferSize);
            }
        }
    }
}
