using System;
using System.Threading;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    ///     Takes the monitor of an object like the lock statement does, but gives up with a
    ///     <see cref="LockTimeoutException"/> when the monitor cannot be taken in time.
    ///     Disposing the object releases the monitor.
    /// </summary>
    public class TimedLock : IDisposable
    {
        /// <summary>
        /// Shared by every TimedLock, so every caller waits at most 30 seconds.
        /// </summary>
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        private object target;

        private TimedLock(object target)
        {
            this.target = target;
        }

        /// <summary>
        ///     Takes the monitor of the specified object.
        /// </summary>
        /// <exception cref="LockTimeoutException">The monitor was not free within the timeout.</exception>
        public static TimedLock Lock(object target)
        {
            // When TryEnter fails the monitor was never taken, so the exception leaves nothing to
            // release.
            if (!Monitor.TryEnter(target, timeout))
            {
                throw new LockTimeoutException();
            }
            return new TimedLock(target);
        }

        public void Dispose()
        {
            // Must run on the thread that called Lock, because Monitor.Exit throws
            // SynchronizationLockException on any other thread.
            Monitor.Exit(target);
        }
    }
}
