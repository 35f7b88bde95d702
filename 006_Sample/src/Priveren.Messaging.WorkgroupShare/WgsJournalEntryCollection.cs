using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of journal entry items.
	/// </summary>
	public class WgsJournalEntryCollection : WgsListWithDeletedCache<WgsJournalEntry>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsJournalEntryCollection"/> class.
		/// </summary>
		public WgsJournalEntryCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsJournalEntryCollection"/> class.
		/// </summary>
		/// <param name="journalEntries">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="journalEntries"/> is null.
		/// </para>
		/// </exception>
		public WgsJournalEntryCollection(IEnumerable<WgsJournalEntry> journalEntries)
			: base(journalEntries)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsJournalEntryCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsJournalEntryCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
