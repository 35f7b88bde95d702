using System;
using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents a Calendar recurrence.
	/// </summary>
	[DebuggerDisplay("WgsRecurrence: {Id} {PatternStartDate}")]
	public class WgsRecurrence : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrence"/> class.
		/// </summary>
		public WgsRecurrence()
		{
		}

		/// <summary>
		/// Kept as a raw nullable int. This class does not interpret it or check the pattern fields
		/// against it.
		/// </summary>
		private int? recurrenceType;

		/// <summary>
		/// Gets or sets the calendar recurrence type.
		/// </summary>
		/// <value>The calendar recurrence type.</value>
		public int? RecurrenceType
		{
			get
			{
				return recurrenceType;
			}
			set
			{
				recurrenceType = value;
			}
		}

		private int? dayOfMonth;

		/// <summary>
		/// Gets or sets the day of month.
		/// </summary>
		/// <value>The day of month.</value>
		public int? DayOfMonth
		{
			get
			{
				return dayOfMonth;
			}
			set
			{
				dayOfMonth = value;
			}
		}

		/// <summary>
		/// Stored as one int with no bit checks. Nothing here verifies that the mask agrees with
		/// RecurrenceType or DayOfMonth.
		/// </summary>
		private int? dayOfWeekMask;

		/// <summary>
		/// Gets or sets the day of week mask.
		/// </summary>
		/// <value>The day of week mask.</value>
		public int? DayOfWeekMask
		{
			get
			{
				return dayOfWeekMask;
			}
			set
			{
				dayOfWeekMask = value;
			}
		}

		private int? instance;

		/// <summary>
		/// Gets or sets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public int? Instance
		{
			get
			{
				return instance;
			}
			set
			{
				instance = value;
			}
		}

		/// <summary>
		/// Nothing here derives Duration from StartTime and EndTime, so the three can disagree.
		/// Each is stored as given.
		/// </summary>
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

		private DateTime? endTime;

		/// <summary>
		/// Gets or sets the end time of each appointment.
		/// </summary>
		/// <value>The end time.</value>
		/// <remarks>
		/// <para>The date portion of this field is unimportant. This saves the end time of the daily appointment.</para>
		/// </remarks>
		public DateTime? EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				endTime = value;
			}
		}

		private int? interval;

		/// <summary>
		/// Gets or sets the interval - the frequency between subsequent appointments.
		/// </summary>
		/// <value>The interval.</value>
		public int? Interval
		{
			get
			{
				return interval;
			}
			set
			{
				interval = value;
			}
		}

		private int? monthOfYear;

		/// <summary>
		/// Gets or sets the month of year.
		/// </summary>
		/// <value>The month of year.</value>
		public int? MonthOfYear
		{
			get
			{
				return monthOfYear;
			}
			set
			{
				monthOfYear = value;
			}
		}

		/// <summary>
		/// Set independently of EndType, PatternEndDate and Occurrences. This class does not keep
		/// them consistent, so callers must.
		/// </summary>
		private bool noEndDate;

		/// <summary>
		/// Gets or sets a value indicating whether [no end date].
		/// </summary>
		/// <value><c>true</c> if [no end date]; otherwise, <c>false</c>.</value>
		public bool NoEndDate
		{
			get
			{
				return noEndDate;
			}
			set
			{
				noEndDate = value;
			}
		}

		private DateTime? patternStartDate;

		/// <summary>
		/// Gets or sets the start date for the meetings in the series.
		/// </summary>
		/// <value>The pattern start date.</value>
		public DateTime? PatternStartDate
		{
			get
			{
				return patternStartDate;
			}
			set
			{
				patternStartDate = value;
			}
		}

		private DateTime? patternEndDate;

		/// <summary>
		/// Gets or sets the end date for the meetings in the series.
		/// </summary>
		/// <value>The pattern end date.</value>
		public DateTime? PatternEndDate
		{
			get
			{
				return patternEndDate;
			}
			set
			{
				patternEndDate = value;
			}
		}

		/// <summary>
		/// Nullable, so null means no count was stored. It is not checked against PatternEndDate.
		/// </summary>
		private int? occurrences;

		/// <summary>
		/// Gets or sets the occurrences.
		/// </summary>
		/// <value>The occurrences.</value>
		public int? Occurrences
		{
			get
			{
				return occurrences;
			}
			set
			{
				occurrences = value;
			}
		}

		private DateTime? startTime;

		/// <summary>
		/// Gets or sets the start time of each appointment.
		/// </summary>
		/// <value>The start time.</value>
		/// <remarks>
		/// <para>The date portion of this field is unimportant. This saves the start time of the daily appointment.</para>
		/// </remarks>
		public DateTime? StartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				startTime = value;
			}
		}

		/// <summary>
		/// A non-nullable enum, so a new recurrence starts at the enum's zero value rather than
		/// "unset".
		/// </summary>
		WgsRecurrenceEndType endType;

		/// <summary>
		/// Gets or sets type of the end field.
		/// </summary>
		/// <value>The type of this end type.</value>
		public WgsRecurrenceEndType EndType
		{
			get
			{
				return endType;
			}
			set
			{
				endType = value;
			}
		}

        /// <summary>
        /// Created eagerly and exposed without a setter. The same collection stays with the
        /// recurrence and starts empty until callers or providers add to it.
        /// </summary>
        private WgsRecurrenceExceptionCollection recurrenceExceptions = new WgsRecurrenceExceptionCollection();

        /// <summary>
        /// Gets the exceptions to the recurrence if stored on this WGS server.
        /// </summary>
        /// <value>The recurrence exceptions for the WGS appointment item.</value>
        public WgsRecurrenceExceptionCollection Exceptions
        {
            get { return recurrenceExceptions; }
        }
    }
}
