/*
 * Stores journal entries in an Access Journal table over ODBC and keeps each entry's notes and its
 * folder's last-item-update time in step. Each public method locks the shared connection from
 * Source and builds its parameterized command on first use, caching it in a field. It then rebinds
 * the connection, fills the positional parameters and runs the command. Reads map row columns by
 * position into an entry and then load its notes through the note provider; writes save note
 * changes through that provider and stamp the folder through the folder provider. Source must be
 * set before any call, because every method reads its Connection.
 */
using System;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Journal entry provider implementation for the Access database engine.
	/// </summary>
	public class WgsAccessJournalEntryProvider: WgsJournalEntryProvider
	{
		/// <summary>
		/// Positions of the ? placeholders in the insert statement; ODBC binds these parameters by
		/// order rather than by name, so the values must follow the column list in
		/// createAddCommand.
		/// </summary>
		enum AddParameters
		{
			Name = 0,
			Owner = 1,
			Folder = 2,
			Created = 3,
			Modified = 4,
			Private = 5,
			Categories = 6,
			MessageClass = 7
		}

		enum DeleteParameters
		{
			Id = 0
		}

		enum ExistsParameters
		{
			Id = 0
		}

		/// <summary>
		/// Owner and Folder are bound twice, at positions 0/1 and again at 3/4, because the lookup
		/// query tests each value both for equality and for being null.
		/// </summary>
		enum GetIdParameters
		{
			Owner = 0,
			Folder = 1,
			Name = 2,
			OwnerIsNull = 3,
			FolderIsNull = 4
		}

		enum GetJournalEntryParameters
		{
			Id = 0
		}

		/// <summary>
		/// Column ordinals of the select list shared by both read commands; readJournalEntry reads
		/// by these positions, so the select lists must keep this order.
		/// </summary>
		enum JournalField
		{
			Id = 0,
			Name = 1,
			Owner = 2,
			Folder = 3,
			Created = 4,
			Modified = 5,
			Private = 6,
			Categories = 7,
			MessageClass = 8
		}

		/// <summary>
		/// Id comes last because the where clause placeholder follows the seven set columns.
		/// </summary>
		enum UpdateParameters
		{
			Name = 0,
			Owner = 1,
			Folder = 2,
			Modified = 3,
			Private = 4,
			Categories = 5,
			MessageClass = 6,
			Id = 7
		}

		/// <summary>
		/// Commands are built on first use and reused afterwards; their Connection is reassigned on
		/// every call so they follow whatever Source currently holds.
		/// </summary>
		OdbcCommand addCommand;
		OdbcCommand deleteCommand;
		OdbcCommand deleteAllCommand;
		OdbcCommand existsCommand;
		OdbcCommand getIdCommand;
		OdbcCommand getJournalEntryCommand;
		OdbcCommand getJournalEntriesCommand;
		OdbcCommand updateCommand;
		WgsAccessProviderSource source;
		/// <summary>
		/// These helpers get this instance's Source assigned right before each use, so they work on
		/// the same connection.
		/// </summary>
		WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();
		WgsAccessFolderProvider folderProvider = new WgsAccessFolderProvider();

		public WgsAccessJournalEntryProvider()
		{
		}

		public WgsAccessJournalEntryProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		public WgsAccessProviderSource Source
		{
			get { return source; }
			set { source = value; }
		}

		public override void Add(WgsJournalEntry journalEntry)
		{
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				if (addCommand == null)
					createAddCommand();

				// The timestamp is converted to UTC, with one hour added while local time is in
				// daylight saving; this one value feeds Created, Modified and the folder stamp.
				DateTime now = DateTime.Now;
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();

				addCommand.Connection = Source.Connection;
				// Positions 0 to 2 of UpdateParameters equal those of AddParameters, so these
				// calls bind Name, Owner and Folder of the insert.
				Source.SetOptionalParameter(addCommand, (int)UpdateParameters.Name, journalEntry.Name);
				Source.SetOptionalParameter(addCommand, (int)UpdateParameters.Owner, journalEntry.OwnerId);
				Source.SetOptionalParameter(addCommand, (int)UpdateParameters.Folder, journalEntry.Folder);
				journalEntry.Created = now;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, journalEntry.Created);
				journalEntry.Modified = now;
				Source.SetOptionalParameter(
					addCommand, 
					(int)AddParameters.Modified, 
					journalEntry.Modified);
				Source.SetRequiredParameter(addCommand, (int)AddParameters.Private, journalEntry.Private);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Categories, journalEntry.Categories);
				// Any message class the caller set is replaced, so every stored journal row
				// carries this fixed value.
				journalEntry.MessageClass = "IPM.Journal"; //Implied by the Journal
				Source.SetOptionalParameter(addCommand, (int)AddParameters.MessageClass, journalEntry.MessageClass);
				Source.IncrementUsedTables(1);
				addCommand.ExecuteNonQuery();

				// Get the new ID from the database.
				if (getIdCommand == null)
					createGetIdCommand();

				// The insert hands back no key, so the new ID is taken as the largest ID among
				// rows with the same owner, folder and name; the insert and this query both run
				// under the lock taken above.
				getIdCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Owner, journalEntry.OwnerId);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Folder, journalEntry.Folder);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.Name, journalEntry.Name);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerIsNull, journalEntry.OwnerId);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.FolderIsNull, journalEntry.Folder);
				Source.IncrementUsedTables(1);
				// Example: with OwnerId 5, the first owner test passes rows with Owner 5 or null,
				// and the later test demands Owner is not null, leaving only Owner 5; with OwnerId
				// null, "? is null" holds and only null-owner rows match.
				journalEntry.Id = (int)getIdCommand.ExecuteScalar();

				// Notes are saved only after the ID is known, since each note is stamped with this
				// entry's new Id.
				updateJournalEntryNotes(journalEntry);

				// Update folder cached item update date
				if (journalEntry.Folder != null)
				{
					// Records the insert time as the folder's last item update; entries without a
					// folder skip this.
					folderProvider.Source = Source;
					folderProvider.SetLastItemUpdate(
						(int)journalEntry.Folder, 
						now);
				}
			}
		}

		public override void Delete(WgsJournalEntry journalEntry)
		{
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				if (deleteCommand == null)
					createDeleteCommand();

				// Delete notes associated to this journalEntry
				deleteJournalEntryNotes(journalEntry);

				// The entry's notes were already removed by its Id; the journal row itself is
				// deleted last.
				deleteCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, journalEntry.Id);
				Source.IncrementUsedTables(1);
				deleteCommand.ExecuteNonQuery();
                
                // Update folder cached item update date
                if (journalEntry.Folder != null)
                {
                    // The folder stamp uses the time of the delete, computed the same way as in
                    // Add.
                    folderProvider.Source = Source;
                    DateTime now = DateTime.Now;
                    if (now.IsDaylightSavingTime())
                        now = now.ToUniversalTime().AddHours(1);
                    else
                        now = now.ToUniversalTime();

                    folderProvider.SetLastItemUpdate(
                        (int)journalEntry.Folder, 
                        now);
                }
			}
		}

        public override void Delete(int id)
		{
			// The full entry is loaded first so that Delete has its Id for the notes and its
			// Folder for the stamp.
			WgsJournalEntry journalEntry = GetItem(id);
			Delete(journalEntry);
		}

		public override void DeleteAll(int folderId)
		{
            // The lock is taken explicitly and released in the finally block, which has the same
            // effect as the using blocks elsewhere.
            TimedLock tl = TimedLock.Lock(Source.Connection);
            try
            {
                if (deleteAllCommand == null)
                    createDeleteAllCommand();

                // Delete notes associated to journalEntries
                WgsJournalEntryCollection journalEntries = GetItems(folderId);
                // Every entry of the folder is read only so its notes can be deleted one entry at
                // a time, because the single delete below removes journal rows by folder and does
                // not touch notes.
                foreach (WgsJournalEntry journalEntry in journalEntries)
                {
                    deleteJournalEntryNotes(journalEntry);
                }

                deleteAllCommand.Connection = Source.Connection;
                // Position 0 of DeleteParameters matches the lone Folder placeholder of the
                // delete-all statement.
                Source.SetRequiredParameter(deleteAllCommand, (int)DeleteParameters.Id, folderId);
                Source.IncrementUsedTables(1);
                deleteAllCommand.ExecuteNonQuery();

                // The folder is stamped even when it held no entries.
                folderProvider.Source = Source;
                DateTime now = DateTime.Now;
                if (now.IsDaylightSavingTime())
                    now = now.ToUniversalTime().AddHours(1);
                else
                    now = now.ToUniversalTime();

                folderProvider.SetLastItemUpdate(
                    folderId, 
                    now);
            }
            finally
            {
                tl.Dispose();
            }
        }

		public override bool Exists(int id)
		{
			int? notesId;          
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				if (existsCommand == null)
					createExistsCommand();

				existsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);
				Source.IncrementUsedTables(1);
				// ExecuteScalar gives null when no row matches, and the nullable cast keeps it
				// null; a match gives the row's ID, so existence is simply a non-null result.
				notesId = (int?)existsCommand.ExecuteScalar();
			}
			return notesId != null;
		}

		public override void Update(WgsJournalEntry journalEntry)
		{
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				// An Id of 0 marks an entry that was never stored, so it is inserted instead; Add
				// then takes the lock on the same connection again while this one is held.
				if (journalEntry.Id == 0)
				{
					Add(journalEntry);
					return;
				}

				if (updateCommand == null)
					createUpdateCommand();

				DateTime now = DateTime.Now;
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();

				// Unlike Add, notes are saved before the row update, which works because the Id is
				// already known.
				updateJournalEntryNotes(journalEntry);

				updateCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, journalEntry.Name);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Owner, journalEntry.OwnerId);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Folder, journalEntry.Folder);
				journalEntry.Modified = now;
				Source.SetOptionalParameter(
					updateCommand, 
					(int)UpdateParameters.Modified, 
					journalEntry.Modified);
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Private, journalEntry.Private);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Categories, journalEntry.Categories);
				journalEntry.MessageClass = "IPM.Journal"; //Implied by the Journal
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MessageClass, journalEntry.MessageClass);
				// The Id fills the where clause, so only this entry's row changes; Created is not
				// part of the update and keeps its stored value.
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, journalEntry.Id);
				Source.IncrementUsedTables(1);
				updateCommand.ExecuteNonQuery();

				// Update folder cached item update date
				if (journalEntry.Folder != null)
				{
					folderProvider.Source = Source;
					folderProvider.SetLastItemUpdate(
						(int)journalEntry.Folder, 
						now);
				}
			}
		}

		public override WgsJournalEntry GetItem(int id)
		{
			WgsJournalEntry journalEntry = new WgsJournalEntry();
			GetItem(id, journalEntry);
			return journalEntry;
		}

		/// <summary>
		/// Fills a caller-supplied entry; if no row has this id, the entry keeps whatever values it
		/// already had.
		/// </summary>
		public override void GetItem(int id, WgsJournalEntry journalEntry)
		{
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				if (getJournalEntryCommand == null)
					createGetJournalEntryCommand();

				getJournalEntryCommand.Connection = Source.Connection;
				// The id is written straight into the single parameter instead of going through
				// the Source helpers.
				getJournalEntryCommand.Parameters[(int)GetJournalEntryParameters.Id].Value = id;
				Source.IncrementUsedTables(1);
				OdbcDataReader reader = getJournalEntryCommand.ExecuteReader();
                try
                {
				    // At most one row can match the ID, so only the first row is read.
				    if (reader.Read())
					    readJournalEntry(reader, journalEntry);
                }
			    finally
			    {
				    if (reader != null)
					{
					    reader.Dispose();
					}
			    }
			}
		}

		public override WgsJournalEntryCollection GetItems(int folderId)
		{
			WgsJournalEntryCollection journalEntries = new WgsJournalEntryCollection();
			GetItems(folderId, journalEntries);
			return journalEntries;
		}

		public override WgsJournalEntryCollection GetModifiedItems(int folderId, System.DateTime rangeStart)
		{
			throw(new Exception("The method or operation is not implemented."));
		}

		public override WgsJournalEntryCollection GetItemsByDate(int folderId, System.DateTime rangeStart, System.DateTime rangeEnd)
		{
			throw(new Exception("The method or operation is not implemented."));
		}

		public override void GetItems(int folderId, WgsJournalEntryCollection journalEntries)
		{
            using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				if (getJournalEntriesCommand == null)
					createGetJournalEntriesCommand();

				getJournalEntriesCommand.Connection = Source.Connection;
				// Index 0 is the lone Folder placeholder; each row becomes a new entry appended to
				// the caller's collection, which is not cleared first.
				getJournalEntriesCommand.Parameters[0].Value = folderId;
				Source.IncrementUsedTables(1);
				OdbcDataReader reader = getJournalEntriesCommand.ExecuteReader();
				WgsJournalEntry journalEntry;
                try
                {
				    while (reader.Read())
				    {
					    journalEntry = new WgsJournalEntry();
					    readJournalEntry(reader, journalEntry);
					    journalEntries.Add(journalEntry);
				    }
                }
			    finally
			    {
				    if (reader != null)
					{
					    reader.Dispose();
					}
			    }
			}
		}

		public override void GetModifiedItems(int folderId, System.DateTime rangeStart, WgsJournalEntryCollection journalEntries)
		{
			throw(new Exception("The method or operation is not implemented."));
		}

		public override void GetItemsByDate(int folderId, System.DateTime rangeStart, System.DateTime rangeEnd, WgsJournalEntryCollection journalEntries)
		{
			throw(new Exception("The method or operation is not implemented."));
		}

		public override int GetItemCount(int folderId)
		{     
			throw(new Exception("The method or operation is not implemented."));
		}

		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			throw(new Exception("The method or operation is not implemented."));
		}

        #region Command instance generating methods
        /// <summary>
		/// Creates an instance of the Add coommand.
		/// </summary>
		void createAddCommand()
		{
			// The placeholder order must match AddParameters, since parameters are bound by
			// position.
			addCommand = new OdbcCommand("insert into Journal ([Name], Owner, Folder, Created, Modified, "
											+ "Private, Categories, MessageClass) values "
											+ "(?, ?, ?, ?, ?, ?, ?, ?)");
			addCommand.Parameters.Add(
				AddParameters.Name.ToString(),
				OdbcType.NVarChar);
			addCommand.Parameters.Add(
				AddParameters.Owner.ToString(),
				OdbcType.Int);
			addCommand.Parameters.Add(
				AddParameters.Folder.ToString(), 
				OdbcType.Int);
			addCommand.Parameters.Add(
				AddParameters.Created.ToString(),
				OdbcType.DateTime);
			addCommand.Parameters.Add(
				AddParameters.Modified.ToString(),
				OdbcType.DateTime);
			addCommand.Parameters.Add(
				AddParameters.Private.ToString(),
				OdbcType.Bit);
			addCommand.Parameters.Add(
				AddParameters.Categories.ToString(),
				OdbcType.NVarChar);
			addCommand.Parameters.Add(
				AddParameters.MessageClass.ToString(),
				OdbcType.NVarChar);
		}

		/// <summary>
		/// Creates an instance of the Delete command.
		/// </summary>
		void createDeleteCommand()
		{
			// Removes a single row by its ID; notes are handled separately by the caller.
			deleteCommand = new OdbcCommand(
				"delete from Journal where (ID = ?)");
			deleteCommand.Parameters.Add(
				"ID",
				OdbcType.Int);
		}
		
		void createDeleteAllCommand()
		{
			// Removes every journal row in one folder; its one parameter is bound through
			// DeleteParameters.Id.
			deleteAllCommand = new OdbcCommand(
				"delete from Journal where (Folder = ?)");
			deleteAllCommand.Parameters.Add(
				"Folder",
				OdbcType.Int);
		}

		/// <summary>
		/// Creates an instance of the Exists command.
		/// </summary>
		void createExistsCommand()
		{
			// Selects the ID back only to test for a matching row; a missing row gives a null
			// scalar.
			existsCommand = new OdbcCommand(
				"select [ID] "
                + "from Journal "
                + "where ([ID] = ?)");
			Source.AddParameter(
				existsCommand,
				"ID", 
				OdbcType.Int);
		}

		/// <summary>
		/// Creates an instance of the GetId command.
		/// </summary>
		void createGetIdCommand()
		{
			// Returns the highest matching ID, so when several rows share owner, folder and name,
			// the most recent insert is picked; the last two placeholders carry the same values as
			// the first two and only test whether those values are null.
			getIdCommand = new OdbcCommand(
				"select max([ID]) from Journal "
					+ "where ((Owner = ? or Owner is null) and (Folder = ? or Folder is null) and Name = ? "
					+ "and (Owner is not null or ? is null) and (Folder is not null or ? is null))");
			getIdCommand.Parameters.Add(
				GetIdParameters.Owner.ToString(),
				OdbcType.Int);
			getIdCommand.Parameters.Add(
				GetIdParameters.Folder.ToString(),
				OdbcType.Int);
			getIdCommand.Parameters.Add(
				GetIdParameters.Name.ToString(),
				OdbcType.NVarChar);
			getIdCommand.Parameters.Add(
				GetIdParameters.OwnerIsNull.ToString(),
				OdbcType.Int);
			getIdCommand.Parameters.Add(
				GetIdParameters.FolderIsNull.ToString(),
				OdbcType.Int);
		}

		/// <summary>
		/// Creates an instance of the Update command.
		/// </summary>
		void createUpdateCommand()
		{
			// The seven set placeholders precede the ID placeholder, matching UpdateParameters.
			updateCommand = new OdbcCommand("update Journal set Name = ?, Owner = ?, Folder = ?, "
											+ "Modified = ?, Private = ?, Categories = ?, "
											+ "MessageClass = ? "
											+ "where ([ID] = ? )");
			updateCommand.Parameters.Add(
				UpdateParameters.Name.ToString(),
				OdbcType.NVarChar);
			updateCommand.Parameters.Add(
				UpdateParameters.Owner.ToString(),
				OdbcType.Int);
			updateCommand.Parameters.Add(
				UpdateParameters.Folder.ToString(), 
				OdbcType.Int);
			updateCommand.Parameters.Add(
				UpdateParameters.Modified.ToString(),
				OdbcType.DateTime);
			updateCommand.Parameters.Add(
				UpdateParameters.Private.ToString(),
				OdbcType.Bit);
			updateCommand.Parameters.Add(
				UpdateParameters.Categories.ToString(),
				OdbcType.NVarChar);
			updateCommand.Parameters.Add(
				UpdateParameters.MessageClass.ToString(),
				OdbcType.NVarChar);
			updateCommand.Parameters.Add(
				"ID",
				OdbcType.Int);
		}

		/// <summary>
		/// Creates an instance of the GetJournalEntry command.
		/// </summary>
		void createGetJournalEntryCommand()
		{
			// The column order here defines the JournalField ordinals.
			getJournalEntryCommand = new OdbcCommand("select Id, Name, Owner, "
				+ "Folder, Created, Modified, Private, Categories, MessageClass from Journal "
				+ "where ([ID] = ?)");
			getJournalEntryCommand.Parameters.Add("ID", 
				OdbcType.Int);
		}

		/// <summary>
		/// Creates an instance of the GetJournalEntries command.
		/// </summary>
		void createGetJournalEntriesCommand()
		{
			// Uses the same column list as the single-entry query so that readJournalEntry serves
			// both.
			getJournalEntriesCommand = new OdbcCommand("select Id, Name, Owner, "
				+ "Folder, Created, Modified, Private, Categories, MessageClass from Journal "
				+ "where (Folder = ?)");
			getJournalEntriesCommand.Parameters.Add("Folder", 
				OdbcType.Int);
		}
        #endregion

        #region Private data encapsulation methods
        /// <summary>
        /// Name, Categories and MessageClass keep their previous values when their column is null,
        /// while Owner, Folder, Created and Modified are reset to null; Private is read without a
        /// null check. Notes are then loaded by the entry's Id and the table name Journal.
        /// </summary>
        private void readJournalEntry(OdbcDataReader reader, WgsJournalEntry journalEntry)
		{
			journalEntry.Id = reader.GetInt32((int)JournalField.Id);
			if (!reader.IsDBNull((int)JournalField.Name))
				journalEntry.Name = reader.GetString((int)JournalField.Name);
			if (!reader.IsDBNull((int)JournalField.Owner))
				journalEntry.OwnerId = reader.GetInt32((int)JournalField.Owner);
			else
				journalEntry.OwnerId = null;
			if (!reader.IsDBNull((int)JournalField.Folder))
				journalEntry.Folder = reader.GetInt32((int)JournalField.Folder);
			else
				journalEntry.Folder = null;
			if (!reader.IsDBNull((int)JournalField.Created))
				journalEntry.Created = reader.GetDateTime((int)JournalField.Created);
			else
				journalEntry.Created = null;
			if (!reader.IsDBNull((int)JournalField.Modified))
				journalEntry.Modified = reader.GetDateTime((int)JournalField.Modified);
			else
				journalEntry.Modified = null;
			journalEntry.Private = reader.GetBoolean((int)JournalField.Private);
			if (!reader.IsDBNull((int)JournalField.Categories))
				journalEntry.Categories = reader.GetString((int)JournalField.Categories);
			if (!reader.IsDBNull((int)JournalField.MessageClass))
				journalEntry.MessageClass = reader.GetString((int)JournalField.MessageClass);
			noteProvider.Source = Source;
			noteProvider.GetItems(journalEntry.Id, "Journal", journalEntry.Notes);
		}

		private void updateJournalEntryNotes(WgsJournalEntry journalEntry)
		{
			// Update notes
			noteProvider.Source = Source;
			// Notes the caller removed from the collection are deleted from storage by their IDs
			// first.
			foreach (WgsNote note in journalEntry.Notes.DeletedItems)
			{
				noteProvider.Delete(note.Id);
			}

			// The deleted list is cleared after the deletes so a later save does not delete the
			// same notes again.
			journalEntry.Notes.ClearDeletedItems();
			foreach (WgsNote note in journalEntry.Notes)
			{
				// Each remaining note is tied to this entry through its Id and the table name
				// before being saved.
				note.OwnerId = journalEntry.Id;
				note.OwnerTable = "Journal";
				noteProvider.Update(note);
			}
		}

		private void deleteJournalEntryNotes(WgsJournalEntry journalEntry)
		{
			// Delete notes
			noteProvider.Source = Source;

			// Removes all notes owned by this entry's Id in the Journal table with one call.
			noteProvider.DeleteAll(journalEntry.Id, "Journal");
		}
        #endregion
    }
}
