/*
 * Tests TaskQueue, which runs queued actions one at a time, in order, on a background thread. Each
 * Queue call returns a Task<bool> that ends true when its action ran without throwing, and false
 * when the action threw or was never run. Started and Ended are raised once around each stretch of
 * work, and Ended reports whether every task in it succeeded. Shutdown refuses later tasks, which
 * end false. With a final action, Shutdown runs it after the task already queued; without one, it
 * lets the running task finish and drops the tasks still waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Docker.WPF;
using Xunit;

namespace Docker.Tests.Backend
{
    public class TaskQueueTests
    {
        /// <summary>
        /// Waits up to 5 s, so a stuck queue fails the test instead of hanging it.
        /// </summary>
        private static T Within<T>(Task<T> task)
        {
            Assert.True(task.Wait(5000));
            return task.Result;
        }

        [Fact]
        public void RunsInOrderOnABackgroundThreadReportingEachResultAndEachRun()
        {
            var queue = new TaskQueue();
            var events = new List<string>();
            queue.Started += () => { lock (events) events.Add("started"); };
            queue.Ended += ok => { lock (events) events.Add("ended " + ok); };
            var gate = new ManualResetEventSlim();
            var order = new List<string>();

            // The first task blocks on the gate, so the other two are queued before any of them
            // runs and all three fall in one stretch.
            var results = new[]
            {
                queue.Queue(() => { gate.Wait(); order.Add(Thread.CurrentThread.IsBackground ? "background" : "foreground"); }),
                queue.Queue(() => { order.Add("failing"); throw new InvalidOperationException(); }),
                queue.QueueWithWaitMessage("Please wait", () => order.Add("last"))
            };
            gate.Set();

            Assert.Equal(new[] { true, false, true }, Within(Task.WhenAll(results)));
            Assert.Equal(new[] { "background", "failing", "last" }, order);
            // One stretch gives one Started and one Ended; it reports False because the second
            // task threw, even though the other two ran.
            Assert.True(SpinWait.SpinUntil(() => events.Count == 2, 5000));
            Assert.True(Within(queue.Queue(() => { })));
            // A lone task that succeeds after the queue went idle opens a new stretch and adds
            // "started" and "ended True".
            Assert.True(SpinWait.SpinUntil(() => events.Count == 4, 5000));
            Assert.Equal(new[] { "started", "ended False", "started", "ended True" }, events);
            queue.Shutdown();
        }

        [Fact]
        public void ShutdownRunsTheFinalTaskAfterTheQueuedOnesAndTakesNoMore()
        {
            var queue = new TaskQueue();
            var gate = new ManualResetEventSlim();
            var order = new List<string>();
            var final = new TaskCompletionSource<bool>();

            var queued = queue.Queue(() => { gate.Wait(); order.Add("queued"); });
            queue.Shutdown("Quitting", () => { order.Add("final"); final.SetResult(true); });
            // Queued after Shutdown, so it never runs and its task ends false.
            var late = queue.Queue(() => order.Add("late"));
            gate.Set();

            Assert.True(Within(queued));
            Assert.True(Within(final.Task));
            Assert.False(Within(late));
            Assert.Equal(new[] { "queued", "final" }, order);
        }

        [Fact]
        public void ShutdownDropsTheWaitingTasks()
        {
            var queue = new TaskQueue();
            var running = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();

            var current = queue.Queue(() => { running.Set(); gate.Wait(); });
            var waiting = queue.Queue(() => { });
            // Waiting until the first task runs makes sure Shutdown finds the second task still
            // waiting.
            Assert.True(running.Wait(5000));
            queue.Shutdown();
            gate.Set();

            Assert.True(Within(current));
            Assert.False(Within(waiting));
        }
    }
}
