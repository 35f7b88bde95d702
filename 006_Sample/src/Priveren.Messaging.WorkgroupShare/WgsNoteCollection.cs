using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of note objects.
    /// </summary>
    public class WgsNoteCollection : WgsListWithDeletedCache<WgsNote>
    {
        /// <summary>
        /// This is the type WgsAppointment.Notes returns. It is empty when no matching provider is
        /// set.
        /// </summary>
        public WgsNoteCollection()
        {
        }
        /// <summary>
        /// Initializes the collection with a provided list of note objects.
        /// </summary>        
        public WgsNoteCollection(IEnumerable<WgsNote> bodies)
            : base(bodies)
        {
        }
        public WgsNoteCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
