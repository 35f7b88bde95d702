using System;
using System.Text;
using System.Data;
using System.Data.Odbc;

using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Class designed to manage Sticky Note items in an MS Access database.
	/// </summary>
	public class WgsAccessNoteItemProvider : WgsNoteItemProvider
	{
		#region Command enums

		/// <summary>
		/// Members must stay in the order of the ? placeholders in the insert statement, because
		/// ODBC parameters are positional and each member's value is used as the parameter index.
		/// </summary>
		enum AddParameters
		{
			Name,
			Created,
			Modified,
			Owner,
			Folder,
			Private,
			Categories,
			Color,
			Left,
			Top,
			Width,
			Height,
			MessageClass,
			Contacts,
		}

		/// <summary>
		/// Also indexes deleteAllCommand, whose only placeholder, at index 0, takes a folder id.
		/// </summary>
		enum DeleteParameters
		{
			Id,
		}

		enum ExistsParameters
		{
			Id,
		}

		enum GetIdParameters
		{
			/// <summary>
			/// Owner and Folder each fill two placeholders, "(Owner = ?) or (Owner is null and ? is
			/// null)". Binding the same value twice lets a null owner or folder match rows whose
			/// column is null, which "=" alone never does.
			/// </summary>
			Owner,
			OwnerNull,
			Folder,
			FolderNull,
			Name,
		}

		enum GetItemCountParameter
		{
			Folder,
			Create,
		}

		enum GetNoteParameters
		{
			Id,
		}

		/// <summary>
		/// Members must follow the column order of the select in createGetNoteCommand and
		/// createGetNotesCommand. Contacts comes before MessageClass here, the reverse of
		/// AddParameters.
		/// </summary>
		enum NoteField
		{
			Id,
			Name,
			Created,
			Modified,
			Owner,
			Folder,
			Private,
			Categories,
			Color,
			Left,
			Top,
			Width,
			Height,
			Contacts,
			MessageClass,
		}

		/// <summary>
		/// Id is last because it fills the placeholder in the where clause, after the thirteen set
		/// placeholders. Created is absent, so an update never changes it.
		/// </summary>
		enum UpdateParameters
		{
			Name,
			Modified,
			Owner,
			Folder,
			Private,
			Categories,
			Color,
			Left,
			Top,
			Width,
			Height,
			MessageClass,
			Contacts,
			Id,
		}

		#endregion

		#region Commands

		/// <summary>
		/// Created lazily inside the connection lock, then kept for the life of the provider.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getIdCommandLongName;
		private OdbcCommand getNoteCommand;
		private OdbcCommand getNotesCommand;
		private OdbcCommand updateCommand;
		private OdbcCommand getItemCountCommand;
		#endregion

		#region Fields

		private WgsAccessProviderSource source;
		/// <summary>
		/// These helper providers are owned by this instance. Their Source is copied from this one
		/// before every call.
		/// </summary>
		private WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();
		private WgsAccessFolderProvider folderProvider = new WgsAccessFolderProvider();

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs a <see cref="WgsAccessNoteItemProvider"/>.
		/// </summary>
		public WgsAccessNoteItemProvider()
		{
		}

		/// <summary>
		/// Constructs a <see cref="WgsAccessNoteItemProvider"/>.
		/// </summary>
		/// <param name="accessSource">The <see cref="WgsAccessProviderSource"/> the provider should use.</param>
		public WgsAccessNoteItemProvider(WgsAccessProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the <see cref="WgsAccessProviderSource"/> this provider should use for accessing the database.
		/// </summary>
		public WgsAccessProviderSource Source
		{
			get { return this.source; }
			set { this.source = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a note to the data source.
		/// </summary>
		/// <param name="note">The <see cref="WgsNoteItem"/> to be added.</param>
		public override void Add(WgsNoteItem note)
		{
			// Every public method locks Source.Connection, so all providers sharing that
			// connection are serialized.
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				// Commands are built once per instance and reused. Connection is reassigned on
				// every call because Source can be replaced through its setter.
				if (this.addCommand == null)
				{
					this.createAddCommand();
				}

				// One timestamp is taken so Created, Modified and the folder's last-update time
				// get the same value.
				DateTime timestamp = DateTime.Now;
				// In daylight saving time the UTC value is moved one hour later. For example,
				// 14:00 local in a zone at UTC+2 in summer is stored as 13:00, while in winter
				// 14:00 at UTC+1 is stored as 13:00 too. The same conversion is repeated in
				// Delete, DeleteAll and Update, so stored times stay comparable.
				if (timestamp.IsDaylightSavingTime())
				{
					timestamp = timestamp.ToUniversalTime().AddHours(1);
				}
				else
				{
					timestamp = timestamp.ToUniversalTime();
				}

				this.addCommand.Connection = this.Source.Connection;
				this.Source.SetOptionalParameter<string>(this.addCommand, (int)AddParameters.Name, note.Name);
				// Created, Modified and MessageClass are written back to the caller's object, so
				// after the call it holds what was stored.
				note.Created = timestamp;
				this.Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)AddParameters.Created, note.Created);
				note.Modified = timestamp;
				this.Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)AddParameters.Modified, note.Modified);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Owner, note.OwnerId);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Folder, note.Folder);
				this.Source.SetRequiredParameter<bool>(this.addCommand, (int)AddParameters.Private, note.Private);
				this.Source.SetOptionalParameter<string>(this.addCommand, (int)AddParameters.Categories, note.Categories);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Color, note.Color);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Left, note.Left);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Top, note.Top);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Width, note.Width);
				this.Source.SetOptionalParameter<int?>(this.addCommand, (int)AddParameters.Height, note.Height);
				// MessageClass is always replaced with this value, whatever the caller set.
				note.MessageClass = "IPM.StickyNote";
				this.Source.SetOptionalParameter<string>(this.addCommand, (int)AddParameters.MessageClass, note.MessageClass);
				this.Source.SetOptionalParameter<string>(this.addCommand, (int)AddParameters.Contacts, note.Contacts);
				this.Source.IncrementUsedTables(1);
				this.addCommand.ExecuteNonQuery();

				OdbcCommand getIdCommand;
				// note.Name must not be null here, because its Length is read. Names of 250
				// characters or more are matched by prefix: the first 250 characters followed by
				// '%' under LIKE. Shorter names are matched exactly.
				if (note.Name.Length < 250)
				{
					if (this.getIdCommand == null)
					{
						this.createGetIdCommand();
					}
					getIdCommand = this.getIdCommand;
				}
				else
				{
					if (this.getIdCommandLongName == null)
					{
						this.createGetIdCommandLongName();
					}
					getIdCommand = this.getIdCommandLongName;
				}

				getIdCommand.Connection = this.Source.Connection;
				this.Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.Owner, note.OwnerId);
				this.Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.OwnerNull, note.OwnerId);
				this.Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.Folder, note.Folder);
				this.Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.FolderNull, note.Folder);
				// The test must match the one above, so the bound name has the form the chosen
				// command expects.
				if (note.Name.Length < 250)
				{
					this.Source.SetRequiredParameter<string>(getIdCommand, (int)GetIdParameters.Name, note.Name);
				}
				else
				{
					this.Source.SetRequiredParameter<string>(getIdCommand, (int)GetIdParameters.Name, note.Name.Substring(0, 250) + "%");
				}
				this.Source.IncrementUsedTables(1);
				// The new row's Id is taken as the highest ID with the same owner, folder and
				// name. This relies on the insert and this select running under the same lock. If
				// no row matches, the scalar is DBNull and the int cast throws.
				note.Id = (int)getIdCommand.ExecuteScalar();

				// This must run after Id is set, because each child note is linked to noteItem.Id.
				this.updateNoteRelatedRecords(note);

				if (note.Folder != null)
				{
					// The helper provider gets the current Source on each use, for the same
					// reason.
					this.folderProvider.Source = this.Source;
					this.folderProvider.SetLastItemUpdate(note.Folder.Value, timestamp);
				}
			}
		}

		/// <summary>
		/// Deletes a note from the data source.
		/// </summary>
		/// <param name="note">The <see cref="WgsNoteItem"/> to be deleted.</param>
		public override void Delete(WgsNoteItem note)
		{
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				if (this.deleteCommand == null)
				{
					this.createDeleteCommand();
				}

				// Related notes are removed before the note row, while note.Id still identifies
				// them.
				this.deleteNoteRelatedRecords(note);

				this.deleteCommand.Connection = this.Source.Connection;
				this.Source.SetRequiredParameter<int>(this.deleteCommand, (int)DeleteParameters.Id, note.Id);
				this.Source.IncrementUsedTables(1);
				this.deleteCommand.ExecuteNonQuery();

				if (note.Folder != null)
				{
					folderProvider.Source = this.Source;
					DateTime timestamp = DateTime.Now;
					if (timestamp.IsDaylightSavingTime())
					{
						timestamp = timestamp.ToUniversalTime().AddHours(1);
					}
					else
					{
						timestamp = timestamp.ToUniversalTime();
					}
					folderProvider.SetLastItemUpdate(note.Folder.Value, timestamp);
				}
			}
		}

		/// <summary>
		/// Deletes a <see cref="WgsNoteItem"/> from the data source.
		/// </summary>
		/// <param name="id">The Id of the <see cref="WgsNoteItem"/> to be deleteds.</param>
		public override void Delete(int id)
		{
			// The item is loaded first so Delete(WgsNoteItem) knows its folder for the last-update
			// stamp. If no row matches, the item passed on carries only the values of a new
			// WgsNoteItem.
			WgsNoteItem noteItem = this.GetItem(id);
			this.Delete(noteItem);
		}

		/// <summary>
		/// Deletes all notes with the specified <paramref name="folderId"/> from the data source.
		/// </summary>
		/// <param name="folderId">The Id of the folder to be deleted.</param>
		public override void DeleteAll(int folderId)
		{
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				if (this.deleteAllCommand == null)
				{
					this.createDeleteAllCommand();
				}

				// The notes are read before the bulk delete, because the related records of each
				// one must be removed while its Id can still be found by folder.
				WgsNoteItemCollection noteItems = this.GetItems(folderId);
				foreach (WgsNoteItem noteItem in noteItems)
				{
					this.deleteNoteRelatedRecords(noteItem);
				}

				this.deleteAllCommand.Connection = this.Source.Connection;
				// Index 0 is the only placeholder. It holds the folder id even though the enum
				// member is named Id.
				this.Source.SetRequiredParameter<int>(this.deleteAllCommand, (int)DeleteParameters.Id, folderId);
				this.Source.IncrementUsedTables(1);
				this.deleteAllCommand.ExecuteNonQuery();

				DateTime timestamp = DateTime.Now;
				if (timestamp.IsDaylightSavingTime())
				{
					timestamp = timestamp.ToUniversalTime().AddHours(1);
				}
				else
				{
					timestamp = timestamp.ToUniversalTime();
				}
				folderProvider.Source = this.Source;
				// The folder's last-update time is set even when the folder held no notes.
				folderProvider.SetLastItemUpdate(folderId, timestamp);
			}
		}

		/// <summary>
		/// Returns a value indicating whether a note with the specified Id exists.
		/// </summary>
		/// <param name="id">The Id to check for.</param>
		/// <returns>True if the record exists, otherwise false.</returns>
		public override bool Exists(int id)
		{
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				if (this.existsCommand == null)
				{
					this.createExistsCommand();
				}

				this.existsCommand.Connection = this.Source.Connection;
				this.Source.SetRequiredParameter<int>(this.existsCommand, (int)ExistsParameters.Id, id);
				this.Source.IncrementUsedTables(1);
				// ExecuteScalar returns null when no row matches, which the int? cast keeps as
				// null.
				int? result = (int?)this.existsCommand.ExecuteScalar();
				bool exists = result != null;

				return exists;
			}
		}

		/// <summary>
		/// Updates a note in the data source.
		/// </summary>
		/// <param name="note">The <see cref="WgsNoteItem"/> to be updated.</param>
		public override void Update(WgsNoteItem note)
		{
			// An Id of 0 marks a note that has not been stored yet, so it is inserted instead. Add
			// takes its own lock, so the call comes before this one.
			if (note.Id == 0)
			{
				this.Add(note);
				return;
			}

			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				if (this.updateCommand == null)
				{
					this.createUpdateCommand();
				}

				DateTime timestamp = DateTime.Now;
				if (timestamp.IsDaylightSavingTime())
				{
					timestamp = timestamp.ToUniversalTime().AddHours(1);
				}
				else
				{
					timestamp = timestamp.ToUniversalTime();
				}

				// Here, unlike Add, child notes are saved before the row update, because the Id is
				// already known.
				this.updateNoteRelatedRecords(note);

				this.updateCommand.Connection = this.Source.Connection;
				this.Source.SetOptionalParameter<string>(this.updateCommand, (int)UpdateParameters.Name, note.Name);
				note.Modified = timestamp;
				this.Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)UpdateParameters.Modified, note.Modified);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Owner, note.OwnerId);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Folder, note.Folder);
				this.Source.SetRequiredParameter<bool>(this.updateCommand, (int)UpdateParameters.Private, note.Private);
				this.Source.SetOptionalParameter<string>(this.updateCommand, (int)UpdateParameters.Categories, note.Categories);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Color, note.Color);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Left, note.Left);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Top, note.Top);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Width, note.Width);
				this.Source.SetOptionalParameter<int?>(this.updateCommand, (int)UpdateParameters.Height, note.Height);
				note.MessageClass = "IPM.StickyNote";
				this.Source.SetOptionalParameter<string>(this.updateCommand, (int)UpdateParameters.MessageClass, note.MessageClass);
				this.Source.SetOptionalParameter<string>(this.updateCommand, (int)UpdateParameters.Contacts, note.Contacts);
				this.Source.SetRequiredParameter<int>(this.updateCommand, (int)UpdateParameters.Id, note.Id);
				this.Source.IncrementUsedTables(1);

				this.updateCommand.ExecuteNonQuery();

				if (note.Folder != null)
				{
					this.folderProvider.Source = this.Source;
					this.folderProvider.SetLastItemUpdate(note.Folder.Value, timestamp);
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="WgsNoteItem"/> with the specified Id.
		/// </summary>
		/// <param name="id">The Id of the <see cref="WgsNoteItem"/> to be returned.</param>
		/// <returns>The <see cref="WgsNoteItem"/> with the specified Id.</returns>
		public override WgsNoteItem GetItem(int id)
		{
			WgsNoteItem noteItem = new WgsNoteItem();
			this.GetItem(id, noteItem);
			return noteItem;
		}

		/// <summary>
		/// Populates <paramref name="note"/> with the <see cref="WgsNoteItem"/> with the specified Id.
		/// </summary>
		/// <param name="id">The Id of the item to be returned.</param>
		/// <param name="note">An empty <see cref="WgsNoteItem"/> to be populated.</param>
		public override void GetItem(int id, WgsNoteItem note)
		{
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) //// Ensure single threaded access to underlying connection.
			{
				OdbcDataReader reader = null;
				if (this.getNoteCommand == null)
				{
					this.createGetNoteCommand();
				}

				this.getNoteCommand.Connection = this.Source.Connection;
				// Index 0 is the single placeholder, the note Id.
				this.getNoteCommand.Parameters[(int)GetNoteParameters.Id].Value = id;
				this.Source.IncrementUsedTables(1);
				reader = this.getNoteCommand.ExecuteReader();

				try
				{
					// If no row matches, note keeps its previous values. Child notes are still
					// loaded for whatever Id it holds.
					if (reader.Read())
					{
						this.readNote(reader, note);
					}
				}
				finally
				{
					if (reader != null)
					{
						reader.Dispose();
					}
				}

				this.noteProvider.Source = this.Source;
				// "NoteItems" is the owner-table key. It must equal the value set in
				// updateNoteRelatedRecords and passed in deleteNoteRelatedRecords.
				this.noteProvider.GetItems(note.Id, "NoteItems", note.Notes);
			}
		}

		/// <summary>
		/// Returns the <see cref="WgsNoteItemCollection"/> with the specified ParentId.
		/// </summary>
		/// <param name="folderId">The ParentId of the <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <returns>The <see cref="WgsNoteItemCollection"/> with the specified ParentId.</returns>
		public override WgsNoteItemCollection GetItems(int folderId)
		{
			WgsNoteItemCollection noteItems = new WgsNoteItemCollection();
			this.GetItems(folderId, noteItems);
			return noteItems;
		}

		/// <summary>
		/// Returns the <see cref="WgsNoteItemCollection"/> with the specified ParentId and modified on or after January 1, 1753 Gregorian calendar.
		/// </summary>
		/// <param name="folderId">The ParentId of the <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <param name="rangeStart">The earliest time to return</param>
		/// <returns>The <see cref="WgsNoteItemCollection"/> with the specified ParentId.</returns>
		public override WgsNoteItemCollection GetModifiedItems(int folderId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Returns the <see cref="WgsNoteItemCollection"/> with the specified ParentId and date range.
		/// </summary>
		/// <param name="folderId">The ParentId of the <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <param name="rangeStart">The earliest time to return.</param>
		/// <param name="rangeEnd">The last time to return.</param>
		/// <returns>The <see cref="WgsNoteItemCollection"/> with the specified ParentId and date range.</returns>
		public override WgsNoteItemCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Populates <paramref name="notes"/> with the <see cref="WgsNoteItemCollection"/> with the specified ParentId.
		/// </summary>
		/// <param name="folderId">The ParentId of <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <param name="notes">An empty <see cref="WgsNoteItemCollection"/> to be populated.</param>
		public override void GetItems(int folderId, WgsNoteItemCollection notes)
		{
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				OdbcDataReader reader = null;
				if (this.getNotesCommand == null)
				{
					this.createGetNotesCommand();
				}

				this.getNotesCommand.Connection = this.Source.Connection;
				// GetNoteParameters.Id is reused as index 0, here bound to the folder id.
				this.getNotesCommand.Parameters[(int)GetNoteParameters.Id].Value = folderId;
				this.Source.IncrementUsedTables(1);
				reader = this.getNotesCommand.ExecuteReader();

				try
				{
					WgsNoteItem noteItem;
					while (reader.Read())
					{
						noteItem = new WgsNoteItem();
						this.readNote(reader, noteItem);
						notes.Add(noteItem);
					}
				}
				finally
				{
					if (reader != null)
					{
						reader.Dispose();
					}
				}

				// Child notes are loaded only after the reader is disposed, so no second command
				// runs on the connection while the reader is open.
				foreach (WgsNoteItem noteItem in notes)
				{
					this.noteProvider.Source = this.Source;
					this.noteProvider.GetItems(noteItem.Id, "NoteItems", noteItem.Notes);
				}
			}
		}

		/// <summary>
		/// Populates <paramref name="notes"/> with the <see cref="WgsNoteItemCollection"/> with the specified ParentId and modified on or after January 1, 1753 Gregorian calendar.
		/// </summary>
		/// <param name="folderId">The ParentId of the <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <param name="rangeStart">The earliest time to return.</param>
		/// <param name="notes">An empty <see cref="WgsNoteItemCollection"/> to be populated.</param>
		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsNoteItemCollection notes)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Populates <paramref name="notes"/> with the <see cref="WgsNoteItemCollection"/> with the specified ParentId and date range.
		/// </summary>
		/// <param name="folderId">The ParentId of the <see cref="WgsNoteItemCollection"/> to be returned.</param>
		/// <param name="rangeStart">The earliest time to return.</param>
		/// <param name="rangeEnd">The last time to return.</param>
		/// <param name="notes">An empty <see cref="WgsNoteItemCollection"/> to be populated.</param>
		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsNoteItemCollection notes)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Returns the total number of items that match the specified <paramref name="folderId"/>.
		/// </summary>
		/// <param name="folderId">The folderId of notes to count.</param>
		/// <returns>The number of items that match the specified <paramref name="folderId"/>.</returns>
		public override int GetItemCount(int folderId)
		{
			int result;
			using (TimedLock tl = TimedLock.Lock(this.Source.Connection)) // Ensure single threaded access to underlying connection.
			{
				if (this.getItemCountCommand == null)
				{
					this.createGetItemCountCommand();
				}

				this.getItemCountCommand.Connection = this.Source.Connection;
				this.Source.SetRequiredParameter<int>(this.getItemCountCommand, (int)GetItemCountParameter.Folder, folderId);
				this.Source.IncrementUsedTables(1);
				// The cast requires the driver to return the count as a 32-bit integer.
				result = (int)this.getItemCountCommand.ExecuteScalar();
			}

			return result;
		}

		/// <summary>
		/// Returns the total number of items that match the specified <paramref name="folderId"/> and have been modified after the specified <paramref name="rangeStart"/>.
		/// </summary>
		/// <param name="folderId">The <paramref name="folderId"/> number of messages to count.</param>
		/// <param name="rangeStart">The earliest date of messages to count.</param>
		/// <returns>The number of items that match the specified criteria.</returns>
		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region Private Methods

		private void createAddCommand()
		{
			this.addCommand = new OdbcCommand("insert into NoteItems ([Name], [Created], [Modified], [Owner], [Folder], [Private], [Categories], [Color], [Left], [Top], [Width], [Height], [MessageClass], [Contacts]) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

			// Parameters are added in placeholder order. Text values are bound as NText, the
			// numbers as Int and Private as Bit.
			this.addCommand.Parameters.Add("Name", OdbcType.NText); // This is a ntext column. 
			this.addCommand.Parameters.Add("Created", OdbcType.DateTime);
			this.addCommand.Parameters.Add("Modified", OdbcType.DateTime);
			this.addCommand.Parameters.Add("Owner", OdbcType.Int);
			this.addCommand.Parameters.Add("Folder", OdbcType.Int);
			this.addCommand.Parameters.Add("Private", OdbcType.Bit);
			this.addCommand.Parameters.Add("Categories", OdbcType.NText); // This is a ntext column. 
			this.addCommand.Parameters.Add("Color", OdbcType.Int);
			this.addCommand.Parameters.Add("Left", OdbcType.Int);
			this.addCommand.Parameters.Add("Top", OdbcType.Int);
			this.addCommand.Parameters.Add("Width", OdbcType.Int);
			this.addCommand.Parameters.Add("Height", OdbcType.Int);
			this.addCommand.Parameters.Add("MessageClass", OdbcType.NText); // This is a ntext column. 
			this.addCommand.Parameters.Add("Contacts", OdbcType.NText); // This is a ntext column. 
		}

		private void createDeleteCommand()
		{
			this.deleteCommand = new OdbcCommand("delete from NoteItems where (ID = ?)");
			this.deleteCommand.Parameters.Add("Id", OdbcType.Int);
		}

		private void createDeleteAllCommand()
		{
			this.deleteAllCommand = new OdbcCommand("delete from NoteItems where (Folder = ?)");
			this.deleteAllCommand.Parameters.Add("FolderId", OdbcType.Int);
		}

		private void createExistsCommand()
		{
			this.existsCommand = new OdbcCommand("select [ID] from NoteItems where ([ID] = ?)");
			this.Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
		}

		private void createGetIdCommand()
		{
			// Used for names shorter than 250 characters, compared with "=".
			this.getIdCommand = new OdbcCommand("select max([ID]) from NoteItems where (((Owner = ?) or (Owner is null and ? is null)) and ((Folder = ?) or (Folder is null and ? is null)) and Name = ?)");
			this.getIdCommand.Parameters.Add("Owner", OdbcType.Int);
			this.getIdCommand.Parameters.Add("OwnerNull", OdbcType.Int);
			this.getIdCommand.Parameters.Add("Folder", OdbcType.Int);
			this.getIdCommand.Parameters.Add("FolderNull", OdbcType.Int);
			this.getIdCommand.Parameters.Add("Name", OdbcType.NVarChar);
		}

		private void createGetIdCommandLongName()
		{
			// Same as the command above but compares Name with LIKE, for the prefix pattern built
			// in Add.
			this.getIdCommandLongName = new OdbcCommand("select max([ID]) from NoteItems where (((Owner = ?) or (Owner is null and ? is null)) and ((Folder = ?) or (Folder is null and ? is null)) and Name like ?)");
			this.getIdCommandLongName.Parameters.Add("Owner", OdbcType.Int);
			this.getIdCommandLongName.Parameters.Add("OwnerNull", OdbcType.Int);
			this.getIdCommandLongName.Parameters.Add("Folder", OdbcType.Int);
			this.getIdCommandLongName.Parameters.Add("FolderNull", OdbcType.Int);
			this.getIdCommandLongName.Parameters.Add("Name", OdbcType.NVarChar);
		}

		private void createUpdateCommand()
		{
			this.updateCommand = new OdbcCommand("update [NoteItems] set [Name] = ?, [Modified] = ?, [Owner] = ?, [Folder] = ?, [Private] = ?, [Categories] = ?, [Color] = ?, [Left] = ?, [Top] = ?, [Width] = ?, [Height] = ?, [MessageClass] = ?, [Contacts] = ? where ([ID] = ? )");

			this.updateCommand.Parameters.Add("Name", OdbcType.NText); // These are ntext columns.
			this.updateCommand.Parameters.Add("Modified", OdbcType.DateTime);
			this.updateCommand.Parameters.Add("Owner", OdbcType.Int);
			this.updateCommand.Parameters.Add("Folder", OdbcType.Int);
			this.updateCommand.Parameters.Add("Private", OdbcType.Bit);
			this.updateCommand.Parameters.Add("Categories", OdbcType.NText); // These are ntext columns.
			this.updateCommand.Parameters.Add("Color", OdbcType.Int);
			this.updateCommand.Parameters.Add("Left", OdbcType.Int);
			this.updateCommand.Parameters.Add("Top", OdbcType.Int);
			this.updateCommand.Parameters.Add("Width", OdbcType.Int);
			this.updateCommand.Parameters.Add("Height", OdbcType.Int);
			this.updateCommand.Parameters.Add("MessageClass", OdbcType.NText); // These are ntext columns.
			this.updateCommand.Parameters.Add("Contacts", OdbcType.NText); // These are ntext columns.
			this.updateCommand.Parameters.Add("ID", OdbcType.Int);
		}

		private void createGetNoteCommand()
		{
			this.getNoteCommand = new OdbcCommand(@"select Id, Name, Created, Modified, Owner, Folder, Private, Categories, Color, [Left], [Top], Width, Height, Contacts, MessageClass 
					from NoteItems where ([ID] = ?)");
			this.getNoteCommand.Parameters.Add("ID", OdbcType.Int);
		}

		private void createGetNotesCommand()
		{
			this.getNotesCommand = new OdbcCommand(@"select Id, Name, Created, Modified, Owner, Folder, Private, Categories, Color, [Left], [Top], Width, Height, Contacts, MessageClass 
					from NoteItems where (Folder = ?)");
			this.getNotesCommand.Parameters.Add("Folder", OdbcType.Int);
		}

		private void createGetItemCountCommand()
		{
			this.getItemCountCommand = new OdbcCommand("select count(ID) from NoteItems  where (Folder = ?)");
			this.Source.AddParameter(this.getItemCountCommand, GetItemCountParameter.Folder.ToString(), OdbcType.Int);
		}

		/// <summary>
		/// Fields are read by ordinal through NoteField. Name, Categories, MessageClass and
		/// Contacts are left unchanged when null, while the nullable numeric and date fields are
		/// reset to null. Private is read without a null check, so that column must not be null.
		/// </summary>
		private void readNote(OdbcDataReader reader, WgsNoteItem note)
		{
			note.Id = reader.GetInt32((int)NoteField.Id);

			if (!reader.IsDBNull((int)NoteField.Name))
				note.Name = reader.GetString((int)NoteField.Name);

			if (!reader.IsDBNull((int)NoteField.Created))
				note.Created = reader.GetDateTime((int)NoteField.Created);
			else
				note.Created = null;

			if (!reader.IsDBNull((int)NoteField.Modified))
				note.Modified = reader.GetDateTime((int)NoteField.Modified);
			else
				note.Modified = null;

			if (!reader.IsDBNull((int)NoteField.Owner))
				note.OwnerId = reader.GetInt32((int)NoteField.Owner);
			else
				note.OwnerId = null;

			if (!reader.IsDBNull((int)NoteField.Folder))
				note.Folder = reader.GetInt32((int)NoteField.Folder);
			else
				note.Folder = null;

			note.Private = reader.GetBoolean((int)NoteField.Private);

			if (!reader.IsDBNull((int)NoteField.Categories))
				note.Categories = reader.GetString((int)NoteField.Categories);

			if (!reader.IsDBNull((int)NoteField.Color))
				note.Color = reader.GetInt32((int)NoteField.Color);
			else
				note.Color = null;

			if (!reader.IsDBNull((int)NoteField.Left))
				note.Left = reader.GetInt32((int)NoteField.Left);
			else
				note.Left = null;

			if (!reader.IsDBNull((int)NoteField.Top))
				note.Top = reader.GetInt32((int)NoteField.Top);
			else
				note.Top = null;

			if (!reader.IsDBNull((int)NoteField.Width))
				note.Width = reader.GetInt32((int)NoteField.Width);
			else
				note.Width = null;

			if (!reader.IsDBNull((int)NoteField.Height))
				note.Height = reader.GetInt32((int)NoteField.Height);
			else
				note.Height = null;

			if (!reader.IsDBNull((int)NoteField.MessageClass))
				note.MessageClass = reader.GetString((int)NoteField.MessageClass);

			if (!reader.IsDBNull((int)NoteField.Contacts))
				note.Contacts = reader.GetString((int)NoteField.Contacts);
		}

		private void updateNoteRelatedRecords(WgsNoteItem noteItem)
		{
			this.noteProvider.Source = this.Source;
			// Removed child notes are deleted first and the list is cleared, so a later save does
			// not delete them again.
			foreach (WgsNote note in noteItem.Notes.DeletedItems)
			{
				this.noteProvider.Delete(note);
			}
			noteItem.Notes.ClearDeletedItems();

			foreach (WgsNote note in noteItem.Notes)
			{
				// Every remaining child is relinked to this item and the "NoteItems" table before
				// saving. In Add this relies on Id having just been read back.
				note.OwnerId = noteItem.Id;
				note.OwnerTable = "NoteItems";
				this.noteProvider.Update(note);
			}
		}

		private void deleteNoteRelatedRecords(WgsNoteItem note)
		{
			this.noteProvider.Source = this.Source;
			// Removes every related note whose owner is this Id in "NoteItems", including any not
			// loaded into note.Notes.
			this.noteProvider.DeleteAll(note.Id, "NoteItems");
		}

		#endregion
	}
}
