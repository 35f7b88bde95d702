namespace Priveren.Messaging.WorkgroupShare.Providers.Sql {
	using System;
	using System.Data;
	using System.Data.Odbc;
    using System.Diagnostics.CodeAnalysis;
    using Priveren.Messaging.Utilities;

    /// <summary>
    /// Provides access to a message database containing appointments. This provider must be
    /// given a Source before it can be used.
    /// </summary>
    public class WgsSqlAppointmentProvider : WgsAppointmentProvider {
		/// <summary>
		/// Stored in the Recurrence column when an appointment has none. readAppointment treats
		/// this value, like NULL, as no recurrence.
		/// </summary>
		private static readonly int noRecurrenceId = 0;

        /// <summary>
        /// The helper providers are created without a source. Each method assigns this provider's
        /// Source to a helper just before using it, so a changed Source takes effect on the next
        /// call.
        /// </summary>
        private WgsSqlRecurrenceProvider recurrenceProvider = new WgsSqlRecurrenceProvider();
        private WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();
        private WgsSqlFolderProvider folderProvider = new WgsSqlFolderProvider();
        /// <summary>
        /// Every command and connection comes from this, so it must be set before any other member
        /// is used.
        /// </summary>
        private WgsSqlProviderSource source;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public WgsSqlAppointmentProvider() {
        }

        /// <summary>
        /// Creates an instance configured with the specified source. The source properties must be set before calling 
        /// the constructor.
        /// </summary>
        /// <param name="accessSource">The configured provider source.</param>
        public WgsSqlAppointmentProvider(WgsSqlProviderSource accessSource) {
			Source = accessSource;
		}

		/// <summary>
		/// Gets or sets the provider source.
		/// </summary>
		public WgsSqlProviderSource Source {
			get { return source; }
			set { source = value; }
		}

		/// <summary>
		/// Adds a new appointment to the message table.
		/// </summary>
		/// <param name="appointment">The appointment to add. The Id property will be set if the operation is successful.</param>
		public override void Add(WgsAppointment appointment) {
			// The timestamp is UTC, with one hour added while the local clock is on daylight
			// saving time. For example, at 15:00 local time in a zone two hours ahead of UTC
			// during DST, this gives 13:00 plus one hour, so 14:00 is stored.
			var now = DateTime.Now;
			if (now.IsDaylightSavingTime()) {
				now = now.ToUniversalTime().AddHours(1);
			}
			else {
				now = now.ToUniversalTime();
			}
			if (appointment.Created == null) {
				appointment.Created = now;
			}
			if (appointment.Modified == null) {
				appointment.Modified = now;
			}

            using (OdbcCommand addCommand = createAddCommand()) {
				// Each step acquires its own pooled connection and releases it before the next.
				// The insert, the ID lookup and the related-record writes share no connection, and
				// no transaction spans them in this method.
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					addCommand.Connection = connection.Item;

					Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, appointment.Name);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Start, appointment.Start);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Duration, appointment.Duration);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Owner, appointment.OwnerId);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Folder, appointment.Folder);
					// Both timestamps are overwritten with now here, so Add never stores a Created
					// or Modified supplied by the caller.
					appointment.Created = now;
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, appointment.Created);
					appointment.Modified = now;
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Modified, appointment.Modified);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Location, appointment.Location);
					Source.SetRequiredParameter(addCommand, (int)AddParameters.Reminder, appointment.Reminder);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.RemindTime, appointment.RemindTime);
					Source.SetRequiredParameter(addCommand, (int)AddParameters.AllDay, appointment.AllDayEvent);
					Source.SetRequiredParameter(addCommand, (int)AddParameters.Private, appointment.Private);
					// The recurrence row is inserted first so its Id exists to go into the
					// Recurrence column. Without a recurrence, noRecurrenceId is stored.
					var recurrence = noRecurrenceId;
					if (appointment.Recurrence != null) {
						recurrenceProvider.Source = Source;
						recurrenceProvider.Add(appointment.Recurrence);
						recurrence = appointment.Recurrence.Id;
					}
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Recurrence, recurrence);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.BusyStatus, appointment.BusyStatus);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Categories, appointment.Categories);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.After, appointment.After);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.NextReminder, appointment.NextReminder);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.LabelColour, appointment.LabelColor);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.OptionalAttendees, appointment.OptionalAttendees);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.RequiredAttendees, appointment.RequiredAttendees);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Contacts, appointment.Contacts);
					// MessageClass is always forced to IPM.Appointment, overwriting the caller's
					// value on both the object and the row.
					appointment.MessageClass = "IPM.Appointment";
					Source.SetOptionalParameter(addCommand, (int)AddParameters.MessageClass, appointment.MessageClass);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription, appointment.FormDescription);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription2, appointment.FormDescription2);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.PriverenTimeZone, appointment.TimeZone);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.GlobalId, appointment.GlobalId);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.SequenceNumber, appointment.SequenceNumber);
					// Importance is stored as the enum's integer value, and a NULL is read back as
					// WgsImportance.Normal.
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Importance, (int)appointment.Importance);
					// FlagDueBy is stored as a plain UTC DateTime without its offset, and
					// readAppointment restores it with a zero offset. For example, 10:00 at +02:00
					// is stored as 08:00 and read back as 08:00 at +00:00, the same instant.
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FlagDueBy, appointment.FlagDueBy == null ? null : new DateTime?(appointment.FlagDueBy.Value.UtcDateTime));
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Organizer, appointment.Organizer);
					addCommand.ExecuteNonQuery();
				}
			}

			// The new ID comes from a second query on a freshly acquired connection. It takes the
			// highest ID whose Owner, Folder and Name equal the values just inserted. ODBC markers
			// are positional, so each "x = ? or (? is null and x is null)" test binds the same
			// value twice. A null value makes only the null test true, and a non-null value makes
			// only the equality true.
			using (OdbcCommand getIdCommand = createGetIdCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getIdCommand.Connection = connection.Item;
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Owner, appointment.OwnerId);
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerIsNull, appointment.OwnerId);
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Folder, appointment.Folder);
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.FolderIsNull, appointment.Folder);
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Name, appointment.Name);
					Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.NameIsNull, appointment.Name);
					// The result becomes the appointment's Id before any note is written, because
					// notes take it as their owner.
					appointment.Id = (int)getIdCommand.ExecuteScalar();
				}
			}

			// Notes are saved only after the Id is known, since each note is tied to it.
			updateAppointmentRelatedRecords(appointment,true);

            if (appointment.Folder != null) {
                folderProvider.Source =Source;
                // The folder's last item update uses the same now as the appointment's timestamps.
                folderProvider.SetLastItemUpdate((int) appointment.Folder, (DateTime) now);
            }
		}

		/// <summary>
		/// Deletes the specified appointment. This action cannot be undone.
		/// </summary>
		/// <param name="appointment">The appointment to delete.</param>
		public override void Delete(WgsAppointment appointment) {
			// Related records go first. The recurrence is found through the object's Recurrence Id
			// and the notes through its Id, both taken from the object rather than the database.
			deleteAppointmentRelatedRecords(appointment);

            using (OdbcCommand deleteCommand = createDeleteCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					deleteCommand.Connection = connection.Item;
					Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, appointment.Id);
					deleteCommand.ExecuteNonQuery();
				}
			}

		    if (appointment.Folder != null) {
				folderProvider.Source = Source;
				var now = DateTime.Now;
				if (now.IsDaylightSavingTime()) {
					now = now.ToUniversalTime().AddHours(1);
				}
				else {
					now = now.ToUniversalTime();
				}
				folderProvider.SetLastItemUpdate((int)appointment.Folder, now);
			}
		}

		/// <summary>
		/// Deletes the appointment with the specified ID, after reading it and its related records. This action cannot be undone.
		/// </summary>
		/// <param name="id">The ID of the appointment to delete.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validating agaist Utility.IsValidMessageId(id), not null")]		
		[SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "This assembly is deprecated and will not be changed. ")]
        public override void Delete(int id) {
			// Reading the record first supplies the Folder and Recurrence that the delete needs
			// for related records and for the folder timestamp.
			var appointment = GetItem(id);
			Delete(appointment);
		}

		/// <summary>
		/// Deletes all appointments in the specified folder. This action cannot be undone.
		/// </summary>
		/// <param name="folderId">The ID of the folder that contains the appointments to delete.</param>
		public override void DeleteAll(int folderId) {
			var deleteAllCommand = createDeleteAllCommand();

			// Every appointment in the folder is read first so its recurrence and notes can be
			// removed. Once the rows are deleted in one statement, their recurrence IDs can no
			// longer be found.
			var appoints = this.GetItems(folderId);
			foreach (var appoint in appoints) {
				deleteAppointmentRelatedRecords(appoint);
			}
			using (deleteAllCommand) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					deleteAllCommand.Connection = connection.Item;
					// DeleteParameters.Id is index 0, which in this command is its single Folder
					// parameter, so the folder ID is bound there.
					Source.SetRequiredParameter(deleteAllCommand, (int)DeleteParameters.Id, folderId);
					deleteAllCommand.ExecuteNonQuery();
				}
				// The folder's last update time is set even when the folder held no appointments.
				folderProvider.Source = Source;
				var now = DateTime.Now;
				if (now.IsDaylightSavingTime()) {
					now = now.ToUniversalTime().AddHours(1);
				}
				else {
					now = now.ToUniversalTime();
				}
				folderProvider.SetLastItemUpdate(folderId, now);
			}
		}

		/// <summary>
		/// Determines whether an appointment with the specified Id exists.
		/// </summary>
        /// <param name="id">The Id to check for.</param>
		/// <returns>True if the record exists, otherwise false.</returns>
		public override bool Exists(int id) {
			using (OdbcCommand existsCommand = createExistsCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					existsCommand.Connection = connection.Item;
					Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);
					// ExecuteScalar returns null when no row matches, which the nullable cast
					// allows.
					var result = (int?)existsCommand.ExecuteScalar();
					return result != null;
				}
			}
		}

		/// <summary>
		/// Updates an appointment.
		/// </summary>
		/// <param name="appointment">The appointment to update.</param>
		public override void Update(WgsAppointment appointment) {
			// An Id of 0 marks an appointment that has not been stored, so it is added instead and
			// receives a new Id.
			if (appointment.Id == 0) {
				Add(appointment);
				return;
			}

			var now = DateTime.Now;
			if (now.IsDaylightSavingTime()) {
				now = now.ToUniversalTime().AddHours(1);
			}
			else {
				now = now.ToUniversalTime();
			}

			// Related records are saved before the row. The appointment already has its Id, which
			// the notes take as their owner.
			updateAppointmentRelatedRecords(appointment,false);

			OdbcCommand updateCommand = createUpdateCommand();
			using (updateCommand) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					updateCommand.Connection = connection.Item;
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, appointment.Id);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, appointment.Name);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Start, appointment.Start);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Duration, appointment.Duration);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Owner, appointment.OwnerId);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Folder, appointment.Folder);
					// Modified always becomes now, whatever the caller set.
					appointment.Modified = now;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Modified, appointment.Modified);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Location, appointment.Location);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Reminder, appointment.Reminder);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RemindTime, appointment.RemindTime);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.AllDay, appointment.AllDayEvent);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Private, appointment.Private);
					// Update never inserts a recurrence here. updateAppointmentRelatedRecords has
					// already updated it, and only its current Id is written. 0 means none, the
					// same value as noRecurrenceId.
					var recurrence = 0;
					if (appointment.Recurrence != null) {
						recurrence = appointment.Recurrence.Id;
					}
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Recurrence, recurrence);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.BusyStatus, appointment.BusyStatus);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Categories, appointment.Categories);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.After, appointment.After);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.NextReminder, appointment.NextReminder);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.LabelColour, appointment.LabelColor);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OptionalAttendees, appointment.OptionalAttendees);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RequiredAttendees, appointment.RequiredAttendees);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Contacts, appointment.Contacts);
					// As in Add, MessageClass is forced to IPM.Appointment regardless of the
					// caller's value.
					appointment.MessageClass = "IPM.Appointment";
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MessageClass, appointment.MessageClass);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription, appointment.FormDescription);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription2, appointment.FormDescription2);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.PriverenTimeZone, appointment.TimeZone);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.GlobalId, appointment.GlobalId);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.SequenceNumber, appointment.SequenceNumber);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Importance, (int)appointment.Importance);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FlagDueBy, appointment.FlagDueBy == null ? null : new DateTime?(appointment.FlagDueBy.Value.UtcDateTime));
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Organizer, appointment.Organizer);
					updateCommand.ExecuteNonQuery();
				}
			}

			if (appointment.Folder != null) {
				folderProvider.Source = Source;
				folderProvider.SetLastItemUpdate((int)appointment.Folder, now);
			}
		}

		/// <summary>
		/// Gets the specified appointment.
		/// </summary>
		/// <param name="id">The message ID of the requested appointment.</param>
		/// <returns>The specified appointment.</returns>
		public override WgsAppointment GetItem(int id) {
			var appointment = new WgsAppointment();
			GetItem(id, appointment);
			return appointment;
		}

		/// <summary>
		/// Gets the specified appointment. Any preexisting data in the appointment parameter will be either replaced or discarded. 
		/// If the record does not exist, no changes are made to the appointment.
		/// </summary>
		/// <param name="id">The message ID of the requested appointment.</param>
		/// <param name="appointment">A reference to the appointment object to be populated with data from the record in the database.</param>
		public override void GetItem(int id, WgsAppointment appointment) {
			using (OdbcCommand getCmd = createGetAppointmentCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					Source.SetRequiredParameter(getCmd, (int)GetAppointmentParameters.Id, id);
					using (OdbcDataReader reader = getCmd.ExecuteReader()) {
						if (reader.Read()) {
							readAppointment(reader, appointment);
						}
					}
				}
			}
			// This runs even when no row was found. In that case a recurrence already on the
			// unchanged object is reloaded and AppointmentProvider is set.
			readAppointmentRelatedRecords(appointment);
		}

		/// <summary>
		/// Gets all appointments in the specified folder.
		/// </summary>
		/// <param name="folderId">The ID of the requested folder.</param>
		/// <returns>A collection of appointments.</returns>
		public override WgsAppointmentCollection GetItems(int folderId) {
			var appointments = new WgsAppointmentCollection();
			GetItems(folderId, appointments);
			return appointments;
		}

		/// <summary>
		/// Gets all appointments in the specified folder. Any preexisting data in the appointment collection parameter will be left unchanged and new
		/// items will be appended to it.
		/// </summary>
		/// <param name="folderId">The ID of the requested folder.</param>
		/// <param name="appointments">A reference to the appointments object to be populated with data from the records in the database.</param>
		public override void GetItems(int folderId, WgsAppointmentCollection appointments) {
			using (OdbcCommand getCmd = createGetAppointmentsCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					Source.SetRequiredParameter(getCmd, (int)GetAppointmentParameters.Id, folderId);
					using (OdbcDataReader reader = getCmd.ExecuteReader()) {
						while (reader.Read()) {
							var appoint = new WgsAppointment();
							readAppointment(reader, appoint);
							appointments.Add(appoint);
						}
					}
				}
			}

			// The loop covers the whole collection, so appointments that were in it before the
			// call also have their recurrence reloaded. It runs after the reader and its
			// connection are released.
			foreach (var appointment in appointments) {
				readAppointmentRelatedRecords(appointment);
			}
		}

		/// <summary>
		/// Gets all appointments that have been modified since the specified date. The specified date is exclusive (greater than, not greater than or equal to).
		/// </summary>
		/// <param name="folderId">The ID of the folder that contains the message.</param>
		/// <param name="rangeStart">The date after which messages should no longer be considered modified. For example, to get all messages that have been modified in the last 24 hours, specify DateTime.Now.AddHours(-24).</param>
		/// <returns>A collection of messages modified since the specified date.</returns>
		public override WgsAppointmentCollection GetModifiedItems(int folderId, DateTime rangeStart) {
			var appointments = new WgsAppointmentCollection();
			GetModifiedItems(folderId, rangeStart, appointments);
			return appointments;
		}

		/// <summary>
		/// Gets all appointments that have been modified since the specified date. The specified date is exclusive (greater than, not greater than or equal to).
		/// </summary>
		/// <param name="folderId">The ID of the folder that contains the message.</param>
		/// <param name="rangeStart">The date after which appointments should no longer be considered modified. For example, to get all appointments that have been modified in the last 24 hours, specify DateTime.Now.AddHours(-24).</param>
		/// <param name="appointments">A reference to the appointments collection to be populated with data from the records in the database.</param>
		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsAppointmentCollection appointments) {
			using (OdbcCommand getCmd = createGetModifiedItemsCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					Source.SetRequiredParameter(getCmd, (int)GetModifiedItemsParameters.Folder, folderId);
					// SQL Server's datetime type cannot hold values before the year 1753, so an
					// earlier rangeStart such as DateTime.MinValue is raised to that minimum. The
					// query uses Modified > ?, so the bound itself is excluded.
					DateTime t = new DateTime(1753, 1, 1, 0, 0, 0);
					if (rangeStart < t) {
						Source.SetRequiredParameter(getCmd, (int)GetModifiedItemsParameters.Modified, t);
					} else {
						Source.SetRequiredParameter(getCmd, (int)GetModifiedItemsParameters.Modified, rangeStart);
					}
					
					using (OdbcDataReader reader = getCmd.ExecuteReader()) {
						while (reader.Read()) {
							var message = new WgsAppointment();
							readAppointment(reader, message);
							appointments.Add(message);
						}
					}
				}
			}

			foreach (var appointment in appointments) {
				readAppointmentRelatedRecords(appointment);
			}
		}

		/// <summary>
		/// Gets all appointments in the specified folder within the specified date.
		/// </summary>
		/// <param name="folderId">The ID of the requested folder.</param>
		/// <param name="rangeStart">Start of the date range.</param>
		/// <param name="rangeEnd">End of the date range.</param>
		/// <returns>A collection of appointments.</returns>
		public override WgsAppointmentCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd) {
			var appointments = new WgsAppointmentCollection();
			GetItemsByDate(folderId, rangeStart, rangeEnd, appointments);
			return appointments;
		}

		/// <summary>
		/// Gets all appointments in the specified folder within the specified date range. Any preexisting data in the appointment collection parameter 
		/// will be left unchanged and new items will be appended to it.
		/// </summary>
		/// <param name="folderId">The ID of the requested folder.</param>
		/// <param name="rangeStart">Start of the date range.</param>
		/// <param name="rangeEnd">End of the date range.</param>
		/// <param name="appointments">A reference to the appointment object to be populated with data from the records in the database.</param>
		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsAppointmentCollection appointments) {
			using (OdbcCommand getCmd = createGetItemsByDateCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.Id, folderId);

					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_AppointmentStart, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_AppointmentStart, rangeEnd);
					
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_AppointmentEnd, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_AppointmentEnd, rangeEnd);

					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceNoEndDate, rangeEnd);
					
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_RecurrenceEnd, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceEnd, rangeEnd);
					
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_AppointmentStartBefore, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_AppointmentEndAfter, rangeEnd);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceEndAfter, rangeEnd);

					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionStart, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionStart, rangeEnd);

					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionEnd, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEnd, rangeEnd);

					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionStartBefore, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEndAfter, rangeEnd);

					using (OdbcDataReader reader = getCmd.ExecuteReader()) {
						while (reader.Read()) {
							var appointment = new WgsAppointment();
							readAppointment(reader, appointment);
							appointments.Add(appointment);
						}
					}
				}
			}

			foreach (var appointment in appointments) {
				readAppointmentRelatedRecords(appointment);
			}
		}

		/// <summary>
		/// Gets the total number of appointments in the specified folder.
		/// </summary>
		/// <param name="folderId">ID of the folder to return the item count for.</param>
		/// <returns>The count of appointments.</returns>
		public override int GetItemCount(int folderId) {
			using (OdbcCommand getCmd = createGetItemCountCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					Source.SetRequiredParameter(getCmd, (int)GetItemCountParameter.Folder, folderId);
					return (int)getCmd.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Gets the number of appointments in the specified folder with a creation date greater than or equal to the specified date.
		/// </summary>
		/// <param name="folderId">ID of the folder to return the item count for.</param>
		/// <param name="rangeStart">Inclusive start of the date range. The earliest possible date is 1/1/1753 12:00:00 AM.</param>
		/// <returns>The count of appointments.</returns>
		public override int GetItemCount(int folderId, DateTime rangeStart) {
			using (OdbcCommand getCmd = createGetItemCountDateCommand()) {
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
					getCmd.Connection = connection.Item;
					// Parameters land by index, Folder at 0 and Create at 1, which matches the
					// marker order in createGetItemCountDateCommand rather than the order of these
					// calls. rangeStart is passed without the clamp used by GetModifiedItems.
					Source.SetRequiredParameter(getCmd, (int)GetItemCountParameter.Create, rangeStart);
					Source.SetRequiredParameter(getCmd, (int)GetItemCountParameter.Folder, folderId);
					return (int)getCmd.ExecuteScalar();
				}
			}
		}
		
		/// <summary>
		/// Each member's value is the zero-based position of a marker in createAddCommand. ODBC
		/// binds by position, not by name, so this order, the AddParameter calls and the ? markers
		/// must all match. Reordering one of them puts values into the wrong columns.
		/// </summary>
		private enum AddParameters {
			Name,
			Start,
			Duration,
			Owner,
			Folder,
			Created,
			Modified,
			Location,
			Reminder,
			RemindTime,
			AllDay,
			Private,
			Recurrence,
			BusyStatus,
			Categories,
			After,
			NextReminder,
			LabelColour,
			OptionalAttendees,
			RequiredAttendees,
			Contacts,
			MessageClass,
			FormDescription,
			FormDescription2,
			PriverenTimeZone,
			GlobalId,
			SequenceNumber,
			Importance,
			FlagDueBy,
			Organizer
		}

		/// <summary>
		/// Values are column ordinals in the select lists of the four get commands, which all list
		/// the same columns in this order, starting with ID.
		/// </summary>
		private enum AppointmentField {
			Id,
			Name,
			Start,
			Duration,
			Owner,
			Folder,
			Created,
			Modified,
			Location,
			Reminder,
			RemindTime,
			AllDay,
			Private,
			Recurrence,
			BusyStatus,
			Categories,
			After,
			NextReminder,
			LabelColour,
			OptionalAttendees,
			RequiredAttendees,
			Contacts,
			MessageClass,
			FormDescription,
			FormDescription2,
			PriverenTimeZone,
			GlobalId,
			SequenceNumber,
			Importance,
			FlagDueBy,
			Organizer
		}

		private enum DeleteParameters {
			Id
		}

		private enum ExistsParameters {
			Id
		}

		private enum GetAppointmentParameters {
			Id
		}

		private enum GetIdParameters {
			Owner,
			OwnerIsNull,
			Folder,
			FolderIsNull,
			Name,
			NameIsNull
		}

		private enum GetItemCountParameter {
			Folder,
			Create
		}

		/// <summary>
		/// Every marker in createGetItemsByDateCommand has its own member, so the same range bound
		/// is passed several times. The order follows the markers in the query text.
		/// </summary>
		private enum GetItemsByDateParameters {
			//Id contains FolderId
			Id,
			//The RangeStart parameter is matched to the AppointmentStart column
			RangeStart_AppointmentStart,
			//The RangeEnd parameter is matched to the AppointmentStart column
			RangeEnd_AppointmentStart,
			//The RangeStart parameter is matched to the AppointmentEnd column
			RangeStart_AppointmentEnd,
			//The RangeEnd parameter is matched to the AppointmentEnd column
			RangeEnd_AppointmentEnd,
			//The RangeEnd parameter is matched to the AppointmentStart column of recurrences without an end date
			RangeEnd_RecurrenceNoEndDate,
			//The RangeStart parameter is matched to the RecurrenceEnd column
			RangeStart_RecurrenceEnd,
			//The RangeEnd parameter is matched to the RecurrenceEnd column
			RangeEnd_RecurrenceEnd,
			//The RangeStart parameter is matched to the AppointmentStart being before this date
			RangeStart_AppointmentStartBefore,
			//The RangeEnd parameter is matched to the AppointmentEnd being after this date
			RangeEnd_AppointmentEndAfter,
			//The RangeEnd parameter is matched to the RecurrenceEndDate being after this date
			RangeEnd_RecurrenceEndAfter,
			//The RangeStart parameter is matched to the RecurrenceExceptionStart column
			RangeStart_RecurrenceExceptionStart,
			//The RangeEnd parameter is matched to the RecurrenceExceptionStart column
			RangeEnd_RecurrenceExceptionStart,
			//The RangeStart parameter is matched to the RecurrenceExceptionEnd column
			RangeStart_RecurrenceExceptionEnd,
			//The RangeEnd parameter is matched to the RecurrenceExceptionEnd column
			RangeEnd_RecurrenceExceptionEnd,
			//The RangeStart parameter is matched to the RecurrenceExceptionStart being before this date
			RangeStart_RecurrenceExceptionStartBefore,
			//The RangeEnd parameter is matched to the RecurrenceExceptionEnd being after this date
			RangeEnd_RecurrenceExceptionEndAfter
		}

		private enum GetModifiedItemsParameters {
			Folder,
			Modified
		}

		/// <summary>
		/// Id is last because the where clause's marker follows every set marker in
		/// createUpdateCommand. Created has no member, so an update never changes the stored
		/// creation time.
		/// </summary>
		private enum UpdateParameters {
			Name,
			Start,
			Duration,
			Owner,
			Folder,
			Modified,
			Location,
			Reminder,
			RemindTime,
			AllDay,
			Private,
			Recurrence,
			BusyStatus,
			Categories,
			After,
			NextReminder,
			LabelColour,
			OptionalAttendees,
			RequiredAttendees,
			Contacts,
			MessageClass,
			FormDescription,
			FormDescription2,
			PriverenTimeZone,
			GlobalId,
			SequenceNumber,
			Importance,
			FlagDueBy,
			Organizer,
			Id
		}

        #region Create Commands

        private OdbcCommand createAddCommand() {
			OdbcCommand result = new OdbcCommand("insert into Appointments ([Name], Start, Duration, Owner, Folder, Created, Modified, Location, Reminder, RemindTime, AllDay, Private, Recurrence, BusyStatus, Categories, After, NextReminder, LabelColour, OptionalAttendees, RequiredAttendees, Contacts, MessageClass, FormDescription, FormDescription2, PriverenTimeZone, GlobalId, SequenceNumber, Importance, FlagDueBy, Organizer ) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			Source.AddParameter(result, "Name", OdbcType.NVarChar);
			Source.AddParameter(result, "Start", OdbcType.DateTime);
			Source.AddParameter(result, "Duration", OdbcType.Int);
			Source.AddParameter(result, "Owner", OdbcType.Int);
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "Created", OdbcType.DateTime);
			Source.AddParameter(result, "Modified", OdbcType.DateTime);
			Source.AddParameter(result, "Location", OdbcType.NVarChar);
			Source.AddParameter(result, "Reminder", OdbcType.Bit);
			Source.AddParameter(result, "RemindTime", OdbcType.Int);
			Source.AddParameter(result, "AllDay", OdbcType.Bit);
			Source.AddParameter(result, "Private", OdbcType.Bit);
			Source.AddParameter(result, "Recurrence", OdbcType.Int);
			Source.AddParameter(result, "BusyStatus", OdbcType.Int);
			Source.AddParameter(result, "Categories", OdbcType.NVarChar);
			Source.AddParameter(result, "After", OdbcType.DateTime);
			Source.AddParameter(result, "NextReminder", OdbcType.DateTime);
			Source.AddParameter(result, "LabelColour", OdbcType.Int);
			Source.AddParameter(result, "OptionalAttendees", OdbcType.NVarChar);
			Source.AddParameter(result, "RequiredAttendees", OdbcType.NVarChar);
			Source.AddParameter(result, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(result, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(result, "FormDescription", OdbcType.NVarChar);
			Source.AddParameter(result, "FormDescription2", OdbcType.NVarChar);
			Source.AddParameter(result, "PriverenTimeZone", OdbcType.NVarChar);
			Source.AddParameter(result, "GlobalId", OdbcType.NVarChar);
			Source.AddParameter(result, "SequenceNumber", OdbcType.NVarChar);
			Source.AddParameter(result, "Importance", OdbcType.Int);
			Source.AddParameter(result, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(result, "Organizer", OdbcType.VarChar);

			return result;
		}

		private OdbcCommand createDeleteCommand() {
			OdbcCommand result = new OdbcCommand("delete from Appointments where (ID = ?)");
			Source.AddParameter(result, "ID", OdbcType.Int);
			return result;
		}

		private OdbcCommand createDeleteAllCommand() {
			OdbcCommand result = new OdbcCommand("delete from Appointments where (Folder = ?)");
			Source.AddParameter(result, "Folder", OdbcType.Int);
			return result;
		}

		private OdbcCommand createExistsCommand() {
			OdbcCommand result = new OdbcCommand("select [ID] from Appointments where ([ID] = ?)");
			Source.AddParameter(result, "ID", OdbcType.Int);
			return result;
		}

		private OdbcCommand createGetIdCommand() {
			// Each column appears as an equality plus a null test, so a null Owner, Folder or Name
			// still matches a row whose column is NULL, which plain "=" would not.
			OdbcCommand result = new OdbcCommand("select max([ID]) from Appointments where ((Owner = ? or (? is null and Owner is null)) and (Folder = ? or (? is null and Folder is null)) and (Name = ? or (? is null and Name is null)))");
			Source.AddParameter(result, "Owner", OdbcType.Int);
			Source.AddParameter(result, "OwnerIsNull", OdbcType.Int);
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "FolderIsNull", OdbcType.Int);
			Source.AddParameter(result, "Name", OdbcType.NVarChar);
			Source.AddParameter(result, "NameIsNull", OdbcType.NVarChar);
			return result;
		}

		private OdbcCommand createUpdateCommand() {
			OdbcCommand result = new OdbcCommand("update Appointments set Name = ?, Start = ?, Duration = ?, Owner = ?, Folder = ?, Modified = ?, Location = ?, Reminder = ?, RemindTime = ?, AllDay = ?, Private = ?, Recurrence = ?, BusyStatus = ?, Categories = ?, After = ?, NextReminder = ?, LabelColour = ?, OptionalAttendees = ?, RequiredAttendees = ?, Contacts = ?, MessageClass = ?, FormDescription = ?, FormDescription2 = ?, PriverenTimeZone = ?, GlobalId = ?, SequenceNumber = ?, Importance = ?, FlagDueBy = ?, Organizer = ? where ([ID] = ? )");
			Source.AddParameter(result, "Name", OdbcType.NVarChar);
			Source.AddParameter(result, "Start", OdbcType.DateTime);
			Source.AddParameter(result, "Duration", OdbcType.Int);
			Source.AddParameter(result, "Owner", OdbcType.Int);
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "Modified", OdbcType.DateTime);
			Source.AddParameter(result, "Location", OdbcType.NVarChar);
			Source.AddParameter(result, "Reminder", OdbcType.Bit);
			Source.AddParameter(result, "RemindTime", OdbcType.Int);
			Source.AddParameter(result, "AllDay", OdbcType.Bit);
			Source.AddParameter(result, "Private", OdbcType.Bit);
			Source.AddParameter(result, "Recurrence", OdbcType.Int);
			Source.AddParameter(result, "BusyStatus", OdbcType.Int);
			Source.AddParameter(result, "Categories", OdbcType.NVarChar);
			Source.AddParameter(result, "After", OdbcType.DateTime);
			Source.AddParameter(result, "NextReminder", OdbcType.DateTime);
			Source.AddParameter(result, "LabelColour", OdbcType.Int);
			Source.AddParameter(result, "OptionalAttendees", OdbcType.NVarChar);
			Source.AddParameter(result, "RequiredAttendees", OdbcType.NVarChar);
			Source.AddParameter(result, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(result, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(result, "FormDescription", OdbcType.NVarChar);
			Source.AddParameter(result, "FormDescription2", OdbcType.NVarChar);
			Source.AddParameter(result, "PriverenTimeZone", OdbcType.NVarChar);
			Source.AddParameter(result, "GlobalId", OdbcType.NVarChar);
			Source.AddParameter(result, "SequenceNumber", OdbcType.Int);
			Source.AddParameter(result, "Importance", OdbcType.Int);
			Source.AddParameter(result, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(result, "Organizer", OdbcType.NVarChar);
			Source.AddParameter(result, "ID", OdbcType.Int);
			return result;
		}

		private OdbcCommand createGetAppointmentCommand() {
			OdbcCommand result = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where ([ID] = ?)");
			Source.AddParameter(result, "ID", OdbcType.Int);
			return result;
		}

		private OdbcCommand createGetAppointmentsCommand() {
			OdbcCommand result = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where (Folder = ?)");
			Source.AddParameter(result, "Folder", OdbcType.Int);
			return result;
		}

		private OdbcCommand createGetModifiedItemsCommand() {
			OdbcCommand result = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where (Folder = ? AND Modified > ?)");
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "Modified", OdbcType.DateTime);
			return result;
		}

		/// <summary>
		/// Matches appointments in the folder that touch the range in any of these ways. They start
		/// or end inside it, and BETWEEN is inclusive at both ends. They are never-ending
		/// recurrences that started by the range end. Their recurrence's last occurrence ends
		/// within a day of the range. They span the whole range. Or a non-deleted exception of
		/// their recurrence starts, ends or spans inside it. The left join keeps non-recurring
		/// appointments. Their Recurrences columns are NULL, so the recurrence tests never match
		/// them.
		/// </summary>
		private OdbcCommand createGetItemsByDateCommand() {
			// The recurrence end combines the date part of PatternEndDate with the time of day of
			// EndTime. A PatternEndDate at 09:15 on some day and an EndTime of 17:30 give 17:30 on
			// that day. DATEDIFF against 0 counts whole days from SQL Server's base date, so
			// adding that count back truncates to midnight. "? - 1" and "? + 1" widen the range by
			// one day on each side.
			OdbcCommand result = new OdbcCommand("SELECT Appointments.[ID], Appointments.[Name], Appointments.[Start], Appointments.[Duration],        Appointments.[Owner], Appointments.[Folder], Appointments.[Created], Appointments.[Modified],        Appointments.[Location], Appointments.[Reminder], Appointments.[RemindTime],        Appointments.[AllDay], Appointments.[Private], Appointments.[Recurrence], Appointments.[BusyStatus],        Appointments.[Categories], Appointments.[After], Appointments.[NextReminder], Appointments.[LabelColour],        Appointments.[OptionalAttendees], Appointments.[RequiredAttendees], Appointments.[Contacts],        Appointments.[MessageClass], Appointments.[FormDescription], Appointments.[FormDescription2],        Appointments.[PriverenTimeZone], Appointments.[GlobalId], Appointments.[SequenceNumber], Appointments.[Importance],        Appointments.[FlagDueBy], Appointments.[Organizer] FROM Appointments " +
				"LEFT JOIN Recurrences ON Appointments.Recurrence = Recurrences.ID" +
				" WHERE Folder = ? " +
				" AND " +
					" (" +
					" Appointments.Start BETWEEN ? AND ?" + // Appointment occurs in the range
					" OR DATEADD(minute, Appointments.Duration, Appointments.Start) BETWEEN ? AND ?" + // Appointment ends in the range
					" OR (Recurrences.NoEndDate = 1 AND Appointments.Start <= ?)" + // Recurring appointment that never ends
					" OR (DATEADD(day, DATEDIFF(day, 0, Recurrences.PatternEndDate), 0) + DATEADD(day, DATEDIFF(day, Recurrences.EndTime, 0), Recurrences.EndTime)) BETWEEN ? - 1 AND ? + 1" + // Recurring appointment ends in the range (removing time that is usually (unless it's the end of the day) specified to compensate for SQL rounding)
					" OR (" + // Recurring appointment that began before and ends after the range
					" Appointments.Start < ?" +
					" AND" +
					" (" +
					"DATEADD(minute, Appointments.Duration, Appointments.Start) > ?" + // Non-recurring appointment that ends afer the range
					" OR" +
					"((DATEADD(day, DATEDIFF(day, 0, Recurrences.PatternEndDate), 0) + DATEADD(day, DATEDIFF(day, Recurrences.EndTime, 0), Recurrences.EndTime)) + 1) > ?" + // Recurring appointment that ends after the range (removing time that is usually (unless it's the end of the day) specified to compensate for SQL rounding)
					")" +
					")" +
					" OR exists" +
					" (" +
					" select *" +
					" from RecurrenceExceptions" +
					" where Recurrences.ID = RecurrenceExceptions.Recurrence " +
					" AND RecurrenceExceptions.Deleted = 0" + // Exceptions are looked up by recurrence id, rather than appointment id.
					" AND" +
					" (" +
					" RecurrenceExceptions.Start BETWEEN ? AND ?" + // Recurring appointment exception occurs in the range
					" OR DATEADD(minute, RecurrenceExceptions.Duration, RecurrenceExceptions.Start) BETWEEN ? AND ?" + // Recurring appointment exception ends in the range
					" OR (RecurrenceExceptions.Start < ? AND DATEADD(minute, RecurrenceExceptions.Duration, RecurrenceExceptions.Start) > ?)" + // Recurring appointment exception that began before and ends after the range
					" )" +
					" )" +
					" ) "
				);
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "RangeStart_AppointmentStart", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_AppointmentStart", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_AppointmentEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_AppointmentEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceNoEndDate", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_RecurrenceEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_AppointmentStartBefore", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_AppointmentEndAfter", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceEndAfter", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_RecurrenceExceptionStart", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceExceptionStart", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_RecurrenceExceptionEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceExceptionEnd", OdbcType.DateTime);
			Source.AddParameter(result, "RangeStart_RecurrenceExceptionStartBefore", OdbcType.DateTime);
			Source.AddParameter(result, "RangeEnd_RecurrenceExceptionEndAfter", OdbcType.DateTime);
			return result;
		}

		private OdbcCommand createGetItemCountCommand() {
			OdbcCommand result = new OdbcCommand("select count(ID) from Appointments  where (Folder = ?)");
			Source.AddParameter(result, "Folder", OdbcType.Int);
			return result;
		}

		private OdbcCommand createGetItemCountDateCommand() {
			OdbcCommand result = new OdbcCommand("select count(ID) from Appointments  where (Folder = ? and Created >= ?)");
			Source.AddParameter(result, "Folder", OdbcType.Int);
			Source.AddParameter(result, "Created", OdbcType.DateTime);
			return result;
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// Null text columns such as Name, Location, Categories, attendees, Contacts, MessageClass,
		/// the form descriptions and TimeZone leave the property unchanged. Nullable numbers and
		/// dates are set to null instead. An object reused through GetItem(int, WgsAppointment)
		/// therefore keeps old text wherever the row has none.
		/// </summary>
		private void readAppointment(OdbcDataReader reader, WgsAppointment appointment) {
			appointment.Id = reader.GetInt32((int)AppointmentField.Id);
			if (!reader.IsDBNull((int)AppointmentField.Name)) {
				appointment.Name = reader.GetString((int)AppointmentField.Name);
			}
			if (!reader.IsDBNull((int)AppointmentField.Start)) {
				appointment.Start = reader.GetDateTime((int)AppointmentField.Start);
			}
			else {
				appointment.Start = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Duration)) {
				appointment.Duration = reader.GetInt32((int)AppointmentField.Duration);
			}
			else {
				appointment.Duration = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Owner)) {
				appointment.OwnerId = reader.GetInt32((int)AppointmentField.Owner);
			}
			else {
				appointment.OwnerId = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Folder)) {
				appointment.Folder = reader.GetInt32((int)AppointmentField.Folder);
			}
			else {
				appointment.Folder = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Created)) {
				// Created and Modified pass through Utility.FixUTC_DST when read, while the other
				// dates are returned as stored.
				appointment.Created = Utility.FixUTC_DST(new DateTime?(reader.GetDateTime((int)AppointmentField.Created)));
			}
			else {
				appointment.Created = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Modified)) {
				appointment.Modified = Utility.FixUTC_DST(new DateTime?(reader.GetDateTime((int)AppointmentField.Modified)));
			}
			else {
				appointment.Modified = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Location)) {
				appointment.Location = reader.GetString((int)AppointmentField.Location);
			}
			// Reminder, AllDay and Private are read without a null check, so these columns must
			// hold a value; GetBoolean throws on NULL.
			appointment.Reminder = reader.GetBoolean((int)AppointmentField.Reminder);
			if (!reader.IsDBNull((int)AppointmentField.RemindTime)) {
				appointment.RemindTime = reader.GetInt32((int)AppointmentField.RemindTime);
			}
			else {
				appointment.RemindTime = null;
			}
			appointment.AllDayEvent = reader.GetBoolean((int)AppointmentField.AllDay);
			appointment.Private = reader.GetBoolean((int)AppointmentField.Private);
			// Only return a recurrence if the id is non-zero.
			if (!reader.IsDBNull((int)AppointmentField.Recurrence)) {
				var recurrence = reader.GetInt32((int)AppointmentField.Recurrence);
				// A NULL or 0 Recurrence leaves the property as it was rather than clearing it.
				if (recurrence != 0) {
					appointment.Recurrence = new WgsRecurrence();
					appointment.Recurrence.Id = recurrence;
				}
			}
			if (!reader.IsDBNull((int)AppointmentField.BusyStatus)) {
				appointment.BusyStatus = reader.GetInt32((int)AppointmentField.BusyStatus);
			}
			else {
				appointment.BusyStatus = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Categories)) {
				appointment.Categories = reader.GetString((int)AppointmentField.Categories);
			}
			if (!reader.IsDBNull((int)AppointmentField.After)) {
				appointment.After = reader.GetDateTime((int)AppointmentField.After);
			}
			else {
				appointment.After = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.NextReminder)) {
				appointment.NextReminder = reader.GetDateTime((int)AppointmentField.NextReminder);
			}
			else {
				appointment.NextReminder = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.LabelColour)) {
				appointment.LabelColor = reader.GetInt32((int)AppointmentField.LabelColour);
			}
			else {
				appointment.LabelColor = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.OptionalAttendees)) {
				appointment.OptionalAttendees = reader.GetString((int)AppointmentField.OptionalAttendees);
			}
			if (!reader.IsDBNull((int)AppointmentField.RequiredAttendees)) {
				appointment.RequiredAttendees = reader.GetString((int)AppointmentField.RequiredAttendees);
			}
			if (!reader.IsDBNull((int)AppointmentField.Contacts)) {
				appointment.Contacts = reader.GetString((int)AppointmentField.Contacts);
			}
			if (!reader.IsDBNull((int)AppointmentField.MessageClass)) {
				appointment.MessageClass = reader.GetString((int)AppointmentField.MessageClass);
			}
			if (!reader.IsDBNull((int)AppointmentField.FormDescription)) {
				appointment.FormDescription = reader.GetString((int)AppointmentField.FormDescription);
			}
			if (!reader.IsDBNull((int)AppointmentField.FormDescription2)) {
				appointment.FormDescription2 = reader.GetString((int)AppointmentField.FormDescription2);
			}
			if (!reader.IsDBNull((int)AppointmentField.PriverenTimeZone)) {
				appointment.TimeZone = reader.GetString((int)AppointmentField.PriverenTimeZone);
			}
			if (!reader.IsDBNull((int)AppointmentField.GlobalId)) {
				appointment.GlobalId = reader.GetString((int)AppointmentField.GlobalId);
			}
			else {
				appointment.GlobalId = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.SequenceNumber)) {
				appointment.SequenceNumber = reader.GetInt32((int)AppointmentField.SequenceNumber);
			}
			else {
				// Missing values get fixed defaults: SequenceNumber 0 here, and Importance Normal
				// and Organizer an empty string below. GlobalId becomes null.
				appointment.SequenceNumber = 0;
			}
			if (!reader.IsDBNull((int)AppointmentField.Importance)) {
				appointment.Importance = (WgsImportance)reader.GetInt32((int)AppointmentField.Importance);
			}
			else {
				appointment.Importance = WgsImportance.Normal;
			}
			if (!reader.IsDBNull((int)AppointmentField.FlagDueBy)) {
				var dateTime = reader.GetDateTime((int)AppointmentField.FlagDueBy);
				appointment.FlagDueBy = new DateTimeOffset(dateTime, TimeSpan.Zero);
			}
			else {
				appointment.FlagDueBy = null;
			}
			if (!reader.IsDBNull((int)AppointmentField.Organizer)) {
				appointment.Organizer = reader.GetString((int)AppointmentField.Organizer);
			}
			else {
				appointment.Organizer = string.Empty;
			}
		}

		private void updateAppointmentRelatedRecords(WgsAppointment appointment, bool newAppointment) {
			// For a new appointment, Add has already inserted the recurrence, so it is updated
			// only for an existing one.
			if (!newAppointment && appointment.Recurrence != null) {
				recurrenceProvider.Source = Source;
				recurrenceProvider.Update(appointment.Recurrence);
			}

			noteProvider.Source = Source;
			// Deleted notes are removed from the database and then cleared from the collection, so
			// a later save does not delete them again.
			foreach (var note in appointment.Notes.DeletedItems) {
				noteProvider.Delete(note);
			}
			appointment.Notes.ClearDeletedItems();
			// Every remaining note is tied to this appointment by Id and table name and saved,
			// whether or not it changed.
			foreach (WgsNote note in appointment.Notes) {
				note.OwnerId = appointment.Id;
				note.OwnerTable = "Appointments";
				noteProvider.Update(note);
			}
		}

		private void deleteAppointmentRelatedRecords(WgsAppointment appointment) {
			if (appointment.Recurrence != null) {
				recurrenceProvider.Source = Source;
				recurrenceProvider.Delete(appointment.Recurrence.Id);
			}

			noteProvider.Source = Source;
			// Notes are found by the appointment's Id and the table name, the same pair
			// updateAppointmentRelatedRecords writes onto each note.
			noteProvider.DeleteAll(appointment.Id, "Appointments");
		}

		private void readAppointmentRelatedRecords(WgsAppointment appointment) {
			if (appointment.Recurrence != null) {
				recurrenceProvider.Source = Source;
				// readAppointment sets only a recurrence holding an Id, and this replaces it with
				// the full record.
				appointment.Recurrence = recurrenceProvider.GetItem(appointment.Recurrence.Id);
			}
			// Every appointment returned by the get methods carries a reference back to this
			// provider.
			appointment.AppointmentProvider = this;
		}

		#endregion

		/// <summary>
		/// Exposes the note provider this class uses. This class assigns its Source only before
		/// deleting or saving notes.
		/// </summary>
		internal WgsSqlNoteProvider NoteProvider {
			get {
				return noteProvider;
			}
		}


		/* ********************************************************************
		 * 
		 *     Update of the Modified field
		 * 
		 * *******************************************************************/

        private OdbcCommand setModifiedCommand;
		/// <summary>
		/// Values are marker positions in the statement built by createSstModifiedCommand: Modified
		/// first, ID second. The order in which SetModified assigns them therefore does not matter.
		/// </summary>
		private enum setModifiedParameters {
			Modified,
			AppointmentId
		}

		private void createSstModifiedCommand() {
			setModifiedCommand = new OdbcCommand("update Appointments set Modified = ? where ([ID] = ? )");
			Source.AddParameter(setModifiedCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(setModifiedCommand, "ID", OdbcType.Int);			
		}

		/// <summary>
		/// Sets the Modified datetime for the specified appointment in the database.
		/// </summary>
		/// <param name="now">The date and time for when ModifiedDateTime should be set</param>
		/// <param name="AppointmentID">The unique ID of the appointment to set the Modified field of.</param>
		public void SetModified(DateTime now, int AppointmentID) {
			using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable()) {
				// The command is built once and kept for every later call on this instance. Only
				// its connection and parameter values change between calls.
				if (setModifiedCommand==null) {
					createSstModifiedCommand();
				}

				setModifiedCommand.Connection = connection.Item;
				Source.SetRequiredParameter(setModifiedCommand,(int)setModifiedParameters.AppointmentId,AppointmentID);
				Source.SetRequiredParameter(setModifiedCommand,(int)setModifiedParameters.Modified,now);
				setModifiedCommand.ExecuteNonQuery();
			}
		}
		
	}
}
