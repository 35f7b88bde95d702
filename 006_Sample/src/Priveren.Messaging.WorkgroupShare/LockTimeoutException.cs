using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    ///     This exception is thrown when the timeout in the instantiation of a TimedLock object expires.
    /// </summary>
    public class LockTimeoutException : ApplicationException
    {
        /// <summary>
        /// The message is fixed, so the exception carries no detail about which lock timed out.
        /// </summary>
        public LockTimeoutException()
            : base("Timeout waiting for lock")
        {
        }
    }
}
