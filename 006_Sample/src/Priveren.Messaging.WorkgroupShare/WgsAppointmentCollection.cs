using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of appintment objects.
    /// </summary>
    public class WgsAppointmentCollection : WgsListWithDeletedCache<WgsAppointment>
    {
        public WgsAppointmentCollection()
        {
        }
        /// <summary>
        /// Initializes the collection with a provided list of appointment objects.
        /// </summary>        
        public WgsAppointmentCollection(IEnumerable<WgsAppointment> appointments)
            : base(appointments)
        {
        }
        public WgsAppointmentCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
