using System;
using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents a recipient inside an item on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsRecipient: {Name} {Address}")]
	public class WgsRecipient : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsRecipient"/> class.
		/// </summary>
		public WgsRecipient()
		{
		}

		/// <summary>
		/// Gets or sets the date and time when the recipient item was created.
		/// </summary>
		/// <value>The created date and time.</value>
		public DateTime? Created { get; set; }

		/// <summary>
		/// Gets or sets the date and time when the recipient item was last modified.
		/// </summary>
		/// <value>The last changed date and time.</value>
		public DateTime? Modified { get; set; }

		/// <summary>
		/// Gets or sets the name of the recipient.
		/// </summary>
		/// <value>The name of the recipient.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the address of the recipient.
		/// </summary>
		/// <value>The address of the recipient.</value>
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets the owner table of the recipient item.
		/// </summary>
		/// <value>The owner table of the recipient item.</value>
		public string OwnerTable { get; set; }

		/// <summary>
		/// Gets or sets the owner ID of the recipient item.
		/// </summary>
		/// <value>The owner ID of the recipient item.</value>
		public int? OwnerId { get; set; }
	}
}
