using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of access control items.
    /// </summary>    
    public class WgsAccessControlItemCollection : WgsListWithDeletedCache<WgsAccessControlItem>
    {
        /// <summary>
        /// Starts empty.
        /// </summary>
        public WgsAccessControlItemCollection()
        {
        }
        /// <summary>
        /// Initializes the collection with a provided list of access control items.
        /// </summary>        
        public WgsAccessControlItemCollection(IEnumerable<WgsAccessControlItem> accessControlItems)
            : base(accessControlItems)
        {
        }
        /// <summary>
        /// Passes the capacity to WgsListWithDeletedCache unchanged. The other constructor forwards
        /// its items the same way.
        /// </summary>
        public WgsAccessControlItemCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
