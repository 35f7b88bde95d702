using System.Collections.Generic;
using System.Threading;

namespace Priveren.Messaging.Diagnostics
{
    /// <summary>
    /// Represents a pool of reusable objects, such as database connections.
    /// </summary>
    /// <typeparam name="T">The type of the pooled objects.</typeparam>
    public class ObjectPool<T> where T : class, new()
    {
        /// <summary>
        /// A method that creates, prepares or cleans up a pooled object.
        /// </summary>
        public delegate void ItemCallback(ref T item);

        /// <summary>
        /// Guards freeItems and createdCount; Monitor.Wait and Pulse on it coordinate waiting
        /// acquirers.
        /// </summary>
        private readonly object sync = new object();
        private readonly Stack<T> freeItems = new Stack<T>();
        private readonly int maximumSize;
        private readonly int maximumIdle;
        private readonly ItemCallback onCreate;
        private readonly ItemCallback onCleanup;
        private readonly ItemCallback onAcquire;
        /// <summary>
        /// Counts every object that exists, both free ones and those handed out, and is held at or
        /// below maximumSize after construction.
        /// </summary>
        private int createdCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectPool{T}"/> class.
        /// </summary>
        /// <param name="minimumSize">The number of objects created at once.</param>
        /// <param name="maximumSize">The number of objects that may exist at the same time;
        /// when all of them are in use, an acquisition waits for one to be given back.</param>
        /// <param name="maximumIdle">The number of free objects kept; an object given back
        /// beyond it is cleaned up.</param>
        /// <param name="onCreate">Sets up a new object.</param>
        /// <param name="onCleanup">Releases the resources of an object that leaves the pool.</param>
        /// <param name="onAcquire">Readies an object before it is handed out.</param>
        public ObjectPool(int minimumSize, int maximumSize, int maximumIdle, ItemCallback onCreate, ItemCallback onCleanup, ItemCallback onAcquire)
        {
            this.maximumSize = maximumSize;
            this.maximumIdle = maximumIdle;
            this.onCreate = onCreate;
            this.onCleanup = onCleanup;
            this.onAcquire = onAcquire;

            // When minimumSize exceeds maximumSize, the pool still starts with minimumSize
            // objects. An exception from onCreate propagates out of the constructor.
            while (createdCount < minimumSize)
            {
                freeItems.Push(create());
            }
        }

        /// <summary>
        /// Takes an object from the pool; disposing the returned acquisition gives it back.
        /// </summary>
        public PoolAcquisition<T> AcquireDisposable()
        {
            T item;
            lock (sync)
            {
                // The loop rechecks after waking, because another thread may already have taken
                // the freed object or slot.
                while (freeItems.Count == 0 && createdCount >= maximumSize)
                {
                    Monitor.Wait(sync);
                }
                // When the stack is empty but the limit has not been reached, a new object is
                // created while still holding the lock, so onCreate blocks other acquirers and
                // releasers. The stack hands out the most recently returned object first.
                item = freeItems.Count > 0 ? freeItems.Pop() : create();
            }

            try
            {
                // onAcquire runs outside the lock, so a slow preparation does not hold up other
                // threads.
                onAcquire(ref item);
            }
            catch
            {
                lock (sync)
                {
                    // The failed object is dropped from the count and one waiter is woken, because
                    // a slot is now free.
                    createdCount--;
                    Monitor.Pulse(sync);
                }
                // Cleanup runs outside the lock, and then the original exception is rethrown.
                onCleanup(ref item);
                throw;
            }
            return new PoolAcquisition<T>(this, item);
        }

        /// <summary>
        /// Gives an object back to the pool.
        /// </summary>
        internal void Release(T item)
        {
            bool surplus;
            lock (sync)
            {
                // Example: with maximumIdle 2 and two objects already free, a third returned
                // object is cleaned up instead of kept.
                surplus = freeItems.Count >= maximumIdle;
                if (surplus)
                {
                    createdCount--;
                }
                else
                {
                    freeItems.Push(item);
                }
                // A waiter is pulsed in both cases, since either a free object or a free slot now
                // exists.
                Monitor.Pulse(sync);
            }

            if (surplus)
            {
                onCleanup(ref item);
            }
        }

        /// <summary>
        /// Outside the constructor this must only be called while holding sync. Because the count
        /// rises after onCreate, an exception from onCreate leaves the count unchanged.
        /// </summary>
        private T create()
        {
            T item = new T();
            onCreate(ref item);
            createdCount++;
            return item;
        }
    }
}
