using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of group objects.
    /// </summary>
    public class WgsGroupCollection : WgsListWithDeletedCache<WgsGroup>
    {
        /// <summary>
        /// Starts empty. The other two constructors forward their items or capacity to
        /// WgsListWithDeletedCache unchanged.
        /// </summary>
        public WgsGroupCollection()
        {
        }
        /// <summary>
        /// Initializes the collection with a provided list of groups.
        /// </summary>        
        public WgsGroupCollection(IEnumerable<WgsGroup> groups)
            : base(groups)
        {
        }
        public WgsGroupCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
