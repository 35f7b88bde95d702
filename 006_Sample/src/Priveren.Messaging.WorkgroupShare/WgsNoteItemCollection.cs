using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of note items.
	/// </summary>
	public class WgsNoteItemCollection : WgsListWithDeletedCache<WgsNoteItem>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsNoteItemCollection"/> class.
		/// </summary>
		public WgsNoteItemCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsNoteItemCollection"/> class.
		/// </summary>
		/// <param name="notes">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="notes"/> is null.
		/// </para>
		/// </exception>
		public WgsNoteItemCollection(IEnumerable<WgsNoteItem> notes)
			: base(notes)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsNoteItemCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsNoteItemCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
