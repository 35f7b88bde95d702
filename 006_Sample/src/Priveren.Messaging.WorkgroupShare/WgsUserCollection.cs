using System.Collections.Generic;
using Priveren.Messaging.Utilities;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of <see cref="WgsUser"/> objects.
    /// </summary>
    public class WgsUserCollection : WgsListWithDeletedCache<WgsUser>
    {
        /// <summary>
        /// This constructor should not be used.  Use a collection initializer instead.
        /// </summary>
        public WgsUserCollection() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsUserCollection"/> class with
        /// the specified <see cref="WgsUser"/>.
        /// </summary>
        /// <param name="users">A collection of <see cref="WgsUser"/> objects 
        /// representing all of the users in the collection.</param>
        public WgsUserCollection(IEnumerable<WgsUser> users) : base(users) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsUserCollection"/> class.
        /// </summary>
        /// <param name="capacity">The number of <see cref="WgsUser"/>
        /// the collection can initially store.</param>
        public WgsUserCollection(int capacity) : base(capacity) { }


        // No new members; these will serve for all classes of objects.
    }
}
