using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of recurrence items.
	/// </summary>
	public class WgsRecurrenceCollection : WgsListWithDeletedCache<WgsRecurrence>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceCollection"/> class.
		/// </summary>
		public WgsRecurrenceCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceCollection"/> class.
		/// </summary>
		/// <param name="recurrence">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="recurrence"/> is null.
		/// </para>
		/// </exception>
		public WgsRecurrenceCollection(IEnumerable<WgsRecurrence> recurrence)
			: base(recurrence)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsRecurrenceCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
