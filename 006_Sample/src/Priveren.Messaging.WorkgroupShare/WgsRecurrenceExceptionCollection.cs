using System;
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of recurrence exception items.
	/// </summary>
	public class WgsRecurrenceExceptionCollection : WgsListWithDeletedCache<WgsRecurrenceException>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceExceptionCollection"/> class.
		/// </summary>
		public WgsRecurrenceExceptionCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceExceptionCollection"/> class.
		/// </summary>
		/// <param name="recurrenceException">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="recurrenceException"/> is null.
		/// </para>
		/// </exception>
		public WgsRecurrenceExceptionCollection(IEnumerable<WgsRecurrenceException> recurrenceException)
			: base(recurrenceException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecurrenceExceptionCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsRecurrenceExceptionCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
