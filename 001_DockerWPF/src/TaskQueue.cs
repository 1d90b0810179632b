using System;
using System.Threading.Tasks;

namespace Docker.WPF
{
    public class TaskQueue : ITaskQueue
    {
        public delegate void VoidDelegate();
        public delegate void BoolDelegate(bool success);

        public event VoidDelegate Started;
        public event BoolDelegate Ended;

        public Task<bool> Queue(Action task) => throw new NotImplementedException();

        public Task<bool> QueueWithWaitMessage(string message, Action task) => throw new NotImplementedException();

        public void Shutdown(string message, Action finalTask) => throw new NotImplementedException();

        public void Shutdown() => throw new NotImplementedException();
    }
}
