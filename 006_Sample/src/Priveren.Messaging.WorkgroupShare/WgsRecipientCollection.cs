using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of recipient items.
	/// </summary>
	public class WgsRecipientCollection : WgsListWithDeletedCache<WgsRecipient>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecipientCollection"/> class.
		/// </summary>
		public WgsRecipientCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecipientCollection"/> class.
		/// </summary>
		/// <param name="recipients">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="recipients"/> is null.
		/// </para>
		/// </exception>
		public WgsRecipientCollection(IEnumerable<WgsRecipient> recipients)
			: base(recipients)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecipientCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsRecipientCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
