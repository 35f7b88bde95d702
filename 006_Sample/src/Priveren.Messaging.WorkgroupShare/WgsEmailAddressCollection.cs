using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of email address items.
	/// </summary>
	public class WgsEmailAddressCollection : WgsListWithDeletedCache<WgsEmailAddress>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsEmailAddressCollection"/> class.
		/// </summary>
		public WgsEmailAddressCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsEmailAddressCollection"/> class.
		/// </summary>
		/// <param name="addresses">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="addresses"/> is null.
		/// </para>
		/// </exception>
		public WgsEmailAddressCollection(IEnumerable<WgsEmailAddress> addresses)
			: base(addresses)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsEmailAddressCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsEmailAddressCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
