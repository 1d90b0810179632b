/*
 * Queues actions, each giving a Task<bool>, optionally with a wait message; raises Started and
 * Ended events; and shuts down with or without a message and final action.
 */
using System;
using System.Threading.Tasks;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(TaskQueue))]
    public interface ITaskQueue
    {
        event TaskQueue.VoidDelegate Started;
        event TaskQueue.BoolDelegate Ended;
        Task<bool> Queue(Action task);
        Task<bool> QueueWithWaitMessage(string message, Action task);
        void Shutdown(string message, Action finalTask);
        void Shutdown();
    }
}
