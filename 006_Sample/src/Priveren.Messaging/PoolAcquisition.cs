using System;
using Priveren.Messaging.Diagnostics;

namespace Priveren.Messaging
{
    /// <summary>
    /// Represents an object taken from an <see cref="ObjectPool{T}"/>; disposing it gives the object back.
    /// </summary>
    /// <typeparam name="T">The type of the pooled object.</typeparam>
    public class PoolAcquisition<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// Cleared after the first Dispose, so disposing twice hands the item back only once. Item
        /// still returns the object after Dispose.
        /// </summary>
        private ObjectPool<T> pool;
        private T item;

        internal PoolAcquisition(ObjectPool<T> pool, T item)
        {
            this.pool = pool;
            this.item = item;
        }

        /// <summary>
        /// Gets the object taken from the pool.
        /// </summary>
        public T Item
        {
            get { return item; }
        }

        /// <summary>
        /// Gives the object back to the pool.
        /// </summary>
        public void Dispose()
        {
            if (pool != null)
            {
                pool.Release(item);
                pool = null;
            }
        }
    }
}
