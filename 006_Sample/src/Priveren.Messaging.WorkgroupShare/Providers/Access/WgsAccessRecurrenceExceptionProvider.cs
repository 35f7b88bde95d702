/*
 * Stores and loads recurrence exceptions in the RecurrenceExceptions table through ODBC, and keeps
 * each exception's notes in step through a WgsAccessNoteProvider. Each implemented operation first
 * locks the source's connection. It builds its parameterised command on first use and caches it in
 * a field, attaches the current connection, fills the positional parameters by index from a
 * private enum, and runs the command. Add inserts a row and then reads back its ID with a matching
 * query, so the notes can be tied to that ID. Update falls back to Add for an item with Id 0.
 * Deletes remove notes before rows, and reads load notes only after the row reader is disposed.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Source must be assigned before any operation is called, because every method reads
	/// Source.Connection and builds parameters through Source. The parameterless constructor leaves
	/// it null.
	/// </summary>
	public class WgsAccessRecurrenceExceptionProvider : WgsRecurrenceExceptionProvider
	{
		/// <summary>
		/// Positions of the insert command's parameters. ODBC binds the ? placeholders by position,
		/// so this order must match both the column list in createAddCommand's SQL and the order in
		/// which createAddCommand adds the parameters.
		/// </summary>
		private enum AddParameters
		{
			Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus
		}

		private enum DeleteParameters
		{
			Id
		}

		private enum ExistsParameters
		{
			Id
		}

		/// <summary>
		/// Recurrence and OriginalStart each appear twice because the lookup query tests them once
		/// with = and once with is null. Both slots of a pair receive the same value.
		/// </summary>
		private enum GetIdParameters
		{
			Recurrence, RecurrenceIsNull, Deleted, OriginalStart, OriginalStartIsNull, AllDay, Reminder
		}

		private enum GetRecurrenceParameters
		{
			Id
		}

		/// <summary>
		/// Column ordinals of the select lists in createGetRecurrenceCommand and
		/// createGetRecurrencesCommand. readRecurrenceException reads columns by these numbers, so
		/// a change to either select list must be mirrored here.
		/// </summary>
		private enum RecurrenceField
		{
			Id, Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus
		}

		/// <summary>
		/// Id comes last because it fills the where clause, which follows the eleven set
		/// placeholders in createUpdateCommand's SQL.
		/// </summary>
		private enum UpdateParameters
		{
			Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus, Id
		}

		/// <summary>
		/// Shared by every note operation in this class. Each helper assigns its Source from this
		/// provider's Source before use.
		/// </summary>
		private WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();

		/// <summary>
		/// Each command is created lazily under the connection lock and without a connection. It is
		/// then reused for the provider's lifetime, with only its parameter values and connection
		/// changed per call.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getRecurrenceCommand;
		private OdbcCommand getRecurrencesCommand;
		private OdbcCommand updateCommand;
		private WgsAccessProviderSource source;

		public WgsAccessRecurrenceExceptionProvider() {}

		public WgsAccessRecurrenceExceptionProvider(WgsAccessProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		public WgsAccessProviderSource Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}

		/// <summary>
		/// Inserts the row, recovers its database-assigned ID into recurrenceException.Id, and then
		/// saves the notes. The notes must come after the ID lookup, because
		/// updateRecurrenceExceptionNotes copies that ID into each note's OwnerId.
		/// </summary>
		public override void Add(WgsRecurrenceException recurrenceException)
		{
			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (addCommand == null)
				{
					createAddCommand();
				}

				// Commands are created without a connection, so each call attaches the source's
				// current connection before executing.
				addCommand.Connection = Source.Connection;
                Source.SetOptionalParameter<int?>(addCommand, (int)AddParameters.Recurrence, recurrenceException.Recurrence);
				Source.SetRequiredParameter<bool>(addCommand, (int)AddParameters.Deleted, recurrenceException.Deleted);
                Source.SetOptionalParameter<DateTime?>(addCommand, (int)AddParameters.OriginalStart, recurrenceException.OriginalStart);
				Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Name, recurrenceException.Name);
                Source.SetOptionalParameter<DateTime?>(addCommand, (int)AddParameters.Start, recurrenceException.Start);
                Source.SetOptionalParameter<int?>(addCommand, (int)AddParameters.Duration, recurrenceException.Duration);
				Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Location, recurrenceException.Location);
				Source.SetRequiredParameter<bool>(addCommand, (int)AddParameters.AllDay, recurrenceException.AllDayEvent);
				Source.SetRequiredParameter<bool>(addCommand, (int)AddParameters.Reminder, recurrenceException.Reminder);
                Source.SetOptionalParameter<int?>(addCommand, (int)AddParameters.RemindTime, recurrenceException.RemindTime);
                Source.SetOptionalParameter<int?>(addCommand, (int)AddParameters.BusyStatus, recurrenceException.BusyStatus);
				Source.IncrementUsedTables(1);
				addCommand.ExecuteNonQuery();

				if (getIdCommand == null)
					createGetIdCommand();

				getIdCommand.Connection = Source.Connection;
                Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.Recurrence, recurrenceException.Recurrence);
                // The same value fills the is-null slot. With a null Recurrence, '(Recurrence is
                // null and ? is null)' matches rows whose Recurrence is null, which '=' alone
                // never would. With Recurrence 5, only 'Recurrence = 5' can hold.
                Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.RecurrenceIsNull, recurrenceException.Recurrence);
                Source.SetRequiredParameter<bool>(getIdCommand, (int)GetIdParameters.Deleted, recurrenceException.Deleted);
                Source.SetOptionalParameter<DateTime?>(getIdCommand, (int)GetIdParameters.OriginalStart, recurrenceException.OriginalStart);
                Source.SetOptionalParameter<DateTime?>(getIdCommand, (int)GetIdParameters.OriginalStartIsNull, recurrenceException.OriginalStart);
                Source.SetRequiredParameter<bool>(getIdCommand, (int)GetIdParameters.AllDay, recurrenceException.AllDayEvent);
				Source.SetRequiredParameter<bool>(getIdCommand, (int)GetIdParameters.Reminder, recurrenceException.Reminder);
				Source.IncrementUsedTables(1);
				// max([ID]) yields the highest ID among rows that match these seven fields, a set
				// that includes the row just inserted. ExecuteScalar's single value is then
				// unboxed to int.
				recurrenceException.Id = (int) getIdCommand.ExecuteScalar();

				updateRecurrenceExceptionNotes(recurrenceException);
			}
		}

		public override void Delete(WgsRecurrenceException recurrenceException)
		{
			Delete(recurrenceException.Id);
		}

		/// <summary>
		/// Deletes the exception's notes before its row, both inside the same lock. A missing ID
		/// simply deletes nothing.
		/// </summary>
		public override void Delete(int id)
		{
			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (deleteCommand == null)
				{
					createDeleteCommand();
				}

				deleteRecurrenceExceptionNotes(id);

				deleteCommand.Connection = Source.Connection;
				Source.SetRequiredParameter<int>(deleteCommand, (int) DeleteParameters.Id, id);
				Source.IncrementUsedTables(1);
				deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Takes the ID of the owning recurrence, not an exception ID, and removes every exception
		/// row whose Recurrence column equals it.
		/// </summary>
		public override void DeleteAll(int recurrenceId)
		{
            using (TimedLock l = TimedLock.Lock(Source.Connection))
            {
                if (deleteAllCommand == null)
                    createDeleteAllCommand();

                // Recurrence exceptions are stored in their own table joined by the RecurrenceId.
                // This requires obtaining the exceptions and deleting the notes independent of the
                // exceptions.

                WgsRecurrenceExceptionCollection recurrenceExceptions = this.GetItems(recurrenceId);

                foreach (WgsRecurrenceException recurrenceException in recurrenceExceptions)
                {
                    noteProvider.DeleteAll(recurrenceException.Id, "RecurrenceExceptions");
                }

                deleteAllCommand.Connection = Source.Connection;
                // DeleteParameters.Id is ordinal 0, which is the delete-all command's single
                // Recurrence parameter.
                Source.SetRequiredParameter<int>(deleteAllCommand, (int)DeleteParameters.Id, recurrenceId);
                Source.IncrementUsedTables(1);
                deleteAllCommand.ExecuteNonQuery();
            }
		}

		public override bool Exists(int id)
		{ 
			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (existsCommand == null)
				{
					createExistsCommand();
				}

				existsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter<int>(existsCommand, (int) ExistsParameters.Id, id);
				Source.IncrementUsedTables(1);
				// ExecuteScalar returns null when no row matches, so the nullable cast gives null
				// and the method returns false. A found row returns its ID, which gives true.
				return ((int?) existsCommand.ExecuteScalar()).HasValue;
			}
		}

		/// <summary>
		/// An Id of 0 is treated as never stored, so the item is inserted through Add instead. Add
		/// takes the lock itself.
		/// </summary>
		public override void Update(WgsRecurrenceException recurrenceException)
		{
			if (recurrenceException.Id == 0)
			{
				Add(recurrenceException);
				return;
			}

			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (updateCommand == null)
				{
					createUpdateCommand();
				}

				// The notes are saved before the row here because the ID is already known, which
				// is unlike Add.
				updateRecurrenceExceptionNotes(recurrenceException);

				updateCommand.Connection = Source.Connection;
				Source.SetOptionalParameter<int?>(updateCommand, (int)UpdateParameters.Recurrence, recurrenceException.Recurrence);
				Source.SetRequiredParameter<bool>(updateCommand, (int)UpdateParameters.Deleted, recurrenceException.Deleted);
                Source.SetOptionalParameter<DateTime?>(updateCommand, (int)UpdateParameters.OriginalStart, recurrenceException.OriginalStart);
				Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Name, recurrenceException.Name);
                Source.SetOptionalParameter<DateTime?>(updateCommand, (int)UpdateParameters.Start, recurrenceException.Start);
                Source.SetOptionalParameter<int?>(updateCommand, (int)UpdateParameters.Duration, recurrenceException.Duration);
				Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Location, recurrenceException.Location);
				Source.SetRequiredParameter<bool>(updateCommand, (int)UpdateParameters.AllDay, recurrenceException.AllDayEvent);
				Source.SetRequiredParameter<bool>(updateCommand, (int)UpdateParameters.Reminder, recurrenceException.Reminder);
                Source.SetOptionalParameter<int?>(updateCommand, (int)UpdateParameters.RemindTime, recurrenceException.RemindTime);
                Source.SetOptionalParameter<int?>(updateCommand, (int)UpdateParameters.BusyStatus, recurrenceException.BusyStatus);
				// Binds the ID into the final where-clause placeholder, so only that one row is
				// changed.
				Source.SetRequiredParameter<int>(updateCommand, (int) UpdateParameters.Id, recurrenceException.Id);
				Source.IncrementUsedTables(1);
				updateCommand.ExecuteNonQuery();
			}
		}

		public override WgsRecurrenceException GetItem(int id)
		{
			WgsRecurrenceException recurrenceException = new WgsRecurrenceException();
			GetItem(id, recurrenceException);
			return recurrenceException;
		}

		/// <summary>
		/// Fills the supplied object instead of creating one. When no row has this ID, the object's
		/// fields are left unchanged, and notes are still read using whatever Id the object already
		/// holds.
		/// </summary>
		public override void GetItem(int id, WgsRecurrenceException recurrenceException)
		{
			OdbcDataReader reader;

			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (getRecurrenceCommand == null)
				{
					createGetRecurrenceCommand();
				}

				getRecurrenceCommand.Connection = Source.Connection;
				Source.SetRequiredParameter<int>(getRecurrenceCommand, (int) GetRecurrenceParameters.Id, id);
				Source.IncrementUsedTables(1);
				// The reader shares the locked connection, and the finally block disposes it even
				// if reading a column throws.
				reader = getRecurrenceCommand.ExecuteReader();

				try
				{
					if (reader.Read())
					{
						readRecurrenceException(reader, recurrenceException);
					}
				}
				finally
				{
					if (reader != null)
						reader.Dispose();
				}

				readRecurrenceExceptionNotes(recurrenceException);
			}
		}

		/// <summary>
		/// Returns every exception whose Recurrence column equals recurrenceId, each with its notes
		/// loaded. The result is an empty collection when none match.
		/// </summary>
		public override WgsRecurrenceExceptionCollection GetItems(int recurrenceId)
		{
			WgsRecurrenceExceptionCollection recurrenceExceptions = new WgsRecurrenceExceptionCollection();
			GetItems(recurrenceId, recurrenceExceptions);
			return recurrenceExceptions;
		}

		public override WgsRecurrenceExceptionCollection GetModifiedItems(int recurrenceId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        public override WgsRecurrenceExceptionCollection GetItemsByDate(int recurrenceId, DateTime rangeStart, DateTime rangeEnd)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Despite its name, id is a recurrence ID: rows are selected where Recurrence equals it,
		/// and each one is appended to the caller's collection.
		/// </summary>
		public override void GetItems(int id, WgsRecurrenceExceptionCollection recurrenceExceptions)
		{
			OdbcDataReader reader;
			WgsRecurrenceException recurrenceException;

			using (TimedLock l = TimedLock.Lock(Source.Connection))
			{
				if (getRecurrencesCommand == null)
				{
					createGetRecurrencesCommand();
				}

				getRecurrencesCommand.Connection = Source.Connection;
				// GetRecurrenceParameters.Id is ordinal 0, which here binds the command's single
				// Recurrence parameter.
				Source.SetRequiredParameter<int>(getRecurrencesCommand, (int) GetRecurrenceParameters.Id, id);
				Source.IncrementUsedTables(1);
				reader = getRecurrencesCommand.ExecuteReader();

                try
                {
                    while (reader.Read())
                    {
                        recurrenceException = new WgsRecurrenceException();
                        readRecurrenceException(reader, recurrenceException);
                        recurrenceExceptions.Add(recurrenceException);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }

                // The notes must be read after the reader is closed
                foreach (WgsRecurrenceException recurrenceException1 in recurrenceExceptions)
                {
                    readRecurrenceExceptionNotes(recurrenceException1);
                }
			}
		}

		public override void GetModifiedItems(int id, DateTime rangeStart, WgsRecurrenceExceptionCollection recurrenceExceptions)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void GetItemsByDate(int id, DateTime rangeStart, DateTime rangeEnd, WgsRecurrenceExceptionCollection recurrenceExceptions)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override int GetItemCount(int folderId)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The ID column is absent from the insert, so the database assigns it. Add then recovers
		/// it through getIdCommand.
		/// </summary>
		private void createAddCommand()
		{
			addCommand = new OdbcCommand("insert into RecurrenceExceptions (Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

			Source.AddParameter(addCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(addCommand, "Deleted", OdbcType.Bit);
			Source.AddParameter(addCommand, "OriginalStart", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Name", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Duration", OdbcType.Int);
			Source.AddParameter(addCommand, "Location", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "AllDay", OdbcType.Bit);
			Source.AddParameter(addCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(addCommand, "RemindTime", OdbcType.Int);
			Source.AddParameter(addCommand, "BusyStatus", OdbcType.Int);
		}

		private void createDeleteCommand()
		{
			deleteCommand = new OdbcCommand("delete from RecurrenceExceptions where (ID = ?)");

			Source.AddParameter(deleteCommand, "Id", OdbcType.Int);
		}

        private void createDeleteAllCommand()
        {
            deleteAllCommand = new OdbcCommand("delete from RecurrenceExceptions where (Recurrence = ?)");

            Source.AddParameter(deleteAllCommand, "Recurrence", OdbcType.Int);
        }

		private void createExistsCommand()
		{
			existsCommand = new OdbcCommand("select [ID] from RecurrenceExceptions where ([ID] = ?)");

			Source.AddParameter(existsCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Finds the row just added by matching on the fields Add wrote. The paired '? is null'
		/// tests let a null Recurrence or OriginalStart match null columns.
		/// </summary>
		private void createGetIdCommand()
		{
			getIdCommand = new OdbcCommand("select max([ID]) from RecurrenceExceptions where ((Recurrence = ? or (Recurrence is null and ? is null)) and Deleted = ? and (OriginalStart = ? or (OriginalStart is null and ? is null)) and AllDay = ? and Reminder = ?)");

			Source.AddParameter(getIdCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(getIdCommand, "RecurrenceIsNull", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Deleted", OdbcType.Bit);
			Source.AddParameter(getIdCommand, "OriginalStart", OdbcType.DateTime);
			Source.AddParameter(getIdCommand, "OriginalStartIsNull", OdbcType.DateTime);
			Source.AddParameter(getIdCommand, "AllDay", OdbcType.Bit);
			Source.AddParameter(getIdCommand, "Reminder", OdbcType.Bit);
		}

		private void createUpdateCommand()
		{
			updateCommand = new OdbcCommand("update RecurrenceExceptions set Recurrence = ?, Deleted = ?, OriginalStart = ?, " +
				"Name = ?, Start = ?, Duration = ?, Location = ?, AllDay = ?, Reminder = ?, RemindTime = ?, BusyStatus = ? where ([ID] = ? )");

			Source.AddParameter(updateCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(updateCommand, "Deleted", OdbcType.Bit);
			Source.AddParameter(updateCommand, "OriginalStart", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Name", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Duration", OdbcType.Int);
			Source.AddParameter(updateCommand, "Location", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "AllDay", OdbcType.Bit);
			Source.AddParameter(updateCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(updateCommand, "RemindTime", OdbcType.Int);
			Source.AddParameter(updateCommand, "BusyStatus", OdbcType.Int);
			Source.AddParameter(updateCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// The select list must stay in RecurrenceField order, because rows are read by ordinal
		/// rather than by name.
		/// </summary>
		private void createGetRecurrenceCommand()
		{
			getRecurrenceCommand = new OdbcCommand(
				"select Id, Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus \r\n" +
				"\t\t\t\t\tfrom RecurrenceExceptions where ([ID] = ?)");

			Source.AddParameter(getRecurrenceCommand, "ID", OdbcType.Int);
		}

		private void createGetRecurrencesCommand()
		{
			getRecurrencesCommand = new OdbcCommand(
				"select Id, Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus \r\n" +
				"\t\t\t\t\tfrom RecurrenceExceptions where (Recurrence = ?)");

			Source.AddParameter(getRecurrencesCommand, "Recurrence", OdbcType.Int);
		}

		/// <summary>
		/// Copies one row into the object by column ordinal. Deleted, AllDay and Reminder are read
		/// without null checks. Name and Location are assigned only when non-null, so on a reused
		/// object a null column keeps the previous text. The other nullable fields are set to null
		/// explicitly.
		/// </summary>
		private static void readRecurrenceException(OdbcDataReader reader, WgsRecurrenceException recurrenceException)
		{
			recurrenceException.Id = reader.GetInt32((int)RecurrenceField.Id);
            if (!reader.IsDBNull((int)RecurrenceField.Recurrence))
                recurrenceException.Recurrence = reader.GetInt32((int)RecurrenceField.Recurrence);
            else
                recurrenceException.Recurrence = null;
			recurrenceException.Deleted = reader.GetBoolean((int)RecurrenceField.Deleted);
            if (!reader.IsDBNull((int)RecurrenceField.OriginalStart))
                recurrenceException.OriginalStart = reader.GetDateTime((int)RecurrenceField.OriginalStart);
            else
                recurrenceException.OriginalStart = null;
			if (!reader.IsDBNull((int)RecurrenceField.Name))
				recurrenceException.Name = reader.GetString((int)RecurrenceField.Name);
            if (!reader.IsDBNull((int)RecurrenceField.Start))
                recurrenceException.Start = reader.GetDateTime((int)RecurrenceField.Start);
            else
                recurrenceException.Start = null;
            if (!reader.IsDBNull((int)RecurrenceField.Duration))
                recurrenceException.Duration = reader.GetInt32((int)RecurrenceField.Duration);
            else
                recurrenceException.Duration = null;
			if (!reader.IsDBNull((int)RecurrenceField.Location))
				recurrenceException.Location = reader.GetString((int)RecurrenceField.Location);
			recurrenceException.AllDayEvent = reader.GetBoolean((int)RecurrenceField.AllDay);
			recurrenceException.Reminder = reader.GetBoolean((int)RecurrenceField.Reminder);
            if (!reader.IsDBNull((int)RecurrenceField.RemindTime))
                recurrenceException.RemindTime = reader.GetInt32((int)RecurrenceField.RemindTime);
            else
                recurrenceException.RemindTime = null;
            if (!reader.IsDBNull((int)RecurrenceField.BusyStatus))
                recurrenceException.BusyStatus = reader.GetInt32((int)RecurrenceField.BusyStatus);
            else
                recurrenceException.BusyStatus = null;
		}

		/// <summary>
		/// Loads notes whose owner is this exception's Id in the RecurrenceExceptions table, adding
		/// them to the object's existing Notes collection.
		/// </summary>
		private void readRecurrenceExceptionNotes(WgsRecurrenceException recurrenceException)
		{
			noteProvider.Source = Source;
			noteProvider.GetItems(recurrenceException.Id, "RecurrenceExceptions", recurrenceException.Notes);
		}

		/// <summary>
		/// Removes every note owned by the given exception ID in the RecurrenceExceptions table.
		/// Delete calls this before removing the exception row.
		/// </summary>
		private void deleteRecurrenceExceptionNotes(int id)
		{
			noteProvider.Source = Source;
			noteProvider.DeleteAll(id, "RecurrenceExceptions");
		}

		/// <summary>
		/// Saves note changes in two passes. Notes marked deleted are removed one by one, and then
		/// every remaining note is written through the note provider's Update.
		/// </summary>
		private void updateRecurrenceExceptionNotes(WgsRecurrenceException recurrenceException)
		{
			noteProvider.Source = Source;

			// Iterate through the notes collection's deleted items and delete them individually.
			foreach (WgsNote note in recurrenceException.Notes.DeletedItems)
			{
				noteProvider.Delete(note);
			}

			// Clearing the deleted list after the deletes means a later save will not try to
			// delete the same notes again.
			recurrenceException.Notes.ClearDeletedItems();

			// Iterate through the notes collection and update all of the recurrence exception notes
			foreach (WgsNote note in recurrenceException.Notes)
			{
				// The owner fields are set on every save, so notes that were attached before the
				// exception had an ID get linked to the new row.
				note.OwnerId = recurrenceException.Id;
				note.OwnerTable = "RecurrenceExceptions";
				noteProvider.Update(note);
			}
		}
	}
}
