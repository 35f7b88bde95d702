using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a list of objects that remembers the items removed from it, so that
    /// a provider can delete their records when the owner of the list is updated.
    /// </summary>
    public class WgsListWithDeletedCache<T> : Collection<T>
    {
        /// <summary>
        /// Items are appended in removal order. An item removed twice appears twice.
        /// </summary>
        private List<T> deletedItems = new List<T>();

        public WgsListWithDeletedCache()
        {
        }
        /// <summary>
        /// Initializes the list with a copy of the provided items.
        /// </summary>
        public WgsListWithDeletedCache(IEnumerable<T> items)
            : base(new List<T>(items))
        {
        }
        public WgsListWithDeletedCache(int capacity)
            : base(new List<T>(capacity))
        {
        }

        /// <summary>
        /// Gets the items removed from the list since the last call to <see cref="ClearDeletedItems"/>.
        /// </summary>
        public IEnumerable<T> DeletedItems
        {
            get { return deletedItems; }
        }

        /// <summary>
        /// Forgets the removed items, once their records have been deleted.
        /// </summary>
        public void ClearDeletedItems()
        {
            deletedItems.Clear();
        }

        protected override void RemoveItem(int index)
        {
            // Captured before base.RemoveItem, while the index still points at the outgoing item.
            deletedItems.Add(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            // Replacing an item by index counts the old item as deleted.
            deletedItems.Add(this[index]);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            // Must run before base.ClearItems, because afterwards the list is empty and nothing
            // would be recorded.
            deletedItems.AddRange(this);
            base.ClearItems();
        }
    }
}
