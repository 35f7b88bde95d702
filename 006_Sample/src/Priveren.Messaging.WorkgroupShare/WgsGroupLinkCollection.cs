using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of group link objects.  
    /// </summary>
    public class WgsGroupLinkCollection : WgsListWithDeletedCache<WgsGroupLink>
    {
        /// <summary>
        /// Starts empty. Like the other collections, each constructor forwards its argument to
        /// WgsListWithDeletedCache unchanged.
        /// </summary>
        public WgsGroupLinkCollection()
        {
        }
        /// <summary>
        /// Initializes the collection with a provided list of group link relationships.
        /// </summary>        
        public WgsGroupLinkCollection(IEnumerable<WgsGroupLink> groupLinks)
            : base(groupLinks)
        {
        }
        public WgsGroupLinkCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
