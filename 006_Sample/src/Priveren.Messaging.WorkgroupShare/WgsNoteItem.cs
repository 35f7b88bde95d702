using System;
using System.Diagnostics;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents an item inside a note folder on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsNoteItem: {Id} {Name}")]
	public class WgsNoteItem : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsNoteItem"/> class.
		/// </summary>
		public WgsNoteItem()
		{
		}

		private string name;

		/// <summary>
		/// Gets or sets the name of the note item.
		/// </summary>
		/// <value>The name of the note item.</value>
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

		private DateTime? created;

		/// <summary>
		/// Gets or sets the date and time when the item was created.
		/// </summary>
		/// <value>The created date and time.</value>
		public DateTime? Created
		{
			get
			{
				return created;
			}
			set
			{
				created = value;
			}
		}

		DateTime? modified;

		/// <summary>
		/// Gets or sets the date and time when the item was last changed.
		/// </summary>
		/// <value>The last changed date and time.</value>
		public DateTime? Modified
		{
			get
			{
				return modified;
			}
			set
			{
				modified = value;
			}
		}

		/// <summary>
		/// Nullable user ID of the item's owner. Null means no owner was stored.
		/// </summary>
		private int? ownerId;

		/// <summary>
		/// Gets or sets the ID of the user on the Workgroup Share Server who owns the item.
		/// </summary>
		/// <value>The user ID of the owner of the item.</value>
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
		/// Nullable folder ID. Nothing here checks that the folder exists or is a notes folder.
		/// </summary>
		private int? folder;

		/// <summary>
		/// Gets or sets the ID of the folder that the note item is located.
		/// </summary>
		public int? Folder
		{
			get
			{
				return folder;
			}
			set
			{
				folder = value;
			}
		}

		/// <summary>
		/// Defaults to false. A note read without a stored value shows as not private.
		/// </summary>
		bool privateFlag;

		/// <summary>
		/// Gets or sets whether the note is private.
		/// </summary>
		/// <value>True if the note is private, false otherwise.</value>
		public bool Private
		{
			get
			{
				return privateFlag;
			}
			set
			{
				privateFlag = value;
			}
		}

		string categories;

		/// <summary>
		/// Gets or sets the categories of the note.
		/// </summary>
		/// <value>The categories of the note.</value>
		public string Categories
		{
			get
			{
				return categories;
			}
			set
			{
				categories = value;
			}
		}

		/// <summary>
		/// Kept as a raw nullable int. No mapping to colour names or values is done in this class.
		/// </summary>
		int? color;

		/// <summary>
		/// Gets or sets the color of the note item.
		/// </summary>
		/// <value>The color of the note item.</value>
		public int? Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		/// <summary>
		/// Left, Top, Width and Height are stored as given, with no range checks. Negative or zero
		/// values pass through, and null means not stored.
		/// </summary>
		int? left;

		/// <summary>
		/// Gets or sets the left margin of the note item.
		/// </summary>
		/// <value>The left margin of the note item.</value>
		public int? Left
		{
			get
			{
				return left;
			}
			set
			{
				left = value;
			}
		}

		int? top;

		/// <summary>
		/// Gets or sets the top margin of the note item.
		/// </summary>
		/// <value>The top margin of the note item.</value>
		public int? Top
		{
			get
			{
				return top;
			}
			set
			{
				top = value;
			}
		}

		/// <summary>
		/// Width and Height are independent of Left and Top. Nothing here keeps the note's box
		/// inside any bounds.
		/// </summary>
		int? width;

		/// <summary>
		/// Gets or sets the width of the note item.
		/// </summary>
		/// <value>The width of the note item.</value>
		public int? Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		int? height;

		/// <summary>
		/// Gets or sets the height of the note item.
		/// </summary>
		/// <value>The height of the note item.</value>
		public int? Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		string messageClass;

		/// <summary>
		/// Gets or sets the message class.
		/// </summary>
		/// <value>The message class of the note item.</value>
		public string MessageClass
		{
			get
			{
				return this.messageClass;
			}
			set
			{
				this.messageClass = value;
			}
		}

		/// <summary>
		/// A single string. Nothing here parses it into separate contact references.
		/// </summary>
		string contacts;

		/// <summary>
		/// Gets or sets the contacts.
		/// </summary>
		/// <value>The contacts of the note item.</value>
		public string Contacts
		{
			get
			{
				return this.contacts;
			}
			set
			{
				this.contacts = value;
			}
		}

		/// <summary>
		/// Created eagerly with no provider lookup. The collection starts empty and stays the same
		/// instance for the life of the note.
		/// </summary>
		WgsNoteCollection notes = new WgsNoteCollection();

		/// <summary>
		/// Gets the notes for the note item.
		/// </summary>
		public WgsNoteCollection Notes
		{
			get
			{
				return notes;
			}
		}
	}
}
