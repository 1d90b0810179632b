/*
 * Gathers diagnostics into a string, can stop gathering, and uploads under an id with a
 * cancellation source.
 */
using System.Threading;
using Docker.Core.di;

namespace Docker.WPF.Crash
{
    [ImplementedBy(typeof(CrashReport))]
    public interface ICrashReport
    {
        string GatherDiagnostics();
        void StopGatherDiagnostics();
        void UploadDiagnostics(string id, CancellationTokenSource cts);
    }
}
