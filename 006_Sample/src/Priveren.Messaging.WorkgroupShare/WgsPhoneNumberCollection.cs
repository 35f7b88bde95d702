using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of phone number items.
	/// </summary>
	public class WgsPhoneNumberCollection : WgsListWithDeletedCache<WgsPhoneNumber>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsPhoneNumberCollection"/> class.
		/// </summary>
		public WgsPhoneNumberCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsPhoneNumberCollection"/> class.
		/// </summary>
		/// <param name="phoneNumbers">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="phoneNumbers"/> is null.
		/// </para>
		/// </exception>
		public WgsPhoneNumberCollection(IEnumerable<WgsPhoneNumber> phoneNumbers)
			: base(phoneNumbers)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsPhoneNumberCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsPhoneNumberCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
