/*
 * Stores and reads notes in the Notes table through ODBC, each note tied to an owner row by
 * OwnerTable and OwnerId. Every public operation runs inside TimedLock.Lock on the connection held
 * by Source. It creates its parameterised command on first use and caches it in a field, then
 * points it at Source.Connection and binds values by position through Source. It calls
 * IncrementUsedTables(1) and executes the command. Add inserts a row and then reads the new ID
 * back with a second query, Update turns into Add for unsaved notes, and both read paths fill
 * WgsNote objects through readNote.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	using System.Data;
	using System.Data.Odbc;
	using Priveren.Messaging.WorkgroupShare;

	public class WgsAccessNoteProvider : WgsNoteProvider
	{
		/// <summary>
		/// Supplies the connection, the parameter helpers and the usage counter for every command.
		/// The parameterless constructor leaves it null, so Source must be assigned before any
		/// operation, or the first access to Source.Connection throws NullReferenceException.
		/// </summary>
		private WgsAccessProviderSource source;

		/// <summary>
		/// Each command is built lazily by its create method and reused on later calls. Its
		/// parameter list persists between calls, so every call rebinds all of the values it needs.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getNoteCommand;
		private OdbcCommand getNotesCommand;
		private OdbcCommand updateCommand;

		/// <summary>
		/// Positions of the placeholders in the insert statement. ODBC binds '?' markers by
		/// position, so this order must match both the column list and the AddParameter calls in
		/// createAddCommand.
		/// </summary>
		private enum AddParameters
		{
			Text,
			Format,
			Encoding,
			Charset,
			OwnerTable,
			OwnerId,
			BodyType,
		}

		/// <summary>
		/// Shared by Delete and DeleteAll. Delete binds only position 0, with the note ID, while
		/// DeleteAll binds position 0 with the owner ID and position 1 with the owner table.
		/// </summary>
		private enum DeleteParameters
		{
			Id,
			OwnerTable,
		}

		private enum ExistsParameters
		{
			Id,
		}

		/// <summary>
		/// Each owner value appears twice in the ID lookup, once for the equality test and once for
		/// the 'is null' test, so two values need four positions.
		/// </summary>
		private enum GetIdParameters
		{
			OwnerTable,
			OwnerTableCheck,
			OwnerId,
			OwnerIdCheck,
		}

		/// <summary>
		/// Also used by GetItems, where position 0 carries the owner ID and position 1 the owner
		/// table.
		/// </summary>
		private enum GetNoteParameters
		{
			Id,
			OwnerTable,
		}

		/// <summary>
		/// Column ordinals of the select lists in createGetNoteCommand and createGetNotesCommand.
		/// readNote reads by these numbers, so reordering either the enum or the select list shifts
		/// every field.
		/// </summary>
		private enum NoteField
		{
			Id,
			Text,
			Format,
			Encoding,
			Charset,
			OwnerTable,
			OwnerId,
			BodyType,
		}

		/// <summary>
		/// Matches the update statement: the seven set columns come first, then the ID from the
		/// where clause.
		/// </summary>
		private enum UpdateParameters
		{
			Text,
			Format,
			Encoding,
			Charset,
			OwnerTable,
			OwnerId,
			BodyType,
			Id,
		}

		public WgsAccessNoteProvider()
		{
		}

		public WgsAccessNoteProvider(WgsAccessProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		public WgsAccessProviderSource Source
		{
			get { return this.source; }
			set { this.source = value; }
		}

		/// <summary>
		/// The insert and the ID lookup sit inside one TimedLock.Lock scope on the shared
		/// connection, the same object that every operation here locks.
		/// </summary>
		public override void Add(WgsNote note)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.addCommand == null)
				{
					this.createAddCommand();
				}
				// Changes the caller's object: a note added with BodyType null is stored, and left
				// in memory, with BodyType 0.
				if (!note.BodyType.HasValue)
				{
					note.BodyType = (short)0;
				}

				// Reassigned on every call so the cached command uses whatever connection Source
				// holds now, not the one that was current when the command was built.
				this.addCommand.Connection = this.Source.Connection;

				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Text, note.Text);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Format, note.Format);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Encoding, note.Encoding);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Charset, note.CharacterSet);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.OwnerTable, note.OwnerTable);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.OwnerId, note.OwnerId);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.BodyType, note.BodyType);

				this.Source.IncrementUsedTables(1);

				this.addCommand.ExecuteNonQuery();

				// Get ID

				if (this.getIdCommand == null)
				{
					this.createGetIdCommand();
				}

				this.getIdCommand.Connection = this.Source.Connection;

				// The insert does not return the new ID, so it is looked up as the largest ID
				// whose owner matches, with each owner value bound twice for the null-aware
				// comparison. Example: OwnerTable "Contacts" with OwnerId null binds ("Contacts",
				// "Contacts", null, null) and matches rows with that table and a null OwnerID.
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerTable, note.OwnerTable);
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerTableCheck, note.OwnerTable);
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerId, note.OwnerId);
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerIdCheck, note.OwnerId);

				this.Source.IncrementUsedTables(1);

				// ExecuteScalar returns the boxed max(ID). The (int) cast relies on the row just
				// inserted matching the filter.
				note.Id = (int)this.getIdCommand.ExecuteScalar();
			}
		}

		public override void Delete(WgsNote note)
		{
			this.Delete(note.Id);
		}

		/// <summary>
		/// Deletes the one row with this ID; an ID with no row deletes nothing and raises no error.
		/// </summary>
		public override void Delete(int id)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.deleteCommand == null)
				{
					this.createDeleteCommand();
				}

				this.deleteCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.deleteCommand, (int)DeleteParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				this.deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes every note whose owner ID and owner table both equal the given values.
		/// </summary>
		public override void DeleteAll(int ownerId, string ownerTable)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.deleteAllCommand == null)
				{
					this.createDeleteAllCommand();
				}

				this.deleteAllCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.deleteAllCommand, (int)DeleteParameters.Id, ownerId);
				this.Source.SetRequiredParameter(this.deleteAllCommand, (int)DeleteParameters.OwnerTable, ownerTable);

				this.Source.IncrementUsedTables(1);

				this.deleteAllCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// ExecuteScalar yields the first matching ID, or null when no row matches, so a non-null
		/// result means the note exists.
		/// </summary>
		public override bool Exists(int id)
		{
			int? index;

			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.existsCommand == null)
				{
					this.createExistsCommand();
				}

				this.existsCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.existsCommand, (int)ExistsParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				index = (int?)this.existsCommand.ExecuteScalar();
			}

			return index != null;
		}

		/// <summary>
		/// A note with Id 0 counts as never stored and is inserted through Add, which also sets its
		/// Id. Add is entered while this method's lock scope is still open.
		/// </summary>
		public override void Update(WgsNote note)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (note.Id == 0)
				{
					this.Add(note);
					return;
				}

				if (this.updateCommand == null)
				{
					this.createUpdateCommand();
				}

				this.updateCommand.Connection = this.Source.Connection;

				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Text, note.Text);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Format, note.Format);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Encoding, note.Encoding);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Charset, note.CharacterSet);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.OwnerTable, note.OwnerTable);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.OwnerId, note.OwnerId);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.BodyType, note.BodyType);
				// Only the ID is a required binding. Every column in the set list, OwnerTable and
				// OwnerId included, is overwritten from the note's current values.
				this.Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.Id, note.Id);

				this.Source.IncrementUsedTables(1);

				this.updateCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// If no row has this ID, the new WgsNote is returned with its default values untouched.
		/// </summary>
		public override WgsNote GetItem(int id)
		{
			var note = new WgsNote();
			this.GetItem(id, note);
			return note;
		}

		public override void GetItem(int id, WgsNote note)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.getNoteCommand == null)
				{
					this.createGetNoteCommand();
				}

				this.getNoteCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.getNoteCommand, (int)GetNoteParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = this.getNoteCommand.ExecuteReader())
				{
					// Only the first row is read. When none is found, the supplied note is left
					// unchanged.
					if (reader.Read())
					{
						this.readNote(reader, note);
					}
				}
			}
		}

		public override WgsNoteCollection GetItems(int ownerId, string ownerTable)
		{
			WgsNoteCollection notes = new WgsNoteCollection();
			this.GetItems(ownerId, ownerTable, notes);
			return notes;
		}

		/// <summary>
		/// Appends to the supplied collection without clearing it, so items already in it stay, and
		/// repeated calls add the same notes again.
		/// </summary>
		public override void GetItems(int ownerId, string ownerTable, WgsNoteCollection notes)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.getNotesCommand == null)
				{
					this.createGetNotesCommand();
				}

				this.getNotesCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.getNotesCommand, (int)GetNoteParameters.Id, ownerId);
				this.Source.SetRequiredParameter(this.getNotesCommand, (int)GetNoteParameters.OwnerTable, ownerTable);

				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = this.getNotesCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						var note = new WgsNote();
						this.readNote(reader, note);
						notes.Add(note);
					}
				}
			}
		}

		/// <summary>
		/// Builds the insert with seven positional markers and registers one typed parameter per
		/// marker in AddParameters order. Text uses NText, the long Unicode text type.
		/// </summary>
		private void createAddCommand()
		{
			this.addCommand = new OdbcCommand("insert into Notes ([Text], Format, Encoding, Charset, OwnerTable, OwnerID, BodyType) values (?, ?, ?, ?, ?, ?, ?)");

			this.Source.AddParameter(this.addCommand, "Text", OdbcType.NText);
			this.Source.AddParameter(this.addCommand, "Format", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "Encoding", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "Charset", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.addCommand, "BodyType", OdbcType.SmallInt);
		}

		private void createDeleteCommand()
		{
			this.deleteCommand = new OdbcCommand("delete from Notes where (ID = ?)");

			this.Source.AddParameter(this.deleteCommand, "ID", OdbcType.Int);
		}

		private void createDeleteAllCommand()
		{
			this.deleteAllCommand = new OdbcCommand("delete from Notes where (OwnerID = ? and OwnerTable = ?)");

			this.Source.AddParameter(this.deleteAllCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.deleteAllCommand, "OwnerTable", OdbcType.NVarChar);
		}

		private void createExistsCommand()
		{
			this.existsCommand = new OdbcCommand("select [ID] from Notes where ([ID] = ?)");

			this.Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
		}

		private void createGetIdCommand()
		{
			// The form 'X = ? or (X is null and ? is null)' matches equal values and also a null
			// parameter against a null column, which plain '=' would miss because null = null is
			// not true in SQL.
			this.getIdCommand = new OdbcCommand("select max([ID]) from Notes where ((OwnerTable = ? or (OwnerTable is null and ? is null)) " +
				"and (OwnerID = ? or (OwnerID is null and ? is null)))");

			this.Source.AddParameter(this.getIdCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.getIdCommand, "OwnerTableCheck", OdbcType.NVarChar);
			this.Source.AddParameter(this.getIdCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.getIdCommand, "OwnerIDCheck", OdbcType.Int);
		}

		private void createUpdateCommand()
		{
			this.updateCommand = new OdbcCommand("update Notes set [Text] = ?, Format = ?, Encoding = ?, Charset = ?, OwnerTable = ?, OwnerID = ?, BodyType = ? where ([ID] = ? )");

			this.Source.AddParameter(this.updateCommand, "Text", OdbcType.NText);
			this.Source.AddParameter(this.updateCommand, "Format", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "Encoding", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "Charset", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.updateCommand, "BodyType", OdbcType.SmallInt);
			this.Source.AddParameter(this.updateCommand, "ID", OdbcType.Int);
		}

		private void createGetNoteCommand()
		{
			this.getNoteCommand = new OdbcCommand("select Id, Text, Format, Encoding, Charset, OwnerTable, OwnerId, BodyType from Notes where ([ID] = ?)");

			this.Source.AddParameter(this.getNoteCommand, "ID", OdbcType.Int);
		}

		private void createGetNotesCommand()
		{
			this.getNotesCommand = new OdbcCommand("select Id, Text, Format, Encoding, Charset, OwnerTable, OwnerId, BodyType from Notes where (OwnerID = ? and OwnerTable= ?)");

			this.Source.AddParameter(this.getNotesCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.getNotesCommand, "OwnerTable", OdbcType.NVarChar);
		}

		/// <summary>
		/// Fills an existing note from the reader's current row. Text, Format, Encoding, Charset
		/// and OwnerTable are assigned only when the column is not null, so a reused note keeps its
		/// old values for null columns. OwnerId and BodyType, by contrast, are set to null
		/// explicitly.
		/// </summary>
		private void readNote(OdbcDataReader reader, WgsNote note)
		{
			note.Id = reader.GetInt32((int)NoteField.Id);

			if (!reader.IsDBNull((int)NoteField.Text))
			{
				note.Text = reader.GetString((int)NoteField.Text);
			}

			if (!reader.IsDBNull((int)NoteField.Format))
			{
				note.Format = reader.GetString((int)NoteField.Format);
			}

			if (!reader.IsDBNull((int)NoteField.Encoding))
			{
				note.Encoding = reader.GetString((int)NoteField.Encoding);
			}

			if (!reader.IsDBNull((int)NoteField.Charset))
			{
				note.CharacterSet = reader.GetString((int)NoteField.Charset);
			}

			if (!reader.IsDBNull((int)NoteField.OwnerTable))
			{
				note.OwnerTable = reader.GetString((int)NoteField.OwnerTable);
			}

			if (!reader.IsDBNull((int)NoteField.OwnerId))
			{
				note.OwnerId = reader.GetInt32((int)NoteField.OwnerId);
			}
			else
			{
				note.OwnerId = null;
			}

			if (!reader.IsDBNull((int)NoteField.BodyType))
			{
				note.BodyType = reader.GetInt16((int)NoteField.BodyType);
			}
			else
			{
				note.BodyType = null;
			}
		}
	}
}
