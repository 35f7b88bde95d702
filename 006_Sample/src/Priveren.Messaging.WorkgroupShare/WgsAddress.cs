using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents a postal address inside an item on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsAddress: {Name} {City}")]
	public class WgsAddress : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsAddress"/> class.
		/// </summary>
		public WgsAddress()
		{
		}

		/// <summary>
		/// Gets or sets the name of the address item.
		/// </summary>
		/// <value>The name of the address item.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the owner table of the address item.
		/// </summary>
		/// <value>The owner table of the address item.</value>
		public string OwnerTable { get; set; }

		/// <summary>
		/// Gets or sets the owner ID of the address item.
		/// </summary>
		/// <value>The owner ID of the address item.</value>
		public int? OwnerId { get; set; }

		/// <summary>
		/// Gets or sets the first line of the street address.
		/// </summary>
		/// <value>The first line of the street address.</value>
		public string Address1 { get; set; }

		/// <summary>
		/// Gets or sets the second line of the street address.
		/// </summary>
		/// <value>The second line of the street address.</value>
		public string Address2 { get; set; }

		/// <summary>
		/// Gets or sets the third line of the street address.
		/// </summary>
		/// <value>The third line of the street address.</value>
		public string Address3 { get; set; }

		/// <summary>
		/// Gets or sets the fourth line of the street address.
		/// </summary>
		/// <value>The fourth line of the street address.</value>
		public string Address4 { get; set; }

		/// <summary>
		/// Gets or sets the city (town) of the address.
		/// </summary>
		/// <value>The city of the address.</value>
		public string City { get; set; }

		/// <summary>
		/// Gets or sets the state (county) of the address.
		/// </summary>
		/// <value>The state of the address.</value>
		public string State { get; set; }

		/// <summary>
		/// Gets or sets the country of the address.
		/// </summary>
		/// <value>The country of the address.</value>
		public string Country { get; set; }

		/// <summary>
		/// Gets or sets the postal code of the address.
		/// </summary>
		/// <value>The postal code of the address.</value>
		public string PostalCode { get; set; }
	}
}
