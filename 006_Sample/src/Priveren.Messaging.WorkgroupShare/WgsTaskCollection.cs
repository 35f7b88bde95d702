using System.Collections.Generic;
using Priveren.Messaging.Utilities;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of <see cref="WgsTask"/> objects.
    /// </summary>
    public class WgsTaskCollection : WgsListWithDeletedCache<WgsTask>
    {
        /// <summary>
        /// This constructor should not be used.  Use a collection initializer instead.
        /// </summary>
        public WgsTaskCollection() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsTaskCollection"/> class with
        /// the specified <see cref="WgsTask"/>.
        /// </summary>
        /// <param name="tasks">A collection of <see cref="WgsTask"/> objects 
        /// representing all of the tasks in the collection.</param>
        public WgsTaskCollection(IEnumerable<WgsTask> tasks) : base(tasks) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsTaskCollection"/> class.
        /// </summary>
        /// <param name="capacity">The number of <see cref="WgsTask"/>
        /// the collection can initially store.</param>
        public WgsTaskCollection(int capacity) : base(capacity) { }


        // No new members; these will serve for all classes of objects.
    }
}
