/*
 * Runs an action or function while holding a Mutex, and releases the mutex in a finally block so
 * that an exception from the action does not leave it held.
 */
namespace Docker.WPF
{
    using System;
    using System.Threading;
    
    public static class MutexExtensions
    {
        public static void Run(this Mutex mutex, Action action)
        {
            // WaitOne has no timeout, so this blocks until the mutex is free.
            mutex.WaitOne();
            try
            {
                action();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public static T Run<T>(this Mutex mutex, Func<T> action)
        {
            mutex.WaitOne();
            try
            {
                // The result is computed while the mutex is held, and the mutex is released before
                // the value is returned.
                return action();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
