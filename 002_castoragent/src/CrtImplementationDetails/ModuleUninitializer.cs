/*
 * Runs registered EventHandler callbacks when the current AppDomain unloads or the process exits.
 * One ModuleUninitializer per domain is built by the static constructor, which hooks
 * SingletonDomainUnload onto both events. AddHandler pushes callbacks onto the inherited stack,
 * and SingletonDomainUnload replays them. Both methods hold the shared s_lock, so registration and
 * replay never overlap.
 */
namespace CrtImplementationDetails
{
    [System.Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        /// <summary>
        /// Serialization constructor, which rebuilds the exception from SerializationInfo.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }

    /// <summary>
    /// Inheriting Stack means enumeration yields handlers last-pushed first.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        /// <summary>
        /// Created before the singleton, so the lock exists whenever the instance can be reached.
        /// </summary>
        private static object s_lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(System.EventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                // The constrained region plus an empty try whose finally takes the lock keeps a
                // thread abort from landing between acquiring the monitor and setting lockTaken.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    System.Threading.Monitor.Enter(s_lock, ref lockTaken);
                }

                // Prepares the delegate ahead of time so it can run at unload inside a constrained
                // region.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                // Releases only if Enter actually succeeded, so a failed acquire never calls Exit.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(s_lock);
                }
            }
        }

        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            s_lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            System.EventHandler eventHandler = new System.EventHandler(SingletonDomainUnload);
            // The same handler serves both DomainUnload and ProcessExit.
            System.AppDomain.CurrentDomain.DomainUnload += eventHandler;
            System.AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        private void SingletonDomainUnload(object source, System.EventArgs arguments)
        {
            bool lockTaken = false;
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    System.Threading.Monitor.Enter(s_lock, ref lockTaken);
                }

                System.Collections.IEnumerator enumerator = GetEnumerator();
                try
                {
                    // Handlers run newest first: pushing A then B invokes B, then A. Nothing is
                    // popped, so the stack keeps every handler afterwards.
                    while (enumerator.MoveNext())
                    {
                        ((System.EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    // Disposes the enumerator only when it implements IDisposable.
                    System.IDisposable disposable = enumerator as System.IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(s_lock);
                }
            }
        }
    }
}
