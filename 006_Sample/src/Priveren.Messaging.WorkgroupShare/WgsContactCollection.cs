using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of contact items.
	/// </summary>
	public class WgsContactCollection : WgsListWithDeletedCache<WgsContact>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsContactCollection"/> class.
		/// </summary>
		public WgsContactCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsContactCollection"/> class.
		/// </summary>
		/// <param name="contacts">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="contacts"/> is null.
		/// </para>
		/// </exception>
		public WgsContactCollection(IEnumerable<WgsContact> contacts)
			: base(contacts)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsContactCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store (ignored).</param>
		public WgsContactCollection(int capacity)
			: base(capacity)
		{
		}
	}
}
