using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents a phone number inside an item on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsPhoneNumber: {Name} {Number}")]
	public class WgsPhoneNumber : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsPhoneNumber"/> class.
		/// </summary>
		public WgsPhoneNumber()
		{
		}

		string name;

		/// <summary>
		/// Gets or sets the name of the phone number item.
		/// </summary>
		/// <value>The name of the phone number item.</value>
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
		/// Together with OwnerId this identifies the parent item. WgsContact loads phone numbers
		/// with the table "Contacts" and its own Id.
		/// </summary>
		string ownerTable;

		/// <summary>
		/// Gets or sets the owner table of the phone number item.
		/// </summary>
		/// <value>The owner table of the phone number item.</value>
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

		int? ownerId;

		/// <summary>
		/// Gets or sets the owner ID of the phone number item.
		/// </summary>
		/// <value>The owner ID of the phone number item.</value>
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

		/// <summary>
		/// Kept as a string, so formatting, spaces and leading zeros survive unchanged. No
		/// validation is done here.
		/// </summary>
		string number;

		/// <summary>
		/// Gets or sets the number.
		/// </summary>
		/// <value>The phone number.</value>
		public string Number
		{
			get
			{
				return number;
			}
			set
			{
				number = value;
			}
		}
	}
}
