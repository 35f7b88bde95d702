using System;
using System.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents an item inside a journal folder on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsJournalEntry: {Id} {Name}")]
	public class WgsJournalEntry : WgsObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsJournalEntry"/> class.
		/// </summary>
		public WgsJournalEntry()
		{
		}

		private string name;

		/// <summary>
		/// Gets or sets the name of the journal entry item.
		/// </summary>
		/// <value>The name of the journal entry item.</value>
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
		/// Named OwnerId here but Owner on WgsContact. Both hold the user ID of the item's owner,
		/// so code mapping both types must use the two names.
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

		private int? folder;

		/// <summary>
		/// Gets or sets the ID of the folder that the journal entry item is located.
		/// </summary>
		/// <value>The folder</value>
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
		/// A plain bool that defaults to false. An entry read without a stored value shows as not
		/// private.
		/// </summary>
		bool privateFlag;

		/// <summary>
		/// Gets or sets whether the journal entry is private.
		/// </summary>
		/// <value>True if the journal entry is private, false otherwise.</value>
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
		/// Gets or sets the categories of the journal entry.
		/// </summary>
		/// <value>The categories of the journal entry.</value>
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

		private string messageClass;

		/// <summary>
		/// Gets or sets the message class.
		/// </summary>
		/// <value>The message class of the journal entry.</value>
		public string MessageClass
		{
			get
			{
				return messageClass;
			}
			set
			{
				messageClass = value;
			}
		}

		/// <summary>
		/// Created eagerly and never replaced. Unlike WgsContact, no provider is consulted, so it
		/// starts empty and holds only what callers add.
		/// </summary>
		WgsNoteCollection notes = new WgsNoteCollection();

		/// <summary>
		/// Gets the notes for the journal entry.
		/// </summary>
		public WgsNoteCollection Notes
		{
			get
			{
				// There is no setter, so callers change the notes by adding to or removing from
				// this instance rather than assigning a new collection.
				return notes;
			}
		}
	}
}
