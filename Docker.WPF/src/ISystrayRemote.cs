/*
 * A single asynchronous Start that takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(SystrayRemote))]
    public interface ISystrayRemote
    {
        Task Start(CancellationToken cancelToken);
    }
}
