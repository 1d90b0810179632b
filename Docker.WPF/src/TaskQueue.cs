/*
 * Runs every action on one background thread. Queue adds a task to the pending queue under a lock
 * on that queue and pulses the thread. Run then takes the tasks one by one, and each caller's
 * Task<bool> completes with whether its action finished without throwing. Started and Ended
 * bracket each busy spell, which lasts until Take finds the queue empty. Once the queue is closed,
 * no new work is accepted; the thread runs what is left and then exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Docker.Core;

namespace Docker.WPF
{
    /// <summary>
    /// Runs the queued actions one at a time, in order, on a background thread. Started is raised
    /// when work arrives at an idle queue, Ended when the queue is drained again, with false when
    /// an action of that run threw.
    /// </summary>
    public class TaskQueue : ITaskQueue
    {
        public delegate void VoidDelegate();
        public delegate void BoolDelegate(bool success);

        public event VoidDelegate Started;
        public event BoolDelegate Ended;

        private readonly ILogger _log = new Logger(typeof(TaskQueue));
        private readonly Queue<QueuedTask> _pending = new Queue<QueuedTask>();
        private bool _closed;

        private class QueuedTask
        {
            public Action Action { get; set; }
            /// <summary>
            /// Continuations run asynchronously, so code awaiting this result never runs on the
            /// queue thread inside SetResult.
            /// </summary>
            public TaskCompletionSource<bool> Completion { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public TaskQueue()
        {
            new Thread(Run) { IsBackground = true, Name = "TaskQueue" }.Start();
        }

        public Task<bool> Queue(Action task)
        {
            var queued = new QueuedTask { Action = task };
            lock (_pending)
            {
                if (_closed)
                {
                    _log.Warning("The task queue is shut down, a task is dropped");
                    // A dropped task reports false at once instead of leaving its caller waiting
                    // forever.
                    queued.Completion.SetResult(false);
                }
                else
                {
                    _pending.Enqueue(queued);
                    // Wakes the queue thread if it is waiting in Take.
                    Monitor.Pulse(_pending);
                }
            }
            return queued.Completion.Task;
        }

        public Task<bool> QueueWithWaitMessage(string message, Action task)
        {
            _log.Info(message);
            return Queue(task);
        }

        public void Shutdown(string message, Action finalTask)
        {
            _log.Info(message);
            lock (_pending)
            {
                // Queueing and closing under one lock makes finalTask the last task accepted.
                // Monitor locks are reentrant, so the nested locks in Queue and Close do not block
                // here.
                Queue(finalTask);
                Close();
            }
        }

        /// <summary>
        /// The running action completes; those still waiting are dropped and report false.
        /// </summary>
        public void Shutdown()
        {
            lock (_pending)
            {
                foreach (var queued in _pending)
                {
                    queued.Completion.SetResult(false);
                }
                _pending.Clear();
            }
            Close();
        }

        private void Close()
        {
            lock (_pending)
            {
                _closed = true;
                Monitor.Pulse(_pending);
            }
        }

        private void Run()
        {
            QueuedTask queued;
            // Take(true) returns null only when the queue is closed and empty, which ends the
            // thread; tasks queued before Close still run.
            while ((queued = Take(true)) != null)
            {
                Started?.Invoke();
                var succeeded = true;
                do
                {
                    var done = Execute(queued.Action);
                    // Suppose A succeeds and B throws, and B is queued before A finishes. The run
                    // raises Started, completes A with true and B with false, then raises
                    // Ended(false).
                    succeeded &= done;
                    queued.Completion.SetResult(done);
                }
                while ((queued = Take(false)) != null);
                Ended?.Invoke(succeeded);
            }
        }

        /// <summary>
        /// The next action; when wait is true, waits for one until the queue is shut down.
        /// </summary>
        private QueuedTask Take(bool wait)
        {
            lock (_pending)
            {
                // This is a loop rather than one wait because a pulse may arrive while nothing can
                // be taken yet.
                while (wait && _pending.Count == 0 && !_closed)
                {
                    Monitor.Wait(_pending);
                }
                return _pending.Count > 0 ? _pending.Dequeue() : null;
            }
        }

        private bool Execute(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                _log.Error($"Queued task failed: {e}");
                return false;
            }
        }
    }
}
