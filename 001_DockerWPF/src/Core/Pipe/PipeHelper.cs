using System;
using System.IO.Pipes;
using System.Security.Principal;

namespace Docker.Core.Pipe
{
    public static class PipeHelper
    {
        public static NamedPipeServerStream NewServerStream(string pipeName, SecurityIdentifier sid) => throw new NotImplementedException();

        public static NamedPipeServerStream NewCurrentUserServerStream(string pipeName, PipeTransmissionMode mode, int bufferSize) => throw new NotImplementedException();
    }
}
