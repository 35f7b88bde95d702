using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents an email address inside an item on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsEmailAddress: {Name} {Address}")]
	public class WgsEmailAddress : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsEmailAddress"/> class.
		/// </summary>
		public WgsEmailAddress()
		{
		}

		string name;

		/// <summary>
		/// Gets or sets the name of the email address item.
		/// </summary>
		/// <value>The name of the email address item.</value>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Together with OwnerId this names the parent item. WgsContact fills these collections
		/// using the table "Contacts" and the contact's Id.
		/// </summary>
		string ownerTable;

		/// <summary>
		/// Gets or sets the owner table of the email address item.
		/// </summary>
		/// <value>The owner table of the email address item.</value>
		public string OwnerTable
		{
			get
			{
				return ownerTable;
			}
			set
			{
				ownerTable = value;
			}
		}

		/// <summary>
		/// Nullable, so null means the address has no parent item recorded yet. It is not the same
		/// as an owner with ID zero.
		/// </summary>
		int? ownerId;

		/// <summary>
		/// Gets or sets the owner ID of the email address item.
		/// </summary>
		/// <value>The owner ID of the email address item.</value>
		public int? OwnerId
		{
			get
			{
				return ownerId;
			}
			set
			{
				ownerId = value;
			}
		}

		string address;

		/// <summary>
		/// Gets or sets email address.
		/// </summary>
		/// <value>The email address.</value>
		public string Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}
	}
}
