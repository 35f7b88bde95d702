using System;
using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents an exception to a Calendar recurrence.
	/// </summary>
    [DebuggerDisplay("WgsRecurrenceException: {Name}")]
    public class WgsRecurrenceException : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceException"/> class.
		/// </summary>
        public WgsRecurrenceException()
		{
		}

		/// <summary>
		/// Holds an int, not a WgsRecurrence reference. This class has no link to the recurrence
		/// object itself.
		/// </summary>
		private int? recurrence;

		/// <summary>
		/// Gets or sets the recurrence.
		/// </summary>
		/// <value>The recurrence.</value>
		public int? Recurrence
		{
			get
			{
				return recurrence;
			}
			set
			{
				recurrence = value;
			}
		}

		/// <summary>
		/// Defaults to false, so a new exception describes a changed occurrence unless this is set.
		/// </summary>
		private bool deleted;

		/// <summary>
		/// Gets or sets a value indicating whether the appointment was deleted.
		/// </summary>
		/// <value><c>true</c> if deleted; otherwise, <c>false</c>.</value>
		public bool Deleted
		{
			get
			{
				return deleted;
			}
			set
			{
				deleted = value;
			}
		}

		/// <summary>
		/// Kept separate from Start, so a moved occurrence can still be matched to its original
		/// slot in the series after Start changes.
		/// </summary>
		private DateTime? originalStart;

		/// <summary>
		/// Gets or sets the original start.
		/// </summary>
		/// <value>The original start.</value>
		public DateTime? OriginalStart
		{
			get
			{
				return originalStart;
			}
			set
			{
				originalStart = value;
			}
		}

		private string name;

		/// <summary>
		/// Gets or sets the name of the appointment.
		/// </summary>
		/// <value>The name of the appointment.</value>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Nullable. Null means the exception stored no new start, and OriginalStart alone places
		/// it.
		/// </summary>
		private DateTime? start;

		/// <summary>
		/// Gets or sets the start time and date for the appointment.
		/// </summary>
		/// <value>The start.</value>
		public DateTime? Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		private int? duration;

		/// <summary>
		/// Gets or sets the duration (in minutes) of the appointment.
		/// </summary>
		/// <value>The duration.</value>
		public int? Duration
		{
			get
			{
				return duration;
			}
			set
			{
				duration = value;
			}
		}

		private string location;

		/// <summary>
		/// Gets or sets the location of the appointment.
		/// </summary>
		/// <value>The location of the appointment.</value>
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}

		private bool allDayEvent;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="WgsRecurrenceException"/> is an all day event.
		/// </summary>
		/// <value><c>true</c> if all day event; otherwise, <c>false</c>.</value>
		public bool AllDayEvent
		{
			get
			{
				return allDayEvent;
			}
			set
			{
				allDayEvent = value;
			}
		}

		/// <summary>
		/// Independent of RemindTime. RemindTime may hold a value while this flag is false, and
		/// nothing here clears it.
		/// </summary>
		private bool reminder;

		/// <summary>
		/// Gets or sets a value indicating whether [reminder].
		/// </summary>
		/// <value><c>true</c> if reminder is set; otherwise, <c>false</c>.</value>
		public bool Reminder
		{
			get
			{
				return reminder;
			}
			set
			{
				reminder = value;
			}
		}

		private int? remindTime;

		/// <summary>
		/// Gets or sets the remind time.
		/// </summary>
		/// <value>The remind time.</value>
		public int? RemindTime
		{
			get
			{
				return remindTime;
			}
			set
			{
				remindTime = value;
			}
		}

		/// <summary>
		/// Kept as a raw nullable int. This class does not interpret or range-check it.
		/// </summary>
		private int? busyStatus;

		/// <summary>
		/// Gets or sets the busy status.
		/// </summary>
		/// <value>The busy status.</value>
		public int? BusyStatus
		{
			get
			{
				return busyStatus;
			}
			set
			{
				busyStatus = value;
			}
		}

		/// <summary>
		/// Gets or sets the optional attendees.
		/// </summary>
		/// <value>The optional attendees.</value>
		public string OptionalAttendees { get; set; }

		/// <summary>
		/// Gets or sets a list of required attendees of the Activity; separated by a semicolon.
		/// </summary>
		/// <value>The required attendees.</value>
		public string RequiredAttendees { get; set; }

		/// <summary>
		/// Gets or sets the importance.
		/// </summary>
		/// <value>
		/// The importance.
		/// </value>
		public WgsImportance? Importance { get; set; }

        /// <summary>
        /// Created eagerly with no provider lookup. The notes collection for an exception starts
        /// empty and is never replaced.
        /// </summary>
        private WgsNoteCollection notes = new WgsNoteCollection();

		/// <summary>
		/// Gets the notes for the appointment item exception.
		/// </summary>
        public WgsNoteCollection Notes
        {
            get { return notes; }
        }
    }
}
