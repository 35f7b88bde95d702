namespace Priveren.Messaging.WorkgroupShare.Providers.Sql {
	using System;
	using System.Data.Odbc;
	using Priveren.Messaging.WorkgroupShare;


	/// <summary>
	/// <para>Provides Sql related code for the <see cref="WgsRecurrenceException"/> object.</para>
	/// </summary>
	public class WgsSqlRecurrenceExceptionProvider : WgsRecurrenceExceptionProvider {
		/// <summary>
		/// Assigned only by the second constructor or the Source property. Every database method
		/// here dereferences it, so it must be set before use when the parameterless constructor is
		/// used.
		/// </summary>
		private WgsSqlProviderSource source;
		/// <summary>
		/// Created without a source. Each note helper below copies this.Source into it before use,
		/// so a later change to Source also reaches the note provider.
		/// </summary>
		private WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();

		/// <summary>
		/// Ordinals are column positions in the select lists of createGetRecurrenceCommand and
		/// createGetRecurrencesCommand. Reordering either the enum or the select list misreads
		/// every field.
		/// </summary>
		private enum RecurrenceField {
			Id = 0,
			Recurrence = 1,
			Deleted = 2,
			OriginalStart = 3,
			Name = 4,
			Start = 5,
			Duration = 6,
			Location = 7,
			AllDay = 8,
			Reminder = 9,
			RemindTime = 10,
			BusyStatus = 11
		}

		/// <summary>
		/// Ordinals are positions of the ? placeholders in createAddCommand, and of the matching
		/// AddParameter calls. All three must stay in the same order.
		/// </summary>
		private enum AddParameters {
			Recurrence = 0,
			Deleted = 1,
			OriginalStart = 2,
			Name = 3,
			Start = 4,
			Duration = 5,
			Location = 6,
			AllDay = 7,
			Reminder = 8,
			RemindTime = 9,
			BusyStatus = 10
		}

		/// <summary>
		/// Same order as AddParameters, plus Id last for the where clause, matching
		/// createUpdateCommand.
		/// </summary>
		private enum UpdateParameters {
			Recurrence = 0,
			Deleted = 1,
			OriginalStart = 2,
			Name = 3,
			Start = 4,
			Duration = 5,
			Location = 6,
			AllDay = 7,
			Reminder = 8,
			RemindTime = 9,
			BusyStatus = 10,
			Id = 11
		}

		private enum DeleteParameters {
			Id = 0
		}

		private enum ExistsParameters {
			Id = 0
		}

		private enum GetRecurrenceParameters {
			Id = 0
		}

		/// <summary>
		/// Each nullable value has two slots because SQL "x = null" is never true. The *IsNull slot
		/// is bound to the same value and feeds the "? is null" test. Example: Recurrence null
		/// matches rows whose Recurrence is null. Recurrence 3 matches rows with Recurrence 3.
		/// </summary>
		private enum GetIdParameters {
			Recurrence = 0,
			RecurrenceIsNull = 1,
			Deleted = 2,
			OriginalStart = 3,
			OriginalStartIsNull = 4,
			AllDay = 5,
			Reminder = 6
		}

		/// <summary>
		/// <para>Initializes a new instance of the Priveren.Messaging.WorkgroupShare.Providers.Sql.WgsSqlRecurrenceExceptionProvider class.</para>
		/// </summary>
		public WgsSqlRecurrenceExceptionProvider() {
		}


		/// <summary>
		/// <para>Initializes a new instance of the Priveren.Messaging.WorkgroupShare.Providers.Sql.WgsSqlRecurrenceExceptionProvider class.</para>
		/// </summary>
		/// <param name="accessSource">
		/// The <see cref="WgsProviderSource"/> the <see cref="WgsProvider"/> uses to retrieve data in a sql table.
		/// </param>
		/// <seealso cref="WgsSqlProviderSource"/>
		public WgsSqlRecurrenceExceptionProvider (WgsSqlProviderSource accessSource)
			: base() {
			this.Source = accessSource;
		}

		#region Properties

		/// <summary>
		///  <para>Returns or sets the <see cref="WgsProviderSource"/> the <see cref="WgsProvider"/> uses to retrieve data in a sql table.</para>
		/// </summary>
		public WgsSqlProviderSource Source {
			set {
				this.source = value;
			}
			get {
				return this.source;
			}
		}
		#endregion // Properties


		#region Add

		/// <summary>
		/// <para>Adds an item to the database.</para>
		/// </summary>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to add.</param>
		public override void Add (WgsRecurrenceException recurrenceException) {
			// The insert and the id lookup below each take their own pooled connection. The new Id
			// is not returned by the insert. It is read back afterwards.
			using (OdbcCommand command = this.createAddCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetOptionalParameter (command, (int) AddParameters.Recurrence, recurrenceException.Recurrence);
					this.Source.SetRequiredParameter (command, (int) AddParameters.Deleted, recurrenceException.Deleted);
					this.Source.SetOptionalParameter (command, (int) AddParameters.OriginalStart, recurrenceException.OriginalStart);
					this.Source.SetOptionalParameter (command, (int) AddParameters.Name, recurrenceException.Name);
					this.Source.SetOptionalParameter (command, (int) AddParameters.Start, recurrenceException.Start);
					this.Source.SetOptionalParameter (command, (int) AddParameters.Duration, recurrenceException.Duration);
					this.Source.SetOptionalParameter (command, (int) AddParameters.Location, recurrenceException.Location);
					this.Source.SetRequiredParameter (command, (int) AddParameters.AllDay, recurrenceException.AllDayEvent);
					this.Source.SetRequiredParameter (command, (int) AddParameters.Reminder, recurrenceException.Reminder);
					this.Source.SetOptionalParameter (command, (int) AddParameters.RemindTime, recurrenceException.RemindTime);
					this.Source.SetOptionalParameter (command, (int) AddParameters.BusyStatus, recurrenceException.BusyStatus);

					command.ExecuteNonQuery ();
				}
			}

			// Recovers the new row's Id as max(ID) among rows that match Recurrence, Deleted,
			// OriginalStart, AllDay and Reminder. Name, Start, Duration, Location, RemindTime and
			// BusyStatus are not compared. Example: if rows 7 and 9 both have Recurrence 3,
			// Deleted false, OriginalStart null, AllDay false and Reminder true, the Id becomes 9.
			using (OdbcCommand command = this.createGetIdCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetOptionalParameter (command, (int) GetIdParameters.Recurrence, recurrenceException.Recurrence);
					// Same value as the previous parameter, feeding the "is null" half of the
					// Recurrence test.
					this.Source.SetOptionalParameter (command, (int) GetIdParameters.RecurrenceIsNull, recurrenceException.Recurrence);
					this.Source.SetRequiredParameter (command, (int) GetIdParameters.Deleted, recurrenceException.Deleted);
					this.Source.SetOptionalParameter (command, (int) GetIdParameters.OriginalStart, recurrenceException.OriginalStart);
					// Same value as the previous parameter, feeding the "is null" half of the
					// OriginalStart test.
					this.Source.SetOptionalParameter (command, (int) GetIdParameters.OriginalStartIsNull, recurrenceException.OriginalStart);
					this.Source.SetRequiredParameter (command, (int) GetIdParameters.AllDay, recurrenceException.AllDayEvent);
					this.Source.SetRequiredParameter (command, (int) GetIdParameters.Reminder, recurrenceException.Reminder);
					
					// If no row matches, max yields DBNull and this cast throws. The exception is
					// then left without an Id and its notes are not saved.
					recurrenceException.Id = (int) command.ExecuteScalar ();
				}
			}

			// Must run after Id is assigned, because each note's OwnerId is taken from it.
			this.updateRecurrenceExceptionNotes (recurrenceException);
		}
		#endregion // Add


		#region Delete

		/// <summary>
		/// <para>Deletes an item from the database whose id matches the corresponding field value.</para>
		/// </summary>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to delete.</param>
		public override void Delete (WgsRecurrenceException recurrenceException) {
			// Relies on Id alone. An object with Id 0 deletes whatever row has ID 0, and its notes
			// are looked up under owner id 0.
			this.Delete (recurrenceException.Id);
		}

		/// <summary>
		/// <para>Deletes an item from the database with the specified id.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to delete.</param>
		public override void Delete (int id) {
			// Notes are deleted before the row. If the row delete then fails, the notes are
			// already gone.
			this.deleteRecurrenceExceptionNotes (id);

			using (OdbcCommand command = this.createDeleteCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetRequiredParameter (command, (int) DeleteParameters.Id, id);
					command.ExecuteNonQuery ();
				}
			}
		}

		/// <summary>
		/// <para>Deletes all items from the database with the specified recurrence id.</para>
		/// </summary>
		/// <param name="recurrenceId">The recurrence id from which to delete all <see cref="WgsRecurrenceException"/>s.</param>
		public override void DeleteAll (int recurrenceId) {
			// Loads the exceptions, and their notes, only to learn their ids. Those rows are
			// removed by the single delete below.
			WgsRecurrenceExceptionCollection recurrenceExceptions = this.GetItems (recurrenceId);

			foreach (WgsRecurrenceException recurrenceException in recurrenceExceptions) {
				// noteProvider.Source is not set here. The loop only runs when GetItems read at
				// least one item, and reading that item's notes has already assigned Source.
				this.noteProvider.DeleteAll (recurrenceException.Id, "RecurrenceExceptions");
			}

			using (OdbcCommand command = this.createDeleteAllCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;
					// Index 0 is the single Recurrence placeholder of createDeleteAllCommand.
					this.Source.SetRequiredParameter (command, 0, recurrenceId);
					command.ExecuteNonQuery ();
				}
			}
		}
		#endregion // Delete


		#region Exists

		/// <summary>
		/// <para>Determines if an item with the specified id exists.</para>
		/// </summary>
		/// <param name="id">The id of the item to verify.</param>
		/// <returns>True if the item exists; otherwise, false.</returns>
		public override bool Exists (int id) {
			using (OdbcCommand command = this.createExistsCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetRequiredParameter (command, (int) ExistsParameters.Id, id);

					// ExecuteScalar returns null when no row matches, which casts to an empty
					// int?. A matching row always carries a non-null ID.
					int? recurrenceExceptionID = (int?) command.ExecuteScalar ();
					
					return (recurrenceExceptionID.HasValue);
				}
			}
		}
		#endregion // Exists


		#region Update

		/// <summary>
		/// <para>Updates an item in the database with the values of the <see cref="WgsRecurrenceException"/> corresponding to its id field.</para>
		/// </summary>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to update the item of.</param>
		public override void Update (WgsRecurrenceException recurrenceException) {
			// Id 0 marks an object never stored, so it is inserted instead. Add also saves its
			// notes.
			if (recurrenceException.Id == 0) {
				this.Add (recurrenceException);
				return;
			}

			// Notes are saved before the row update. If the update then fails, the note changes
			// remain.
			this.updateRecurrenceExceptionNotes (recurrenceException);


			using (OdbcCommand command = this.createUpdateCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetOptionalParameter (command, (int) UpdateParameters.Recurrence, recurrenceException.Recurrence);
					this.Source.SetRequiredParameter (command, (int) UpdateParameters.Deleted, recurrenceException.Deleted);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.OriginalStart, recurrenceException.OriginalStart);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.Name, recurrenceException.Name);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.Start, recurrenceException.Start);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.Duration, recurrenceException.Duration);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.Location, recurrenceException.Location);
					this.Source.SetRequiredParameter (command, (int) UpdateParameters.AllDay, recurrenceException.AllDayEvent);
					this.Source.SetRequiredParameter (command, (int) UpdateParameters.Reminder, recurrenceException.Reminder);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.RemindTime, recurrenceException.RemindTime);
					this.Source.SetOptionalParameter (command, (int) UpdateParameters.BusyStatus, recurrenceException.BusyStatus);

					// Id is last because the where clause follows all set columns.
					this.Source.SetRequiredParameter (command, (int) UpdateParameters.Id, recurrenceException.Id);

					command.ExecuteNonQuery ();
				}
			}
		}
		#endregion // Update


		#region Get

		/// <summary>
		/// <para>Retrieves the item in the database associated with the specified id and returns it to the caller.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <returns>An initialized <see cref="WgsRecurrenceException"/>.</returns>
		public override WgsRecurrenceException GetItem (int id) {
			WgsRecurrenceException recurrenceException = new WgsRecurrenceException ();
			
			this.GetItem (id, recurrenceException);
			
			return recurrenceException;
		}

		/// <summary>
		/// <para>Retrieves the item in the database associated with the specified id and populates the passed in <see cref="WgsRecurrenceException"/> object with it.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="recurrenceException">The recurrenceException to be updated with the data retrieved from the database.</param>
		public override void GetItem (int id, WgsRecurrenceException recurrenceException) {
			using (OdbcCommand command = this.createGetRecurrenceCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					this.Source.SetRequiredParameter (command, (int) GetRecurrenceParameters.Id, id);

					using (OdbcDataReader reader = command.ExecuteReader ()) {
						// If no row has this id, the passed object keeps whatever values it
						// already had.
						if (reader.Read ()) {
							this.readRecurrenceException (reader, recurrenceException);
						}
					}
				}
			}

			// Runs even when no row was found, using the object's current Id. Notes are appended
			// to the existing Notes collection.
			this.readRecurrenceExceptionNotes (recurrenceException);
		}

		/// <summary>
		/// <para>Retrieves all the items from the database and returns them to the caller.</para>
		/// </summary>
		/// <param name="recurrenceId">The recurrenceId of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <returns>An initialized <see cref="WgsRecurrenceExceptionCollection"/>.</returns>
		public override WgsRecurrenceExceptionCollection GetItems (int recurrenceId) {
			WgsRecurrenceExceptionCollection recurrenceExceptions = new WgsRecurrenceExceptionCollection ();
			
			this.GetItems (recurrenceId, recurrenceExceptions);
			
			return recurrenceExceptions;
		}

		/// <summary>
		/// <para>**FUTURE** Retrieves all the items from the database that occur or occurred on or after the specified date and returns them to the caller.</para>
		/// </summary>
		/// <param name="recurrenceId">The recurrenceId of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="rangeStart">The <see cref="System.DateTime"/> all retrieved <see cref="WgsRecurrenceException"/> items should occur or been occurring on or after.</param>
		/// <returns>An initialized <see cref="WgsRecurrenceExceptionCollection"/>.</returns>
		public override WgsRecurrenceExceptionCollection GetModifiedItems (int recurrenceId, DateTime rangeStart) {
			throw new Exception ("The method or operation is not implemented.");
		}

		/// <summary>
		/// <para>**FUTURE** Retrieves all the items from the database that occur between the rangeStart and rangeEnd and returns them to the caller.</para>
		/// </summary>
		/// <param name="recurrenceId">The recurrenceId of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="rangeStart">The <see cref="System.DateTime"/> to begin retrieving <see cref="WgsRecurrenceException"/>s from.</param>
		/// <param name="rangeEnd">The <see cref="System.DateTime"/> to stop retrieving <see cref="WgsRecurrenceException"/>s at.</param>
		/// <returns>An initialized <see cref="WgsRecurrenceExceptionCollection"/>.</returns>
		public override WgsRecurrenceExceptionCollection GetItemsByDate (int recurrenceId, DateTime rangeStart, DateTime rangeEnd) {
			throw new Exception ("The method or operation is not implemented.");
		}

		/// <summary>
		/// <para>Retrieves the item in the database associated with the specified recurrenceId and populates the passed in <see cref="WgsRecurrenceExceptionCollection"/> object with it.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="recurrenceExceptions">The recurrenceExceptions to be updated with the data retrieved from the database.</param>
		public override void GetItems (int id, WgsRecurrenceExceptionCollection recurrenceExceptions) {
			using (OdbcCommand command = this.createGetRecurrencesCommand ()) {
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable()) {
					command.Connection = acquisition.Item as OdbcConnection;

					// Index 0 is the single Recurrence placeholder of createGetRecurrencesCommand.
					this.Source.SetRequiredParameter (command, 0, id);

					using (OdbcDataReader reader = command.ExecuteReader ()) {
						while (reader.Read ()) {
							WgsRecurrenceException recurrenceException = new WgsRecurrenceException ();

							this.readRecurrenceException (reader, recurrenceException);
							// Rows are appended. The collection is not cleared first.
							recurrenceExceptions.Add (recurrenceException);
						}
					}
				}
			}

			// Notes are read only after the reader is closed and its pooled connection returned.
			// Every item in the collection gets its notes read, including items that were there
			// before this call.
			foreach (WgsRecurrenceException ex in recurrenceExceptions) {
				this.readRecurrenceExceptionNotes (ex);
			}
		}

		/// <summary>
		/// <para>**FUTURE** Retrieves all the items from the database that occur or occurred on or after the specified date and populates the passed in <see cref="WgsRecurrenceExceptionCollection"/> object with them.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="rangeStart">The <see cref="System.DateTime"/> all retrieved <see cref="WgsRecurrenceException"/> items should occur or been occurring on or after.</param>
		/// <param name="recurrenceExceptions">The recurrenceExceptions to be updated with the data retrieved from the database.</param>
		public override void GetModifiedItems (int id, DateTime rangeStart, WgsRecurrenceExceptionCollection recurrenceExceptions) {
			throw new Exception ("The method or operation is not implemented.");
		}

		/// <summary>
		/// <para>**FUTURE** Retrieves all the items from the database that occur between the rangeStart and rangeEnd and populates the passed in <see cref="WgsRecurrenceExceptionCollection"/> object with them.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> to retrieve.</param>
		/// <param name="rangeStart">The <see cref="System.DateTime"/> to begin retrieving <see cref="WgsRecurrenceException"/>s from.</param>
		/// <param name="rangeEnd">The <see cref="System.DateTime"/> to stop retrieving <see cref="WgsRecurrenceException"/>s at.</param>
		/// <param name="recurrenceExceptions">The recurrenceExceptions to be updated with the data retrieved from the database.</param>
		public override void GetItemsByDate (int id, DateTime rangeStart, DateTime rangeEnd, WgsRecurrenceExceptionCollection recurrenceExceptions) {
			throw new Exception ("The method or operation is not implemented.");
		}

		/// <summary>
		///  <para>**FUTURE** Returns the number of <see cref="WgsRecurrenceException"/> items in the folder.</para>
		/// </summary>
		/// <param name="folderId">The id of the <see cref="WgsFolder"/> to retrieve <see cref="WgsRecurrenceException"/> item count for.</param>
		/// <returns>The number of <see cref="WgsRecurrenceException"/> items in the folder.</returns>
		public override int GetItemCount (int folderId) {
			throw new Exception ("The method or operation is not implemented.");
		}

		/// <summary>
		///  <para>**FUTURE** Returns the number of <see cref="WgsRecurrenceException"/> items in the folder that occur or have been occurring on or after the specified date.</para>
		/// </summary>
		/// <param name="folderId">The id of the <see cref="WgsFolder"/> to retrieve <see cref="WgsRecurrenceException"/> item count for.</param>
		/// <param name="rangeStart">The <see cref="DateTime"/> all item counts should occur or been occurring on or after.</param>
		/// <returns>The number of <see cref="WgsRecurrenceException"/> items in the folder that occur or have been occurring on or after the specified date.</returns>
		public override int GetItemCount (int folderId, DateTime rangeStart) {
			throw new Exception ("The method or operation is not implemented.");
		}
		#endregion // Get


		#region Command building.

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createAddCommand () {
			// The column order here defines AddParameters. The parameters are positional, so their
			// names do not bind them.
			OdbcCommand command = new OdbcCommand ("insert into RecurrenceExceptions (Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

			// Built without a connection. The caller assigns a pooled connection before executing.
			this.Source.AddParameter (command, "Recurrence", OdbcType.Int);
			this.Source.AddParameter (command, "Deleted", OdbcType.Bit);
			this.Source.AddParameter (command, "OriginalStart", OdbcType.DateTime);
			this.Source.AddParameter (command, "Name", OdbcType.NVarChar);
			this.Source.AddParameter (command, "Start", OdbcType.DateTime);
			this.Source.AddParameter (command, "Duration", OdbcType.Int);
			this.Source.AddParameter (command, "Location", OdbcType.NVarChar);
			this.Source.AddParameter (command, "AllDay", OdbcType.Bit);
			this.Source.AddParameter (command, "Reminder", OdbcType.Bit);
			this.Source.AddParameter (command, "RemindTime", OdbcType.Int);
			this.Source.AddParameter (command, "BusyStatus", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createDeleteCommand () {
			OdbcCommand command = new OdbcCommand ("delete from RecurrenceExceptions where (ID = ?)");

			this.Source.AddParameter (command, "Id", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createDeleteAllCommand () {
			OdbcCommand command = new OdbcCommand ("delete from RecurrenceExceptions where (Recurrence = ?)");

			this.Source.AddParameter (command, "Recurrence", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createExistsCommand () {
			OdbcCommand command = new OdbcCommand ("select [ID] from RecurrenceExceptions where ([ID] = ?)");

			this.Source.AddParameter (command, "ID", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createGetIdCommand () {
			// A nullable column matches either an equal value, or null on both sides. The
			// remaining columns use plain equality.
			OdbcCommand command = new OdbcCommand ("select max([ID]) from RecurrenceExceptions where ((Recurrence = ? or (Recurrence is null and ? is null)) and Deleted = ? and (OriginalStart = ? or (OriginalStart is null and ? is null)) and AllDay = ? and Reminder = ?)");

			this.Source.AddParameter (command, "Recurrence", OdbcType.Int);
			// Typed like the column it mirrors, so the "? is null" test receives the same value in
			// the same form.
			this.Source.AddParameter (command, "RecurrenceIsNull", OdbcType.Int);
			this.Source.AddParameter (command, "Deleted", OdbcType.Bit);
			this.Source.AddParameter (command, "OriginalStart", OdbcType.DateTime);
			this.Source.AddParameter (command, "OriginalStartIsNull", OdbcType.DateTime);
			this.Source.AddParameter (command, "AllDay", OdbcType.Bit);
			this.Source.AddParameter (command, "Reminder", OdbcType.Bit);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createUpdateCommand () {
			// The column order here defines UpdateParameters.
			OdbcCommand command = new OdbcCommand ("update RecurrenceExceptions set Recurrence = ?, Deleted = ?, OriginalStart = ?, Name = ?, Start = ?, Duration = ?, Location = ?, AllDay = ?, Reminder = ?, RemindTime = ?, BusyStatus = ? where ([ID] = ? )");

			this.Source.AddParameter (command, "Recurrence", OdbcType.Int);
			this.Source.AddParameter (command, "Deleted", OdbcType.Bit);
			this.Source.AddParameter (command, "OriginalStart", OdbcType.DateTime);
			this.Source.AddParameter (command, "Name", OdbcType.NVarChar);
			this.Source.AddParameter (command, "Start", OdbcType.DateTime);
			this.Source.AddParameter (command, "Duration", OdbcType.Int);
			this.Source.AddParameter (command, "Location", OdbcType.NVarChar);
			this.Source.AddParameter (command, "AllDay", OdbcType.Bit);
			this.Source.AddParameter (command, "Reminder", OdbcType.Bit);
			this.Source.AddParameter (command, "RemindTime", OdbcType.Int);
			this.Source.AddParameter (command, "BusyStatus", OdbcType.Int);
			this.Source.AddParameter (command, "ID", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createGetRecurrenceCommand () {
			// The column order here defines RecurrenceField.
			OdbcCommand command = new OdbcCommand (@"select Id, Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus 
					from RecurrenceExceptions where ([ID] = ?)");

			this.Source.AddParameter (command, "ID", OdbcType.Int);

			return command;
		}

		/// <summary>
		/// <para>Creates an OdbcCommand object and adds all the necessary parameters to it.</para>
		/// </summary>
		/// <returns>An initialized <see cref="OdbcCommand"/> with parameters already set.</returns>
		private OdbcCommand createGetRecurrencesCommand () {
			OdbcCommand command = new OdbcCommand (@"select Id, Recurrence, Deleted, OriginalStart, Name, Start, Duration, Location, AllDay, Reminder, RemindTime, BusyStatus 
					from RecurrenceExceptions where (Recurrence = ?)");

			this.Source.AddParameter (command, "Recurrence", OdbcType.Int);

			return command;
		}
		#endregion // Command building.


		#region Database values to runtime values.

		/// <summary>
		/// <para>Reads a <see cref="WgsRecurrenceException"/> from the <see cref="OdbcDataReader"/> that corresponds to the record indicated by the reader.</para>
		/// </summary>
		/// <param name="reader">The <see cref="OdbcDataReader"/> to read the recurrence from.</param>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to update.</param>
		private void readRecurrenceException (OdbcDataReader reader, WgsRecurrenceException recurrenceException) {
			// Id, Deleted, AllDay and Reminder are read without a null check, so a null in these
			// columns throws. The writers bind them with SetRequiredParameter.
			recurrenceException.Id = reader.GetInt32 ((int) RecurrenceField.Id);

			if (!reader.IsDBNull((int) RecurrenceField.Recurrence)) {
				recurrenceException.Recurrence = reader.GetInt32 ((int) RecurrenceField.Recurrence);
			}
			else {
				recurrenceException.Recurrence = null;
			}

			recurrenceException.Deleted = reader.GetBoolean ((int) RecurrenceField.Deleted);

			if (!reader.IsDBNull((int) RecurrenceField.OriginalStart)) {
				recurrenceException.OriginalStart = reader.GetDateTime ((int) RecurrenceField.OriginalStart);
			}
			else {
				recurrenceException.OriginalStart = null;
			}

			// Unlike the other nullable fields, Name is left unchanged on null rather than reset.
			// A reused object keeps its previous Name.
			if (!reader.IsDBNull((int) RecurrenceField.Name)) {
				recurrenceException.Name = reader.GetString ((int) RecurrenceField.Name);
			}

			if (!reader.IsDBNull((int) RecurrenceField.Start)) {
				recurrenceException.Start = reader.GetDateTime ((int) RecurrenceField.Start);
			}
			else {
				recurrenceException.Start = null;
			}

			if (!reader.IsDBNull((int) RecurrenceField.Duration)) {
				recurrenceException.Duration = reader.GetInt32 ((int) RecurrenceField.Duration);
			}
			else {
				recurrenceException.Duration = null;
			}

			// Location is likewise left unchanged on null.
			if (!reader.IsDBNull((int) RecurrenceField.Location)) {
				recurrenceException.Location = reader.GetString ((int) RecurrenceField.Location);
			}

			recurrenceException.AllDayEvent = reader.GetBoolean ((int) RecurrenceField.AllDay);

			recurrenceException.Reminder = reader.GetBoolean ((int) RecurrenceField.Reminder);

			if (!reader.IsDBNull((int) RecurrenceField.RemindTime)) {
				recurrenceException.RemindTime = reader.GetInt32 ((int) RecurrenceField.RemindTime);
			}
			else {
				recurrenceException.RemindTime = null;
			}

			if (!reader.IsDBNull((int) RecurrenceField.BusyStatus)) {
				recurrenceException.BusyStatus = reader.GetInt32 ((int) RecurrenceField.BusyStatus);
			}
			else {
				recurrenceException.BusyStatus = null;
			}
		}

		/// <summary>
		/// <para>Reads the notes of a <see cref="WgsRecurrenceException"/> from the database.</para>
		/// </summary>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to update the notes on.</param>
		private void readRecurrenceExceptionNotes (WgsRecurrenceException recurrenceException) {
			this.noteProvider.Source = this.Source;
			// "RecurrenceExceptions" is the owner table key. It must match the key used in
			// deleteRecurrenceExceptionNotes, DeleteAll and updateRecurrenceExceptionNotes.
			this.noteProvider.GetItems (recurrenceException.Id, "RecurrenceExceptions", recurrenceException.Notes);
		}


		/// <summary>
		/// <para>Deletes the notes of a <see cref="WgsRecurrenceException"/> from the database.</para>
		/// </summary>
		/// <param name="id">The id of the <see cref="WgsRecurrenceException"/> whose notes should be deleted.</param>
		private void deleteRecurrenceExceptionNotes (int id) {
			this.noteProvider.Source = this.Source;
			this.noteProvider.DeleteAll (id, "RecurrenceExceptions");
		}

		/// <summary>
		/// <para>Updates the notes of the <see cref="WgsRecurrenceException"/> in the database by comparing the passed in <see cref="WgsRecurrenceException"/>'s
		/// notes with what are currently in the database.
		/// </para>
		/// <para>Notes that are currently in the database but are no longer in the <see cref="WgsRecurrenceException"/> will be removed 
		/// from the database as well.  Notes with an id property of 0 will be added to the database and then used to update the 
		/// <see cref="WgsRecurrenceException"/>.
		/// </para>
		/// </summary>
		/// <param name="recurrenceException">The <see cref="WgsRecurrenceException"/> to save the notes of to the database.</param>
		private void updateRecurrenceExceptionNotes (WgsRecurrenceException recurrenceException) {
			this.noteProvider.Source = this.Source;

			// Removed notes are deleted first, so that only the remaining notes are written below.
			foreach (WgsNote note in recurrenceException.Notes.DeletedItems) {
				this.noteProvider.Delete (note);
			}

			// Cleared so that a second save does not try to delete the same notes again.
			recurrenceException.Notes.ClearDeletedItems ();
			
			foreach (WgsNote note in recurrenceException.Notes) {
				// Restamped on every save, which ties notes to this exception. This includes notes
				// added before the exception had an Id.
				note.OwnerId = recurrenceException.Id;
				note.OwnerTable = "RecurrenceExceptions";

				this.noteProvider.Update (note);
			}
		}
		#endregion // Database values to runtime values.
	}
}
