using System;
using System.Threading;

namespace Docker.WPF.Crash
{
    public class CrashReport : ICrashReport
    {
        public string GatherDiagnostics() => throw new NotImplementedException();
        public void StopGatherDiagnostics() => throw new NotImplementedException();
        public void UploadDiagnostics(string UUID, CancellationTokenSource cts) => throw new NotImplementedException();
    }
}
