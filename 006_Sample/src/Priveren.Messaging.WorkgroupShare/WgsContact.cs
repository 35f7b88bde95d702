using System;
using System.Diagnostics;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents an item inside a contacts folder on a Workgroup Share Server.
	/// </summary>
	[DebuggerDisplay("WgsContact: {Id} {Name}")]
	public class WgsContact : WgsObject
	{
		/// <summary>
		/// ContactProvider starts out null. Unless it is set before the first read of Notes,
		/// EmailAddresses, Recipients, Addresses or PhoneNumbers, those properties return empty
		/// collections.
		/// </summary>
		public WgsContact()
		{
		}

		/// <summary>
		/// Gets or sets the contact provider to use to get data from the WGS server.
		/// </summary>
		/// <value>The contact provider.</value>
		/// <remarks>
		/// <para>This is typically set by the contact provider after the item is retrieved from the store.</para>
		/// </remarks>
		public WgsContactProvider ContactProvider { get; set; }

		private string name;

		/// <summary>
		/// Gets or sets the name of the contact item.
		/// </summary>
		/// <value>The name of the contact item.</value>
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
		/// Nullable, so null means no owner was stored. It is kept apart from a real user ID of
		/// zero.
		/// </summary>
		private int? owner;

		/// <summary>
		/// Gets or sets the ID of the user on the Workgroup Share Server who owns the item.
		/// </summary>
		/// <value>The user ID of the owner of the item.</value>
		public int? Owner
		{
			get
			{
				return owner;
			}
			set
			{
				owner = value;
			}
		}

		private int? folder;

		/// <summary>
		/// Gets or sets the ID of the folder that the contact item is located.
		/// </summary>
		/// <value>The folder.</value>
		/// <remarks>The value of this field will be used to match a folder record and determine the Microsoft Outlook counterpart of the data.</remarks>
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

		string jobTitle;

		/// <summary>
		/// Gets or sets the job title of the contact.
		/// </summary>
		/// <value>The job title of the contact.</value>
		public string JobTitle
		{
			get
			{
				return jobTitle;
			}
			set
			{
				jobTitle = value;
			}
		}

		string company;

		/// <summary>
		/// Gets or sets the company of the contact.
		/// </summary>
		/// <value>The contact's company.</value>
		public string Company
		{
			get
			{
				return company;
			}
			set
			{
				company = value;
			}
		}

		string webPageAddress;

		/// <summary>
		/// Gets or sets the web page address of the contact.
		/// </summary>
		/// <value>The contact's web page address.</value>
		public string WebPageAddress
		{
			get
			{
				return webPageAddress;
			}
			set
			{
				webPageAddress = value;
			}
		}

		string imAddress;

		/// <summary>
		/// Gets or sets the IMAddress of the contact.
		/// </summary>
		/// <value>The contact's IMAddress.</value>
		public string IMAddress
		{
			get
			{
				return imAddress;
			}
			set
			{
				imAddress = value;
			}
		}

		/// <summary>
		/// A plain bool, unlike the nullable fields around it. It reads false when the store held
		/// no value, and that cannot be told apart from an explicit false.
		/// </summary>
		bool privateFlag;

		/// <summary>
		/// Gets or sets whether the contact is private.
		/// </summary>
		/// <value>True if the contact is private, false otherwise.</value>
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

		/// <summary>
		/// Held as one string. Nothing here splits or checks the category list, so any separator
		/// format passes through unchanged.
		/// </summary>
		string categories;

		/// <summary>
		/// Gets or sets the categories of the contact.
		/// </summary>
		/// <value>The categories of the contact</value>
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

		string fileAs;

		/// <summary>
		/// Gets or sets the file as field of the contact.
		/// </summary>
		/// <value>The file as field of the contact.</value>
		public string FileAs
		{
			get
			{
				return fileAs;
			}
			set
			{
				fileAs = value;
			}
		}

		string freeBusyAddress;

		/// <summary>
		/// Gets or sets the free/busy address of the contact.
		/// </summary>
		/// <value>The free/busy address of the contact.</value>
		public string FreeBusyAddress
		{
			get
			{
				return freeBusyAddress;
			}
			set
			{
				freeBusyAddress = value;
			}
		}

		string department;

		/// <summary>
		/// Gets or sets the department of the contact.
		/// </summary>
		/// <value>The department of the contact.</value>
		public string Department
		{
			get
			{
				return department;
			}
			set
			{
				department = value;
			}
		}

		string office;

		/// <summary>
		/// Gets or sets the office of the contact.
		/// </summary>
		/// <value>The office of the contact.</value>
		public string Office
		{
			get
			{
				return office;
			}
			set
			{
				office = value;
			}
		}

		string managersName;

		/// <summary>
		/// Gets or sets the name of the contact's manager.
		/// </summary>
		/// <value>The name of the contact's manager.</value>
		public string ManagersName
		{
			get
			{
				return managersName;
			}
			set
			{
				managersName = value;
			}
		}

		string assistantsName;

		/// <summary>
		/// Gets or sets the name of the contact's assistant.
		/// </summary>
		/// <value>The name of the contact's assistant.</value>
		public string AssistantsName
		{
			get
			{
				return assistantsName;
			}
			set
			{
				assistantsName = value;
			}
		}

		string profession;

		/// <summary>
		/// Gets or sets the profession of the contact.
		/// </summary>
		/// <value>The profession of the contact.</value>
		public string Profession
		{
			get
			{
				return profession;
			}
			set
			{
				profession = value;
			}
		}

		string spouse;

		/// <summary>
		/// Gets or sets the name of the contact's spouse.
		/// </summary>
		/// <value>The name of the contact's spouse.</value>
		public string Spouse
		{
			get
			{
				return spouse;
			}
			set
			{
				spouse = value;
			}
		}

		string netMeetingAlias;

		/// <summary>
		/// Gets or sets the NetMeeting alias of the contact.
		/// </summary>
		/// <value>The contact's NetMeeting alias.</value>
		public string NetMeetingAlias
		{
			get
			{
				return netMeetingAlias;
			}
			set
			{
				netMeetingAlias = value;
			}
		}

		string netMeetingServer;

		/// <summary>
		/// Gets or sets the NetMeeting server of the contact.
		/// </summary>
		/// <value>The contact's NetMeeting server.</value>
		public string NetMeetingServer
		{
			get
			{
				return netMeetingServer;
			}
			set
			{
				netMeetingServer = value;
			}
		}

		DateTime? anniversary;

		/// <summary>
		/// Gets or sets the anniversary of the contact.
		/// </summary>
		/// <value>The anniversary of the contact.</value>
		public DateTime? Anniversary
		{
			get
			{
				return anniversary;
			}
			set
			{
				anniversary = value;
			}
		}

		DateTime? birthday;

		/// <summary>
		/// Gets or sets the birthday of the contact.
		/// </summary>
		/// <value>The birthday of the contact.</value>
		public DateTime? Birthday
		{
			get
			{
				return birthday;
			}
			set
			{
				birthday = value;
			}
		}

		string nickname;

		/// <summary>
		/// Gets or sets the nickname of the contact.
		/// </summary>
		/// <value>The nickname of the contact.</value>
		public string Nickname
		{
			get
			{
				return nickname;
			}
			set
			{
				nickname = value;
			}
		}

		/// <summary>
		/// Nullable int holding only a selector for one of the contact's addresses. Nothing here
		/// checks it against the Addresses collection.
		/// </summary>
		int? mailingAddress;

		/// <summary>
		/// Gets or sets which address is the mailing address of the contact.
		/// </summary>
		/// <value>A/Address identifying which address is the mailing address.</value>
		public int? MailingAddress
		{
			get
			{
				return mailingAddress;
			}
			set
			{
				mailingAddress = value;
			}
		}

		string user1;

		/// <summary>
		/// Gets or sets the user 1 field of the contact.
		/// </summary>
		/// <value>The user 1 field of the contact.</value>
		public string User1
		{
			get
			{
				return user1;
			}
			set
			{
				user1 = value;
			}
		}

		string user2;

		/// <summary>
		/// Gets or sets the user 2 field of the contact.
		/// </summary>
		/// <value>The user 2 field of the contact.</value>
		public string User2
		{
			get
			{
				return user2;
			}
			set
			{
				user2 = value;
			}
		}

		string user3;

		/// <summary>
		/// Gets or sets the user 3 field of the contact.
		/// </summary>
		/// <value>The user 3 field of the contact.</value>
		public string User3
		{
			get
			{
				return user3;
			}
			set
			{
				user3 = value;
			}
		}

		string user4;

		/// <summary>
		/// Gets or sets the user 4 field of the contact.
		/// </summary>
		/// <value>The user 4 field of the contact.</value>
		public string User4
		{
			get
			{
				return user4;
			}
			set
			{
				user4 = value;
			}
		}

		/// <summary>
		/// Defaults to false. A new contact is an ordinary contact until this is set.
		/// </summary>
		bool distributionList;

		/// <summary>
		/// Gets or sets whether or not this contact is a distribution list.
		/// </summary>
		/// <value>True if the distribution list flag is set, false otherwise.</value>
		public bool DistributionList
		{
			get
			{
				return distributionList;
			}
			set
			{
				distributionList = value;
			}
		}

		string title;

		/// <summary>
		/// Gets or sets the title of the contact.
		/// </summary>
		/// <value>The title of the contact.</value>
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		string firstName;

		/// <summary>
		/// Gets or sets the first name of the contact.
		/// </summary>
		/// <value>The first name of the contact.</value>
		public string FirstName
		{
			get
			{
				return firstName;
			}
			set
			{
				firstName = value;
			}
		}

		string middleName;

		/// <summary>
		/// Gets or sets the middle name of the contact.
		/// </summary>
		/// <value>The middle name of the contact.</value>
		public string MiddleName
		{
			get
			{
				return middleName;
			}
			set
			{
				middleName = value;
			}
		}

		string lastName;

		/// <summary>
		/// Gets or sets the last name of the contact.
		/// </summary>
		/// <value>The last name of the contact.</value>
		public string LastName
		{
			get
			{
				return lastName;
			}
			set
			{
				lastName = value;
			}
		}

		string suffix;

		/// <summary>
		/// Gets or sets the name suffix of the contact.
		/// </summary>
		/// <value>The name suffix of the contact.</value>
		public string Suffix
		{
			get
			{
				return suffix;
			}
			set
			{
				suffix = value;
			}
		}

		string messageClass;

		/// <summary>
		/// Gets or sets the message class of the contact.
		/// </summary>
		/// <value>The message class of the contact.</value>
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

		string contacts;

		/// <summary>
		/// Gets or sets the contacts of the contact.
		/// </summary>
		/// <value>The contacts of the contact.</value>
		public string Contacts
		{
			get
			{
				return contacts;
			}
			set
			{
				contacts = value;
			}
		}

		string organizationId;

		/// <summary>
		/// Gets or sets the organization ID of the contact.
		/// </summary>
		/// <value>The organization ID of the contact.</value>
		public string OrganizationId
		{
			get
			{
				return organizationId;
			}
			set
			{
				organizationId = value;
			}
		}

		string governmentId;

		/// <summary>
		/// Gets or sets the government ID of the contact.
		/// </summary>
		/// <value>The government ID of the contact.</value>
		public string GovernmentId
		{
			get
			{
				return governmentId;
			}
			set
			{
				governmentId = value;
			}
		}

		DateTime? flagDueBy;

		/// <summary>
		/// Gets or sets the due date for the follow up flag, if it is a date of 2000 January 1 then the flag follows the item.
		/// </summary>
		/// <value>The flag due by date.</value>
		public DateTime? FlagDueBy
		{
			// The rule for the 2000 January 1 date is not applied in this getter or setter. The
			// value is stored and returned exactly as given.
			get
			{
				return flagDueBy;
			}
			set
			{
				flagDueBy = value;
			}
		}

		DateTime? flagCompleteTime;

		/// <summary>
		/// Gets or sets the flag complete time.
		/// </summary>
		/// <value>The flag complete time.</value>
		public DateTime? FlagCompleteTime
		{
			get
			{
				return flagCompleteTime;
			}
			set
			{
				flagCompleteTime = value;
			}
		}

		string flagRequest;

		/// <summary>
		/// Gets or sets the flag request for the follow up flag.
		/// </summary>
		/// <value>The flag request.</value>
		public string FlagRequest
		{
			get
			{
				return flagRequest;
			}
			set
			{
				flagRequest = value;
			}
		}

		int? flagStatus;

		/// <summary>
		/// Gets or sets the flag status.
		/// </summary>
		/// <value>The flag status.</value>
		public int? FlagStatus
		{
			get
			{
				return flagStatus;
			}
			set
			{
				flagStatus = value;
			}
		}

		string formDescription;

		/// <summary>
		/// Gets or sets the description of the form for the contact item.
		/// </summary>
		/// <value>The description of the form for the contact item.</value>
		public string FormDescription
		{
			get
			{
				return formDescription;
			}
			set
			{
				formDescription = value;
			}
		}

		string formDescription2;

		/// <summary>
		/// Gets or sets the second form description.
		/// </summary>
		/// <value>The second form description.</value>
		public string FormDescription2
		{
			get
			{
				return formDescription2;
			}
			set
			{
				formDescription2 = value;
			}
		}

		WgsNoteCollection notes;

		/// <summary>
		/// Gets the notes on the contact.
		/// </summary>
		public WgsNoteCollection Notes
		{
			get
			{
				// The null check makes this a load-once cache. The first read fixes the result,
				// and later changes to ContactProvider or Id are not seen by this instance.
				if (notes == null)
				{
					// The is test is false for null, so a missing provider falls through to the
					// empty collection. There is no exception.
					if (ContactProvider is WgsSqlContactProvider)
					{
						((WgsSqlContactProvider) ContactProvider).NoteProvider.Source = ((WgsSqlContactProvider) ContactProvider).Source;
						// Source was copied onto the note provider just above, so this query reads
						// from the same store as the contact provider. The owner is the pair of
						// this item's Id and the table name "Contacts".
						notes = ((WgsSqlContactProvider) ContactProvider).NoteProvider.GetItems(Id, "Contacts");
					}
					else if (ContactProvider is WgsAccessContactProvider)
					{
						((WgsAccessContactProvider) ContactProvider).NoteProvider.Source = ((WgsAccessContactProvider) ContactProvider).Source;
						notes = ((WgsAccessContactProvider) ContactProvider).NoteProvider.GetItems(Id, "Contacts");
					}
					else
					{
						// The empty fallback is cached like a loaded result. Setting
						// ContactProvider after this read will not load the notes.
						notes = new WgsNoteCollection();
					}
				}
				// Every read returns the same instance, so notes added by a caller stay with this
				// contact object.
				return notes;
			}
		}

		WgsEmailAddressCollection emailAddresses;

		/// <summary>
		/// Gets the email addresses of the contact item.
		/// </summary>
		public WgsEmailAddressCollection EmailAddresses
		{
			get
			{
				if (emailAddresses == null)
				{
					// The same SQL or Access dispatch as Notes. Each child provider gets the
					// contact provider's Source before it is queried.
					if (ContactProvider is WgsSqlContactProvider)
					{
						((WgsSqlContactProvider) ContactProvider).EmailAddressProvider.Source = ((WgsSqlContactProvider) ContactProvider).Source;
						// GetItems gets this contact's Id with "Contacts", the same pair each
						// WgsEmailAddress carries as OwnerId and OwnerTable.
						emailAddresses = ((WgsSqlContactProvider) ContactProvider).EmailAddressProvider.GetItems(Id, "Contacts");
					}
					else if (ContactProvider is WgsAccessContactProvider)
					{
						((WgsAccessContactProvider) ContactProvider).EmailAddressProvider.Source = ((WgsAccessContactProvider) ContactProvider).Source;
						emailAddresses = ((WgsAccessContactProvider) ContactProvider).EmailAddressProvider.GetItems(Id, "Contacts");
					}
					else
					{
						// An empty collection is cached when no known provider is present. The
						// addresses are never fetched later for this instance.
						emailAddresses = new WgsEmailAddressCollection();
					}
				}
				return emailAddresses;
			}
		}

		WgsRecipientCollection recipients;

		/// <summary>
		/// Gets the recipients of the contact item.
		/// </summary>
		public WgsRecipientCollection Recipients
		{
			get
			{
				if (recipients == null)
				{
					// Recipients follow the same load-once rule. The first read decides whether
					// they come from the store or start empty.
					if (ContactProvider is WgsSqlContactProvider)
					{
						((WgsSqlContactProvider) ContactProvider).RecipientProvider.Source = ((WgsSqlContactProvider) ContactProvider).Source;
						// The owner table literal must stay "Contacts" to match the owner of the
						// recipients, which carry OwnerTable and OwnerId.
						recipients = ((WgsSqlContactProvider) ContactProvider).RecipientProvider.GetItems(Id, "Contacts");
					}
					else if (ContactProvider is WgsAccessContactProvider)
					{
						((WgsAccessContactProvider) ContactProvider).RecipientProvider.Source = ((WgsAccessContactProvider) ContactProvider).Source;
						recipients = ((WgsAccessContactProvider) ContactProvider).RecipientProvider.GetItems(Id, "Contacts");
					}
					else
					{
						recipients = new WgsRecipientCollection();
					}
				}
				return recipients;
			}
		}

		WgsAddressCollection addresses;

		/// <summary>
		/// Gets the addresses of the contact item.
		/// </summary>
		public WgsAddressCollection Addresses
		{
			get
			{
				if (addresses == null)
				{
					// Addresses load through the provider's AddressProvider after its Source is
					// aligned with the contact provider.
					if (ContactProvider is WgsSqlContactProvider)
					{
						((WgsSqlContactProvider) ContactProvider).AddressProvider.Source = ((WgsSqlContactProvider) ContactProvider).Source;
						addresses = ((WgsSqlContactProvider) ContactProvider).AddressProvider.GetItems(Id, "Contacts");
					}
					else if (ContactProvider is WgsAccessContactProvider)
					{
						((WgsAccessContactProvider) ContactProvider).AddressProvider.Source = ((WgsAccessContactProvider) ContactProvider).Source;
						addresses = ((WgsAccessContactProvider) ContactProvider).AddressProvider.GetItems(Id, "Contacts");
					}
					else
					{
						// The empty fallback is cached, so MailingAddress has no addresses to
						// refer to when no provider was set.
						addresses = new WgsAddressCollection();
					}
				}
				return addresses;
			}
		}

		WgsPhoneNumberCollection phoneNumbers;

		/// <summary>
		/// Gets the phone numbers of the contact item.
		/// </summary>
		public WgsPhoneNumberCollection PhoneNumbers
		{
			get
			{
				if (phoneNumbers == null)
				{
					// Phone numbers use the same dispatch. Only the two provider types shown here
					// can supply data.
					if (ContactProvider is WgsSqlContactProvider)
					{
						((WgsSqlContactProvider) ContactProvider).PhoneNumberProvider.Source = ((WgsSqlContactProvider) ContactProvider).Source;
						// Id with "Contacts" selects the owner. Each WgsPhoneNumber holds that
						// pair as OwnerId and OwnerTable.
						phoneNumbers = ((WgsSqlContactProvider) ContactProvider).PhoneNumberProvider.GetItems(Id, "Contacts");
					}
					else if (ContactProvider is WgsAccessContactProvider)
					{
						((WgsAccessContactProvider) ContactProvider).PhoneNumberProvider.Source = ((WgsAccessContactProvider) ContactProvider).Source;
						phoneNumbers = ((WgsAccessContactProvider) ContactProvider).PhoneNumberProvider.GetItems(Id, "Contacts");
					}
					else
					{
						// Cached empty collection. Later reads return this same instance even if
						// ContactProvider changes.
						phoneNumbers = new WgsPhoneNumberCollection();
					}
				}
				return phoneNumbers;
			}
		}
	}
}
