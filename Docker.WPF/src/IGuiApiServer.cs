/*
 * Starts a server on a given named pipe with a cancellation token, and registers a handler for
 * each command string.
 */
using System.Threading;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(GuiApiServer))]
    public interface IGuiApiServer
    {
        Task Start(CancellationToken cancelToken, string namedPipe);
        void Register(string command, IGuiApiServerRequestHandler handler);
    }
}
