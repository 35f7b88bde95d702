using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents an appointment object for the Priveren Collaboration Suite.
    /// </summary>
    public class WgsAppointment : WgsObject
    {
        /// <summary>
        /// Value-type fields are nullable, so a value never set stays apart from zero or a minimum
        /// date. The flags reminder, allDayEvent and privateFlag default to false instead.
        /// </summary>
        private string name;
        private DateTime? start;
        private int? duration;
        private int? ownerId;
        private int? folder;
        private DateTime? created;
        private DateTime? modified;
        private string location;
        private bool reminder;
        private int? remindTime;
        private bool allDayEvent;
        private bool privateFlag;
        private WgsRecurrence recurrence = null;
        private int? busyStatus;
        private string categories;
        private DateTime? after;
        private DateTime? nextReminder;
        private int? labelColor;
        private string optionalAttendees;
        private string requiredAttendees;
        private string contacts;
        private string messageClass;
        private string formDescription;
        private string formDescription2;
        private string timeZone;
        /// <summary>
        /// Filled lazily by Notes on its first read, never by the constructor.
        /// </summary>
        private WgsNoteCollection notes = null;

	/// <summary>
	/// Decides where Notes loads from. It must be set before Notes is first read, because the
	/// result is cached even when it is an empty collection.
	/// </summary>
	public Priveren.Messaging.WorkgroupShare.Providers.WgsAppointmentProvider AppointmentProvider {
            get;
            set; }

        /// <summary>
        /// Leaves every field at its default. AppointmentProvider is null, so Notes would come back
        /// empty if read before a provider is set.
        /// </summary>
        public WgsAppointment()
        {
            
        }

        /// <summary>
        /// Subject of the appointment.
        /// </summary>
        /// <example>
        /// "WG9 Release Party."
        /// </example>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Start time for the given appointment.
        /// </summary>
        public DateTime? Start
        {
            get { return start; }
            set { start = value; }
        }

        /// <summary>
        /// Duration of the appointment (in minutes).
        /// </summary>
        public int? Duration
        {
            // No end time is stored on this class. With Start at 09:00 and a Duration of 90, the
            // appointment runs to 10:30.
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Object id of the user that created the appointment. 
        /// </summary>
        public int? OwnerId
        {
            get { return ownerId; }
            set { ownerId = value; }
        }

        /// <summary>
        /// Object id of the folder to which the given object refers.
        /// </summary>
        public int? Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        /// <summary>
        /// Time the appointment was created.
        /// </summary>
        public DateTime? Created
        {
            get { return created; }
            set { created = value; }
        }

        /// <summary>
        /// Time the appointment was last modified.
        /// </summary>
        public DateTime? Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Location of the appointment.
        /// </summary>
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Reminder flag.  Indicates whether the work group share reminds users of their appointments.
        /// </summary>
        public bool Reminder
        {
            get { return reminder; }
            set { reminder = value; }
        }

        /// <summary>
        /// Time before event (minutes) to remind shared user of appointment.
        /// </summary>        
        public int? RemindTime
        {
            // Counted back from Start: with Start at 14:00 and a RemindTime of 15, the reminder
            // falls at 13:45.
            get { return remindTime; }
            set { remindTime = value; }
        }

        /// <summary>
        /// Flag that indicates whether the event is an all day event.
        /// </summary>
        public bool AllDayEvent
        {
            get { return allDayEvent; }
            set { allDayEvent = value; }
        }

        /// <summary>
        /// Privacy flag.  Set to true if the event need not be shared.
        /// </summary>
        public bool Private
        {
            // The property is named Private while the field is privateFlag, because private is a
            // reserved word.
            get { return privateFlag; }
            set { privateFlag = value; }
        }

        /// <summary>
        /// If the given event is recurring, the rule for recurrence.
        /// </summary>
        public WgsRecurrence Recurrence
        {
            get { return recurrence; }
            set { recurrence = value; }
        }

        /// <summary>
        /// MAPI busy status for event (set to Busy/Tentative unless otherwise set).
        /// </summary>
        public int? BusyStatus
        {
            get { return busyStatus; }
            set { busyStatus = value; }
        }

        /// <summary>
        /// Formatted list of categories for private use by the contact.
        /// </summary>
        /// <example>
        /// "Red Category\bBlue Category"
        /// </example>
        public string Categories
        {
            get { return categories; }
            set { categories = value; }
        }

        /// <summary>
        /// Used in iCal when recurrence is set to RecurType.After.  Serves to mark the end of the event.
        /// </summary>        
        public DateTime? After
        {
            get { return after; }
            set { after = value; }
        }

        /// <summary>
        /// For snoozing appointments.
        /// </summary>
        public DateTime? NextReminder
        {
            get { return nextReminder; }
            set { nextReminder = value; }
        }

        /// <summary>
        /// Color mark for the appointment in Outlook-style color.
        /// </summary>
        public int? LabelColor
        {
            get { return labelColor; }
            set { labelColor = value; }
        }

        /// <summary>
        /// Optional attendees.  Header-style format of MAPI property.
        /// </summary>
        public string OptionalAttendees
        {
            get { return optionalAttendees; }
            set { optionalAttendees = value; }
        }

        /// <summary>
        /// Required meeting attendees.  Header-style format of MAPI property.
        /// </summary>
        public string RequiredAttendees
        {
            get { return requiredAttendees; }
            set { requiredAttendees = value; }
        }

        /// <summary>
        /// Contacts (personae) associated with the appointment.  Header-style format of MAPI property.
        /// </summary>
        public string Contacts
        {
            get { return contacts; }
            set { contacts = value; }
        }

        /// <summary>
        /// Type of the given message.  E.g. "IPM.Task"
        /// </summary>
        public string MessageClass
        {
            get { return messageClass; }
            set { messageClass = value; }
        }

        /// <summary>
        /// Fields from Outlook mapi props
        /// </summary>
        public string FormDescription
        {
            get { return formDescription; }
            set { formDescription = value; }
        }

        /// <summary>
        /// Fields from Outlook mapi props.
        /// </summary>
        public string FormDescription2
        {
            get { return formDescription2; }
            set { formDescription2 = value; }
        }

        /// <summary>
        /// Base64, iTZ formatted information about the timezone piece.
        /// </summary>
        public string TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        /// <summary>
        /// Not exposed in database (no column), but property is available.
        /// </summary>
        public string GlobalId
        {
            get;
            set;
        }

        /// <summary>
        /// Not exposed in database (no column), but property is available.  Revision number.
        /// </summary>
        public int SequenceNumber
        {
            // A plain int, so an unset value reads as 0 rather than null.
            get;
            set;
        }

        /// <summary>
        /// High, normal, low.
        /// </summary>
        public WgsImportance Importance
        {
            // Holds the enum's zero value until it is set.
            get;
            set;
        }

        /// <summary>
        /// Public flag.
        /// </summary>
        public DateTimeOffset? FlagDueBy
        {
            // Unlike the DateTime? fields above, this one carries an offset, so the moment it
            // names does not depend on the local time zone.
            get;
            set;
        }

	/// <summary>
	/// The first read loads the notes for this Id under the owner name "Appointments" and keeps
	/// that collection. Later reads return the same object even if the store changes.
	/// </summary>
	public WgsNoteCollection Notes 
	{
		get {
			if (notes == null) 
			{
				// The NoteProvider is pointed at the appointment provider's own Source before the
				// query, so the notes come from the same store as the appointment. This overwrites
				// any Source the NoteProvider already had.
				if (AppointmentProvider is Providers.Sql.WgsSqlAppointmentProvider) 
				{
					((Providers.Sql.WgsSqlAppointmentProvider) AppointmentProvider).NoteProvider.Source = 
					((Providers.Sql.WgsSqlAppointmentProvider) AppointmentProvider).Source;
					// If GetItems returns null, notes stays null and the next read queries again.
					notes = ((Providers.Sql.WgsSqlAppointmentProvider) AppointmentProvider).NoteProvider.GetItems(this.Id, "Appointments");
				} 
				else if (AppointmentProvider is Providers.Access.WgsAccessAppointmentProvider) 
				{
					((Providers.Access.WgsAccessAppointmentProvider) AppointmentProvider).NoteProvider.Source = 
					((Providers.Access.WgsAccessAppointmentProvider) AppointmentProvider).Source;
					// The same steps as the Sql branch, applied to the Access provider types.
					notes = ((Providers.Access.WgsAccessAppointmentProvider) AppointmentProvider).NoteProvider.GetItems(this.Id, "Appointments");
				} 
				else 
				{
					// With no provider, or a provider of any other type, Notes stays an empty
					// collection for this object, even if AppointmentProvider is set later.
					notes = new WgsNoteCollection();
				}
			}
			return notes; 
		}
	}

        public string Organizer { get; set; }
    }
}
