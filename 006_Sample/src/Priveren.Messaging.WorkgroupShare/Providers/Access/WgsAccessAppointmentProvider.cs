/*
 * Stores appointments in the Appointments table of an Access database reached over ODBC, and reads
 * them back into WgsAppointment objects. Each public operation locks the shared connection, builds
 * its parameterised command on first use and caches it, binds values by position, and runs it.
 * Writes keep related data in step: recurrences through a recurrence provider, notes through a
 * note provider, and the parent folder's last-update time through a folder provider, each pointed
 * at the same Source before use. Reads fill each appointment with readAppointment, then a second
 * pass swaps the bare recurrence Id for the full recurrence record.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Appointment provider backed by an Access database. Source must be set before any database
	/// method runs, because each one reaches the database through Source.Connection and builds its
	/// commands through Source.
	/// </summary>
	public class WgsAccessAppointmentProvider : WgsAppointmentProvider
	{
		/// <summary>
		/// Value written to the Recurrence column when an appointment has no recurrence;
		/// readAppointment treats a stored 0 as no recurrence, so the two must agree.
		/// </summary>
		private static readonly int noRecurrenceId = 0;
		/// <summary>
		/// Cached commands. Each is null until its create method builds it on first use, and is
		/// then reused. Its Connection is reassigned from Source on every call, so a cached command
		/// follows whatever connection Source holds at that moment.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getAppointmentCommand;
		private OdbcCommand getAppointmentsCommand;
		private OdbcCommand getModifiedItemsCommand;
		private OdbcCommand getItemsByDateCommand;
		private OdbcCommand updateCommand;
		private OdbcCommand getItemCountCommand;
		private OdbcCommand getItemCountDateCommand;
		/// <summary>
		/// Backing field for Source; the helper providers below are given this same Source before
		/// each use, so all work shares one connection.
		/// </summary>
		private WgsAccessProviderSource source;

		/// <summary>
		/// Column ordinals in the select list shared by the get-appointment, get-appointments,
		/// get-modified and get-by-date queries: ID first, then 30 data columns. Reordering either
		/// the enum or any of those select lists breaks readAppointment.
		/// </summary>
		private enum AppointmentField
		{
			Id                                    = 0,
			Name                                  = 1,
			Start                                 = 2,
			Duration                              = 3,
			Owner                                 = 4,
			Folder                                = 5,
			Created                               = 6,
			Modified                              = 7,
			Location                              = 8,
			Reminder                              = 9,
			RemindTime                            = 10,
			AllDay                                = 11,
			Private                               = 12,
			Recurrence                            = 13,
			BusyStatus                            = 14,
			Categories                            = 15,
			After                                 = 16,
			NextReminder                          = 17,
			LabelColour                           = 18,
			OptionalAttendees                     = 19,
			RequiredAttendees                     = 20,
			Contacts                              = 21,
			MessageClass                          = 22,
			FormDescription                       = 23,
			FormDescription2                      = 24,
			PriverenTimeZone					            = 25,
			GlobalId							              = 26,
			SequenceNumber					              = 27,
			Importance						              = 28,
			FlagDueBy							              = 29,
			Organizer							              = 30,
		}
		
		/// <summary>
		/// Parameter positions for the insert. ODBC '?' placeholders are positional, so these
		/// values must follow the column list in createAddCommand and the order in which that
		/// method adds parameters. ID is absent because the row receives its ID on insert.
		/// </summary>
		private enum AddParameters
		{
			Name                                  = 0,
			Start                                 = 1,
			Duration                              = 2,
			Owner                                 = 3,
			Folder                                = 4,
			Created                               = 5,
			Modified                              = 6,
			Location                              = 7,
			Reminder                              = 8,
			RemindTime                            = 9,
			AllDay                                = 10,
			Private                               = 11,
			Recurrence                            = 12,
			BusyStatus                            = 13,
			Categories                            = 14,
			After                                 = 15,
			NextReminder                          = 16,
			LabelColour                           = 17,
			OptionalAttendees                     = 18,
			RequiredAttendees                     = 19,
			Contacts                              = 20,
			MessageClass                          = 21,
			FormDescription                       = 22,
			FormDescription2                      = 23,
			PriverenTimeZone					            = 24,
			GlobalId							              = 25,
			SequenceNumber					              = 26,
			Importance						              = 27,
			FlagDueBy							              = 28,
			Organizer							              = 29,
		}

		/// <summary>
		/// Parameter positions for the update. They match the SET list, and Id comes last (29)
		/// because the WHERE clause's placeholder follows every SET placeholder. Created is absent,
		/// so an update never changes the creation time.
		/// </summary>
		private enum UpdateParameters
		{
			Name                                  = 0,
			Start                                 = 1,
			Duration                              = 2,
			Owner                                 = 3,
			Folder                                = 4,
			Modified                              = 5,
			Location                              = 6,
			Reminder                              = 7,
			RemindTime                            = 8,
			AllDay                                = 9,
			Private                               = 10,
			Recurrence                            = 11,
			BusyStatus                            = 12,
			Categories                            = 13,
			After                                 = 14,
			NextReminder                          = 15,
			LabelColour                           = 16,
			OptionalAttendees                     = 17,
			RequiredAttendees                     = 18,
			Contacts                              = 19,
			MessageClass                          = 20,
			FormDescription                       = 21,
			FormDescription2                      = 22,
			PriverenTimeZone					            = 23,
			GlobalId							              = 24,
			SequenceNumber					              = 25,
			Importance						              = 26,
			FlagDueBy							              = 27,
			Organizer							              = 28,
			Id                                    = 29,
		}

		/// <summary>
		/// Single placeholder for both the delete and delete-all commands; in DeleteAll the folder
		/// id is bound at this position.
		/// </summary>
		private enum DeleteParameters
		{
			Id                                    = 0,
		}

		/// <summary>
		/// Single placeholder of the exists query.
		/// </summary>
		private enum ExistsParameters
		{
			Id                                    = 0,
		}

		/// <summary>
		/// Owner, folder and name positions for the query that finds a newly inserted row's ID.
		/// </summary>
		private enum GetIdParameters
		{
			Owner                                 = 0,
			Folder                                = 1,
			Name                                  = 2,
		}

		/// <summary>
		/// Single placeholder of the get-one-appointment query.
		/// </summary>
		private enum GetAppointmentParameters
		{
			Id                                    = 0,
		}

		/// <summary>
		/// Folder and Modified positions for the modified-items query. GetItems also uses Folder
		/// here, since position 0 is the only placeholder of its query as well.
		/// </summary>
		private enum GetModifiedItemsParameters
		{
			Folder                                = 0,
			Modified                              = 1,
		}

		/// <summary>
		/// Sixteen date placeholders in createGetItemsByDateCommand's SQL, plus the folder id at 0,
		/// in the order they appear in the WHERE clause. The names record which range bound each
		/// one receives and which test it feeds.
		/// </summary>
		private enum GetItemsByDateParameters
		{
			Id                                          = 0,
			RangeStart_AppointmentStart                 = 1,
			RangeEnd_AppointmentStart                   = 2,
			RangeStart_AppointmentEnd                   = 3,
			RangeEnd_AppointmentEnd                     = 4,
			RangeEnd_RecurrenceNoEndDate                = 5,
			RangeStart_RecurrenceEnd                    = 6,
			RangeEnd_RecurrenceEnd                      = 7,
			RangeStart_AppointmentStartBefore           = 8,
			RangeEnd_AppointmentEndAfter                = 9,
			RangeEnd_RecurrenceEndAfter                 = 10,
			RangeStart_RecurrenceExceptionStart         = 11,
			RangeEnd_RecurrenceExceptionStart           = 12,
			RangeStart_RecurrenceExceptionEnd           = 13,
			RangeEnd_RecurrenceExceptionEnd             = 14,
			RangeStart_RecurrenceExceptionStartBefore   = 15,
			RangeEnd_RecurrenceExceptionEndAfter        = 16,
		}

		/// <summary>
		/// Folder at 0 and Create at 1 follow the placeholder order of the count-since-date query;
		/// the plain count query uses only Folder.
		/// </summary>
		private enum GetItemCountParameter
		{
			Folder                                = 0,
			Create                                = 1,
		}

		// The recurrence provider handles parsing and storing of recurrence information.
		private WgsAccessRecurrenceProvider recurrenceProvider = new WgsAccessRecurrenceProvider();

		// The note provider handles parsing and storing of note information.
		private WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();

		// The folder provider is used to ensure that the parent folders' LastItemUpdate field is updated
		// whenever one of its items changes.
		private WgsAccessFolderProvider folderProvider = new WgsAccessFolderProvider();

		/// <summary>
		/// Leaves Source null; it has to be assigned before any database method is called.
		/// </summary>
		public WgsAccessAppointmentProvider()
		{
		}

		/// <summary>
		/// Binds the provider to its database source straight away.
		/// </summary>
		public WgsAccessAppointmentProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		/// <summary>
		/// Provider source that supplies the connection, the parameter helpers and the table-use
		/// counter.
		/// </summary>
		public WgsAccessProviderSource Source
		{
			get
			{
				return source;
			}
			set
			{
				source = value;
			}
		}

		/// <summary>
		/// Inserts the appointment and writes back its Created, Modified, MessageClass and Id. A
		/// recurrence is inserted first so that its Id can go into the row, and notes are saved
		/// afterwards because they need the new Id. Finally the parent folder's last-update time is
		/// moved to the same timestamp.
		/// </summary>
		public override void Add(WgsAppointment appointment)
		{
			// The lock on the connection object covers the whole operation, so the cached commands
			// and their bound values are not changed by another call while in use.
			using (TimedLock.Lock(Source.Connection))
			{
				if (addCommand == null)
				{
					createAddCommand();
				}

				// One timestamp is computed and reused for Created, Modified and the folder's
				// LastItemUpdate, so all three hold the same value.
				DateTime utcNow = DateTime.Now;
				if (utcNow.IsDaylightSavingTime())
				{
					utcNow = utcNow.ToUniversalTime().AddHours(1);
				}
				else
				{
					utcNow = utcNow.ToUniversalTime();
				}

				addCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, appointment.Name);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Start, appointment.Start);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Duration, appointment.Duration);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Owner, appointment.OwnerId);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Folder, appointment.Folder);
				// Created and Modified are assigned on the appointment as well as bound, so after
				// Add the caller's object matches the stored row.
				appointment.Created = utcNow;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, appointment.Created);
				appointment.Modified = utcNow;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Modified, appointment.Modified);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Location, appointment.Location);
				// Reminder, AllDay and Private go through SetRequiredParameter; readAppointment
				// reads these three columns with no null check, so they must always hold a value.
				Source.SetRequiredParameter(addCommand, (int)AddParameters.Reminder, appointment.Reminder);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.RemindTime, appointment.RemindTime);
				Source.SetRequiredParameter(addCommand, (int)AddParameters.AllDay, appointment.AllDayEvent);
				Source.SetRequiredParameter(addCommand, (int)AddParameters.Private, appointment.Private);

				// The recurrence record is inserted before the appointment row because the row
				// stores its Id. With no recurrence, 0 is stored, and readAppointment reads that
				// back as no recurrence.
				int recurrenceId = noRecurrenceId;
				if (appointment.Recurrence != null)
				{
					recurrenceProvider.Source = Source;
					recurrenceProvider.Add(appointment.Recurrence);
					recurrenceId = appointment.Recurrence.Id;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Recurrence, (int?)recurrenceId);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.BusyStatus, appointment.BusyStatus);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Categories, appointment.Categories);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.After, appointment.After);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.NextReminder, appointment.NextReminder);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.LabelColour, appointment.LabelColor);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.OptionalAttendees, appointment.OptionalAttendees);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.RequiredAttendees, appointment.RequiredAttendees);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Contacts, appointment.Contacts);

				// MessageClass is overwritten on every insert, whatever value the caller had set.
				appointment.MessageClass = "IPM.Appointment";
				Source.SetOptionalParameter(addCommand, (int)AddParameters.MessageClass, appointment.MessageClass);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription, appointment.FormDescription);
				Source.SetOptionalParameter( addCommand, (int) AddParameters.FormDescription2, appointment.FormDescription2 );
				Source.SetOptionalParameter( addCommand, (int) AddParameters.PriverenTimeZone, appointment.TimeZone );
				Source.SetOptionalParameter( addCommand, (int) AddParameters.GlobalId, appointment.GlobalId );
				Source.SetOptionalParameter( addCommand, (int) AddParameters.SequenceNumber, appointment.SequenceNumber );
				Source.SetOptionalParameter( addCommand, (int) AddParameters.Importance, (int) appointment.Importance );
				// FlagDueBy is stored as its UTC clock time. For example, 10:00 at +02:00 is
				// written as 08:00, and readAppointment rebuilds it as 08:00 with a zero offset.
				Source.SetOptionalParameter( addCommand, (int) AddParameters.FlagDueBy, appointment.FlagDueBy.HasValue?(DateTime?) appointment.FlagDueBy.Value.UtcDateTime:null);
				Source.SetOptionalParameter( addCommand, (int) AddParameters.Organizer, appointment.Organizer );

				// Source's table counter is raised once for each single-table statement, just
				// before the statement runs.
				Source.IncrementUsedTables(1);
				addCommand.ExecuteNonQuery();

				// The insert returns no key, so the new ID is found as the highest ID whose owner,
				// folder and name match the values just inserted.
				if (getIdCommand == null)
				{
					createGetIdCommand();
				}
				getIdCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Owner, appointment.OwnerId);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Folder, appointment.Folder);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Name, appointment.Name);

				Source.IncrementUsedTables(1);
				// Id has to be set before updateAppointmentRelatedRecords, which copies it into
				// each note's OwnerId.
				appointment.Id = (int)getIdCommand.ExecuteScalar();

				// true skips the recurrence update, since that recurrence was inserted a few steps
				// above; only the notes are synced here.
				updateAppointmentRelatedRecords(appointment, true);

				// Appointments without a folder leave every folder's timestamp unchanged.
				if (appointment.Folder != null)
				{
					folderProvider.Source = Source;
					folderProvider.SetLastItemUpdate((int)appointment.Folder, utcNow);
				}
			}
		}

		/// <summary>
		/// Removes the appointment's recurrence and notes, then its row, then moves the parent
		/// folder's last-update time. Only Id, Recurrence and Folder of the passed object are used.
		/// </summary>
		public override void Delete(WgsAppointment appointment)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (deleteCommand == null)
				{
					createDeleteCommand();
				}
				// Related records are deleted first, while the recurrence Id and appointment Id
				// are in hand from the passed object.
				deleteAppointmentRelatedRecords(appointment);

				deleteCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, appointment.Id);

				Source.IncrementUsedTables(1);
				deleteCommand.ExecuteNonQuery();

				// The folder timestamp is computed only when there is a folder to stamp.
				if (appointment.Folder != null)
				{
					folderProvider.Source = Source;

					DateTime utcNow = DateTime.Now;
					if (utcNow.IsDaylightSavingTime())
					{
						utcNow = utcNow.ToUniversalTime().AddHours(1);
					}
					else
					{
						utcNow = utcNow.ToUniversalTime();
					}

					folderProvider.SetLastItemUpdate((int)appointment.Folder, utcNow);
				}
			}
		}

		/// <summary>
		/// Loads the stored appointment so that its recurrence and folder are known, then deletes
		/// it. The load and the delete each take the lock on their own.
		/// </summary>
		public override void Delete(int id)
		{
			WgsAppointment appointment = GetItem(id);
			Delete(appointment);
		}

		/// <summary>
		/// Deletes every appointment in a folder with a single statement, after first removing each
		/// appointment's recurrence and notes, and then stamps the folder.
		/// </summary>
		public override void DeleteAll(int folderId)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (deleteAllCommand == null)
				{
					createDeleteAllCommand();
				}

				// Get the ids of all the appointments in the folder, so we can also delete the appointment-related records.
				WgsAppointmentCollection appointments = GetItems(folderId);
				foreach (WgsAppointment appointment in appointments)
				{
					deleteAppointmentRelatedRecords(appointment);
				}

				deleteAllCommand.Connection = Source.Connection;
				// The folder id is bound at position 0 through DeleteParameters.Id, which is also
				// the single placeholder of the delete-all query.
				Source.SetRequiredParameter(deleteAllCommand, (int)DeleteParameters.Id, folderId);

				Source.IncrementUsedTables(1);
				deleteAllCommand.ExecuteNonQuery();

				// The folder is stamped even when it held no appointments.
				folderProvider.Source = Source;
				DateTime utcNow = DateTime.Now;
				if (utcNow.IsDaylightSavingTime())
				{
					utcNow = utcNow.ToUniversalTime().AddHours(1);
				}
				else
				{
					utcNow = utcNow.ToUniversalTime();
				}

				folderProvider.SetLastItemUpdate(folderId, utcNow);
			}
		}

		/// <summary>
		/// True when a row with this ID exists.
		/// </summary>
		public override bool Exists(int id)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (existsCommand == null)
				{
					createExistsCommand();
				}
				existsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);

				Source.IncrementUsedTables(1);
				// ExecuteScalar returns null when the query finds no row, so the cast gives null
				// and the method returns false.
				int? existsId = (int?)existsCommand.ExecuteScalar();
				return existsId != null;
			}
		}

		/// <summary>
		/// Saves changes to a stored appointment and refreshes Modified and the folder's
		/// last-update time. An Id of 0 marks an appointment that was never stored, and such an
		/// appointment is inserted through Add instead.
		/// </summary>
		public override void Update(WgsAppointment appointment)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (appointment.Id == 0)
				{
					Add(appointment);
					return;
				}

				if (updateCommand == null)
				{
					createUpdateCommand();
				}

				DateTime utcNow = DateTime.Now;
				if (utcNow.IsDaylightSavingTime())
				{
					utcNow = utcNow.ToUniversalTime().AddHours(1);
				}
				else
				{
					utcNow = utcNow.ToUniversalTime();
				}

				// Related records are written before the row: the existing recurrence is updated
				// in place, and notes are deleted or saved.
				updateAppointmentRelatedRecords(appointment, false);

				updateCommand.Connection = Source.Connection;
				// Id is set first here but bound at position 29, the WHERE placeholder. Because
				// binding goes by index, the order of these calls does not matter.
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, appointment.Id);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, appointment.Name);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Start, appointment.Start);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Duration, appointment.Duration);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Owner, appointment.OwnerId);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Folder, appointment.Folder);
				// Only Modified is refreshed; Created is not part of the update, so it stays as
				// stored.
				appointment.Modified = utcNow;
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Modified, appointment.Modified);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Location, appointment.Location);
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Reminder, appointment.Reminder);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RemindTime, appointment.RemindTime);
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.AllDay, appointment.AllDayEvent);
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Private, appointment.Private);

				// The Recurrence column takes the Id the recurrence object currently carries, or 0
				// when there is none.
				int recurrenceId = 0;
				if (appointment.Recurrence != null)
				{
					recurrenceId = appointment.Recurrence.Id;
				}
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Recurrence, (int?)recurrenceId);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.BusyStatus, appointment.BusyStatus);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Categories, appointment.Categories);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.After, appointment.After);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.NextReminder, appointment.NextReminder);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.LabelColour, appointment.LabelColor);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OptionalAttendees, appointment.OptionalAttendees);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RequiredAttendees, appointment.RequiredAttendees);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Contacts, appointment.Contacts);

				// As in Add, MessageClass is forced before it is bound.
				appointment.MessageClass = "IPM.Appointment";
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MessageClass, appointment.MessageClass);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription, appointment.FormDescription);
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.FormDescription2, appointment.FormDescription2 );
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.PriverenTimeZone, appointment.TimeZone );
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.GlobalId, appointment.GlobalId );
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.SequenceNumber, appointment.SequenceNumber );
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.Importance, (int) appointment.Importance );
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.FlagDueBy, appointment.FlagDueBy.HasValue?(DateTime?) appointment.FlagDueBy.Value.UtcDateTime:null);
				Source.SetOptionalParameter( updateCommand, (int) UpdateParameters.Organizer, appointment.Organizer );

				Source.IncrementUsedTables(1);
				updateCommand.ExecuteNonQuery();

				if (appointment.Folder != null)
				{
					folderProvider.Source = Source;
					folderProvider.SetLastItemUpdate((int)appointment.Folder, utcNow);
				}
			}
		}

		/// <summary>
		/// Returns a new appointment filled from the row with this ID; if no row matches, the
		/// object keeps its default values.
		/// </summary>
		public override WgsAppointment GetItem(int id)
		{
			WgsAppointment appointment = new WgsAppointment();
			GetItem(id, appointment);
			return appointment;
		}

		/// <summary>
		/// Fills the caller's object. Text columns that are NULL, and a Recurrence of NULL or 0,
		/// leave the object's previous values in place, so reusing an object can carry old values
		/// over.
		/// </summary>
		public override void GetItem(int id, WgsAppointment appointment)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getAppointmentCommand == null)
				{
					createGetAppointmentCommand();
				}
				getAppointmentCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getAppointmentCommand, (int)GetAppointmentParameters.Id, id);

				Source.IncrementUsedTables(1);
				using (OdbcDataReader reader = getAppointmentCommand.ExecuteReader())
				{
					// At most one row is read.
					if (reader.Read())
					{
						readAppointment(reader, appointment);
					}
				}

				// Runs after the reader is disposed, so the recurrence lookup uses the connection
				// with no reader open. It also sets AppointmentProvider when no row was found.
				readAppointmentRelatedRecords(appointment);
			}
		}

		/// <summary>
		/// Returns a new collection holding every appointment in the folder.
		/// </summary>
		public override WgsAppointmentCollection GetItems(int folderId)
		{
			WgsAppointmentCollection appointments = new WgsAppointmentCollection();
			GetItems(folderId, appointments);
			return appointments;
		}

		/// <summary>
		/// Appends to the caller's collection without clearing it first.
		/// </summary>
		public override void GetItems(int folderId, WgsAppointmentCollection appointments)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getAppointmentsCommand == null)
				{
					createGetAppointmentsCommand();
				}
				getAppointmentsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getAppointmentsCommand, (int)GetModifiedItemsParameters.Folder, folderId);

				Source.IncrementUsedTables(1);
				using (OdbcDataReader reader = getAppointmentsCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						WgsAppointment appointment = new WgsAppointment();
						readAppointment(reader, appointment);
						appointments.Add(appointment);
					}
				}
				// The second pass runs after the reader closes and covers every item in the
				// collection, including any that were already there before the call.
				foreach (WgsAppointment appointment in appointments)
				{
					readAppointmentRelatedRecords(appointment);
				}
			}
		}

		/// <summary>
		/// Returns appointments in the folder whose Modified time is later than rangeStart.
		/// </summary>
		public override WgsAppointmentCollection GetModifiedItems(int folderId, DateTime rangeStart)
		{
			WgsAppointmentCollection appointments = new WgsAppointmentCollection();
			GetModifiedItems(folderId, rangeStart, appointments);
			return appointments;
		}

		/// <summary>
		/// Appends to the caller's collection. The comparison is strict, so an item modified
		/// exactly at rangeStart is not returned.
		/// </summary>
		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsAppointmentCollection appointments)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getModifiedItemsCommand == null)
				{
					createGetModifiedItemsCommand();
				}
				getModifiedItemsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getModifiedItemsCommand, (int)GetModifiedItemsParameters.Folder, folderId);
				// rangeStart is clamped to minDate, so passing DateTime.MinValue binds minDate and
				// returns every row whose Modified is later than that.
				DateTime minDate = new DateTime(1753, 1, 1);
				if (rangeStart < minDate)
				{
					Source.SetRequiredParameter(getModifiedItemsCommand, (int)GetModifiedItemsParameters.Modified, minDate);
				}
				else
				{
					Source.SetRequiredParameter(getModifiedItemsCommand, (int)GetModifiedItemsParameters.Modified, rangeStart);
				}

				Source.IncrementUsedTables(1);
				using (OdbcDataReader reader = getModifiedItemsCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						WgsAppointment appointment = new WgsAppointment();
						readAppointment(reader, appointment);
						appointments.Add(appointment);
					}
				}
				foreach (WgsAppointment appointment in appointments)
				{
					readAppointmentRelatedRecords(appointment);
				}
			}
		}
		
		/// <summary>
		/// Returns appointments in the folder that fall in, overlap or recur into the range from
		/// rangeStart to rangeEnd.
		/// </summary>
		public override WgsAppointmentCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
		{
			WgsAppointmentCollection appointments = new WgsAppointmentCollection();
			GetItemsByDate(folderId, rangeStart, rangeEnd, appointments);
			return appointments;
		}
		
		/// <summary>
		/// Binds the two range bounds sixteen times, because each positional placeholder needs its
		/// own parameter. Rows are read first, and recurrences are loaded afterwards.
		/// </summary>
		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsAppointmentCollection appointments)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemsByDateCommand == null)
				{
					createGetItemsByDateCommand();
				}

				// The command is bound to Source.Connection only after ResetConnection, so it uses
				// whichever connection the reset leaves.
				Source.ResetConnection();
				getItemsByDateCommand.Connection = Source.Connection;

				// The parameters here need to be set in the order that they are defined, not the order they appear in the SQL
				// This enumeration is designed to make them appear the same anyway
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.Id, folderId);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_AppointmentStart, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_AppointmentStart, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_AppointmentEnd, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_AppointmentEnd, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceNoEndDate, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_RecurrenceEnd, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceEnd, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_AppointmentStartBefore, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_AppointmentEndAfter, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceEndAfter, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionStart, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionStart, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionEnd, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEnd, rangeEnd);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeStart_RecurrenceExceptionStartBefore, rangeStart);
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEndAfter, rangeEnd);

				// Counted as three tables, matching Appointments, Recurrences and
				// RecurrenceExceptions, which the query reads.
				Source.IncrementUsedTables(3);
				using (OdbcDataReader reader = getItemsByDateCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						WgsAppointment appointment = new WgsAppointment();
						readAppointment(reader, appointment);
						appointments.Add(appointment);
					}
				}
				// Reset again once the reader has closed, before the per-appointment recurrence
				// reads.
				Source.ResetConnection();

				foreach (WgsAppointment appointment in appointments)
				{
					readAppointmentRelatedRecords(appointment);
				}
			}
		}

		/// <summary>
		/// Number of appointments in the folder.
		/// </summary>
		public override int GetItemCount(int folderId)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemCountCommand == null)
				{
					createGetItemCountCommand();
				}
				getItemCountCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getItemCountCommand, (int)GetItemCountParameter.Folder, folderId);

				Source.IncrementUsedTables(1);
				// count always yields one row, so the scalar is present even for an empty folder,
				// where it gives 0.
				return (int)getItemCountCommand.ExecuteScalar();
			}
		}

		/// <summary>
		/// Number of appointments in the folder created at or after rangeStart; the boundary is
		/// inclusive here, unlike GetModifiedItems.
		/// </summary>
		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemCountDateCommand == null)
				{
					createGetItemCountDateCommand();
				}
				getItemCountDateCommand.Connection = Source.Connection;
				// Bound by index, so Create lands at position 1 and Folder at 0 whatever order
				// these calls run in.
				Source.SetRequiredParameter(getItemCountDateCommand, (int)GetItemCountParameter.Create, rangeStart);
				Source.SetRequiredParameter(getItemCountDateCommand, (int)GetItemCountParameter.Folder, folderId);

				Source.IncrementUsedTables(1);
				return (int)getItemCountDateCommand.ExecuteScalar();
			}
		}

		/// <summary>
		/// Builds the insert with 30 columns and 30 placeholders, adding parameters in column order
		/// so that AddParameters index i feeds the i-th placeholder.
		/// </summary>
		private void createAddCommand()
		{
			addCommand = new OdbcCommand("insert into Appointments ([Name], Start, Duration, Owner, Folder, Created, Modified, Location, Reminder, RemindTime, AllDay, Private, Recurrence, BusyStatus, Categories, After, NextReminder, LabelColour, OptionalAttendees, RequiredAttendees, Contacts, MessageClass, FormDescription, FormDescription2, PriverenTimeZone, GlobalId, SequenceNumber, Importance, FlagDueBy, Organizer ) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

			Source.AddParameter(addCommand, "Name", OdbcType.NText);
			Source.AddParameter(addCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Duration", OdbcType.Int);
			Source.AddParameter(addCommand, "Owner", OdbcType.Int);
			Source.AddParameter(addCommand, "Folder", OdbcType.Int);
			Source.AddParameter(addCommand, "Created", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Location", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(addCommand, "RemindTime", OdbcType.Int);
			Source.AddParameter(addCommand, "AllDay", OdbcType.Bit);
			Source.AddParameter(addCommand, "Private", OdbcType.Bit);
			Source.AddParameter(addCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(addCommand, "BusyStatus", OdbcType.Int);
			Source.AddParameter(addCommand, "Categories", OdbcType.NText);
			Source.AddParameter(addCommand, "After", OdbcType.DateTime);
			Source.AddParameter(addCommand, "NextReminder", OdbcType.DateTime);
			Source.AddParameter(addCommand, "LabelColour", OdbcType.Int);
			Source.AddParameter(addCommand, "OptionalAttendees", OdbcType.NText);
			Source.AddParameter(addCommand, "RequiredAttendees", OdbcType.NText);
			Source.AddParameter(addCommand, "Contacts", OdbcType.NText);
			Source.AddParameter(addCommand, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "FormDescription", OdbcType.NText);
			Source.AddParameter(addCommand, "FormDescription2", OdbcType.NText);
			Source.AddParameter(addCommand, "PriverenTimeZone", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "GlobalId", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "SequenceNumber", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "Importance", OdbcType.Int);
			Source.AddParameter(addCommand, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Organizer", OdbcType.NVarChar);
		}

		/// <summary>
		/// Deletes one row by ID.
		/// </summary>
		private void createDeleteCommand()
		{
			deleteCommand = new OdbcCommand("delete from Appointments where (ID = ?)");

			Source.AddParameter(deleteCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Deletes every row of one folder.
		/// </summary>
		private void createDeleteAllCommand()
		{
			deleteAllCommand = new OdbcCommand("delete from Appointments where (Folder = ?)");

			Source.AddParameter(deleteAllCommand, "Folder", OdbcType.Int);
		}

		/// <summary>
		/// Returns the ID if that row exists, and no row otherwise.
		/// </summary>
		private void createExistsCommand()
		{
			existsCommand = new OdbcCommand("select [ID] from Appointments where ([ID] = ?)");

			Source.AddParameter(existsCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// In Access SQL, &amp; joins values as text and treats Null as an empty string.
		/// Concatenating each side with '' therefore lets a NULL owner, folder or name match a NULL
		/// parameter, which a plain = comparison would not.
		/// </summary>
		private void createGetIdCommand()
		{
			getIdCommand = new OdbcCommand("select max([ID]) from Appointments where ((Owner & '') = (? & '') and (Folder & '') = (? & '') and ([Name] & '') = (? & ''))");

			Source.AddParameter(getIdCommand, "Owner", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Name", OdbcType.NText);
		}

		/// <summary>
		/// The SET list follows UpdateParameters order, and ID is added last to match the WHERE
		/// placeholder.
		/// </summary>
		private void createUpdateCommand()
		{
			updateCommand = new OdbcCommand("update Appointments set Name = ?, Start = ?, Duration = ?, Owner = ?, Folder = ?, Modified = ?, Location = ?, Reminder = ?, RemindTime = ?, AllDay = ?, Private = ?, Recurrence = ?, BusyStatus = ?, Categories = ?, After = ?, NextReminder = ?, LabelColour = ?, OptionalAttendees = ?, RequiredAttendees = ?, Contacts = ?, MessageClass = ?, FormDescription = ?, FormDescription2 = ?, PriverenTimeZone = ?, GlobalId = ?, SequenceNumber = ?, Importance = ?, FlagDueBy = ?, Organizer = ? where ([ID] = ? )");

			Source.AddParameter(updateCommand, "Name", OdbcType.NText);
			Source.AddParameter(updateCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Duration", OdbcType.Int);
			Source.AddParameter(updateCommand, "Owner", OdbcType.Int);
			Source.AddParameter(updateCommand, "Folder", OdbcType.Int);
			Source.AddParameter(updateCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Location", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(updateCommand, "RemindTime", OdbcType.Int);
			Source.AddParameter(updateCommand, "AllDay", OdbcType.Bit);
			Source.AddParameter(updateCommand, "Private", OdbcType.Bit);
			Source.AddParameter(updateCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(updateCommand, "BusyStatus", OdbcType.Int);
			Source.AddParameter(updateCommand, "Categories", OdbcType.NText);
			Source.AddParameter(updateCommand, "After", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "NextReminder", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "LabelColour", OdbcType.Int);
			Source.AddParameter(updateCommand, "OptionalAttendees", OdbcType.NText);
			Source.AddParameter(updateCommand, "RequiredAttendees", OdbcType.NText);
			Source.AddParameter(updateCommand, "Contacts", OdbcType.NText);
			Source.AddParameter(updateCommand, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "FormDescription", OdbcType.NText);
			Source.AddParameter(updateCommand, "FormDescription2", OdbcType.NText);
			Source.AddParameter(updateCommand, "PriverenTimeZone", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "GlobalId", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "SequenceNumber", OdbcType.Int);
			Source.AddParameter(updateCommand, "Importance", OdbcType.Int);
			Source.AddParameter(updateCommand, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Organizer", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// This select list defines the AppointmentField ordinals; the get-appointments and
		/// modified-items queries repeat it word for word.
		/// </summary>
		private void createGetAppointmentCommand()
		{
			getAppointmentCommand = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where ([ID] = ?)");

			Source.AddParameter(getAppointmentCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// All rows of one folder, with the same columns as the single-row query.
		/// </summary>
		private void createGetAppointmentsCommand()
		{
			getAppointmentsCommand = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where (Folder = ?)");

			Source.AddParameter(getAppointmentsCommand, "Folder", OdbcType.Int);
		}

		/// <summary>
		/// Rows of one folder with a Modified value strictly later than the bound date.
		/// </summary>
		private void createGetModifiedItemsCommand()
		{
			getModifiedItemsCommand = new OdbcCommand("select [ID], [Name], [Start], [Duration], [Owner], [Folder], [Created], [Modified], [Location], [Reminder], [RemindTime], [AllDay], [Private], [Recurrence], [BusyStatus], [Categories], [After], [NextReminder], [LabelColour], [OptionalAttendees], [RequiredAttendees], [Contacts], [MessageClass], [FormDescription], [FormDescription2], [PriverenTimeZone], [GlobalId], [SequenceNumber], [Importance], [FlagDueBy], [Organizer] from Appointments where (Folder = ? AND Modified > ?)");

			Source.AddParameter(getModifiedItemsCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getModifiedItemsCommand, "Modified", OdbcType.DateTime);
		}

		private void createGetItemsByDateCommand()
		{
		// A row qualifies if any one test passes. Its start lies in the range. Its end, start plus
		// Duration minutes via DATEADD 'n' (09:00 plus 90 gives 10:30), lies in the range. Its
		// recurrence has NoEndDate = 1 and it starts by rangeEnd. Its recurrence end lies within
		// one day either side of the range. It starts before the range and ends, or its recurrence
		// ends, after it. Or a non-deleted exception of its recurrence starts, ends or spans the
		// range. NULL starts, durations and recurrence fields count as date zero.
		getItemsByDateCommand = new OdbcCommand(
		@"SELECT Appointments.[ID], Appointments.[Name], Appointments.[Start], Appointments.[Duration], 
       Appointments.[Owner], Appointments.[Folder], Appointments.[Created], Appointments.[Modified], 
       Appointments.[Location], Appointments.[Reminder], Appointments.[RemindTime], 
       Appointments.[AllDay], Appointments.[Private], Appointments.[Recurrence], Appointments.[BusyStatus], 
       Appointments.[Categories], Appointments.[After], Appointments.[NextReminder], Appointments.[LabelColour], 
       Appointments.[OptionalAttendees], Appointments.[RequiredAttendees], Appointments.[Contacts], 
       Appointments.[MessageClass], Appointments.[FormDescription], Appointments.[FormDescription2], 
       Appointments.[PriverenTimeZone], Appointments.[GlobalId], Appointments.[SequenceNumber], Appointments.[Importance], 
       Appointments.[FlagDueBy], Appointments.[Organizer] 
FROM Appointments 
  LEFT JOIN Recurrences ON Appointments.Recurrence = Recurrences.ID
WHERE Folder = ? 
  AND 
  ( 
    iif(IsNull(Appointments.Start), 0, Appointments.Start) BETWEEN ? AND ? 
    OR DATEADD('n', iif(IsNull(Appointments.Duration), 0, Appointments.Duration), iif(IsNull(Appointments.Start), 0, Appointments.Start)) BETWEEN ? AND ? 
    OR (Recurrences.NoEndDate = 1 AND iif(IsNull(Appointments.Start), 0, Appointments.Start) <= ?) 
    OR ((dateadd('d', datediff('d', 0, iif(IsNull(Recurrences.PatternEndDate),0, Recurrences.PatternEndDate)), 0)) + (dateadd('d', datediff('d', iif(IsNull(Recurrences.EndTime),0, Recurrences.EndTime), 0), iif(IsNull(Recurrences.EndTime),0, Recurrences.EndTime)))) BETWEEN ? - 1 AND ? + 1 
    OR 
    ( 
      iif(IsNull(Appointments.Start), 0, Appointments.Start) < ? 
      AND 
      ( 
        DATEADD('n', iif(IsNull(Appointments.Duration), 0, Appointments.Duration), iif(IsNull(Appointments.Start), 0, Appointments.Start)) > ? 
        OR 
        (((dateadd('d', datediff('d', 0, iif(IsNull(Recurrences.PatternEndDate),0, Recurrences.PatternEndDate)), 0)) + (dateadd('d', datediff('d', iif(IsNull(Recurrences.EndTime),0, Recurrences.EndTime), 0), iif(IsNull(Recurrences.EndTime),0, Recurrences.EndTime)))) + 1) > ? 
      ) 
    ) 
    OR exists 
    ( 
      select * 
      from RecurrenceExceptions 
      where Recurrences.ID = RecurrenceExceptions.Recurrence 
        AND RecurrenceExceptions.Deleted = 0 
        AND 
        ( 
          iif(IsNull(RecurrenceExceptions.Start), 0, RecurrenceExceptions.Start) BETWEEN ? AND ? 
          OR DATEADD('n', iif(IsNull(RecurrenceExceptions.Duration), 0, RecurrenceExceptions.Duration), iif(IsNull(RecurrenceExceptions.Start), 0, RecurrenceExceptions.Start)) BETWEEN ? AND ? 
          OR (iif(IsNull(RecurrenceExceptions.Start), 0, RecurrenceExceptions.Start) < ? AND DATEADD('n', iif(IsNull(RecurrenceExceptions.Duration), 0, RecurrenceExceptions.Duration), iif(IsNull(RecurrenceExceptions.Start), 0, RecurrenceExceptions.Start)) > ?) 
        ) 
    ) 
  )");

		// The recurrence end joins the date part of PatternEndDate with the time-of-day part of
		// EndTime; pattern end day D plus an EndTime of 14:30 gives D at 14:30. Parameters are
		// added in placeholder order, and the enum names serve as their labels.
		Source.AddParameter(getItemsByDateCommand, "Folder", OdbcType.Int);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_AppointmentStart.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_AppointmentStart.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_AppointmentEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_AppointmentEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceNoEndDate.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_RecurrenceEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_AppointmentStartBefore.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_AppointmentEndAfter.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceEndAfter.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_RecurrenceExceptionStart.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceExceptionStart.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_RecurrenceExceptionEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEnd.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeStart_RecurrenceExceptionStartBefore.ToString(), OdbcType.DateTime);
		Source.AddParameter(getItemsByDateCommand, GetItemsByDateParameters.RangeEnd_RecurrenceExceptionEndAfter.ToString(), OdbcType.DateTime);
		}

		/// <summary>
		/// Counts IDs in one folder.
		/// </summary>
		private void createGetItemCountCommand()
		{
			getItemCountCommand = new OdbcCommand("select count(ID) from Appointments  where (Folder = ?)");
			
			Source.AddParameter(getItemCountCommand, "Folder", OdbcType.Int);
		}

		/// <summary>
		/// Counts IDs in one folder created at or after the bound date.
		/// </summary>
		private void createGetItemCountDateCommand()
		{
			getItemCountDateCommand = new OdbcCommand("select count(ID) from Appointments  where (Folder = ? and Created >= ?)");
			
			Source.AddParameter(getItemCountDateCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getItemCountDateCommand, "Created", OdbcType.DateTime);
		}

		/// <summary>
		/// Copies one row into the appointment by column ordinal. It relies on the select list
		/// order in AppointmentField.
		/// </summary>
		private void readAppointment(OdbcDataReader reader, WgsAppointment appointment)
		{
			// ID is read without a null check; it is the key every query filters or orders on.
			appointment.Id = reader.GetInt32((int)AppointmentField.Id);
			// Name, Location, Categories, attendees, contacts, MessageClass, both form
			// descriptions and TimeZone are only assigned when not NULL; otherwise the object's
			// earlier value stays.
			if (reader.IsDBNull((int)AppointmentField.Name) == false)
			{
				appointment.Name = reader.GetString((int)AppointmentField.Name);
			}
			if (reader.IsDBNull((int)AppointmentField.Start) == false)
			{
				appointment.Start = reader.GetDateTime((int)AppointmentField.Start);
			}
			else
			{
				appointment.Start = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Duration) == false)
			{
				appointment.Duration = reader.GetInt32((int)AppointmentField.Duration);
			}
			else
			{
				appointment.Duration = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Owner) == false)
			{
				appointment.OwnerId = reader.GetInt32((int)AppointmentField.Owner);
			}
			else
			{
				appointment.OwnerId = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Folder) == false)
			{
				appointment.Folder = reader.GetInt32((int)AppointmentField.Folder);
			}
			else
			{
				appointment.Folder = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Created) == false)
			{
				appointment.Created = reader.GetDateTime((int)AppointmentField.Created);
			}
			else
			{
				appointment.Created = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Modified) == false)
			{
				appointment.Modified = reader.GetDateTime((int)AppointmentField.Modified);
			}
			else
			{
				appointment.Modified = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Location) == false)
			{
				appointment.Location = reader.GetString((int)AppointmentField.Location);
			}
			// Reminder, AllDay and Private are read with GetBoolean and no null check, which
			// assumes the writes always store a value.
			appointment.Reminder = reader.GetBoolean((int)AppointmentField.Reminder);
			if (reader.IsDBNull((int)AppointmentField.RemindTime) == false)
			{
				appointment.RemindTime = reader.GetInt32((int)AppointmentField.RemindTime);
			}
			else
			{
				appointment.RemindTime = null;
			}
			appointment.AllDayEvent = reader.GetBoolean((int)AppointmentField.AllDay);
			appointment.Private = reader.GetBoolean((int)AppointmentField.Private);
			// Only the Id is set on the new recurrence; readAppointmentRelatedRecords later
			// replaces this shell with the stored record. A stored 0 leaves Recurrence untouched.
			if (reader.IsDBNull((int)AppointmentField.Recurrence) == false)
			{
				// 0 for no recurrence
				int recId = reader.GetInt32((int)AppointmentField.Recurrence);
				if (recId != 0 )
				{
					appointment.Recurrence = new WgsRecurrence();
					appointment.Recurrence.Id = recId;
				}			
		}
			if (reader.IsDBNull((int)AppointmentField.BusyStatus) == false)
			{
				appointment.BusyStatus = reader.GetInt32((int)AppointmentField.BusyStatus);
			}
			else
			{
				appointment.BusyStatus = null;
			}
			if (reader.IsDBNull((int)AppointmentField.Categories) == false)
			{
				appointment.Categories = reader.GetString((int)AppointmentField.Categories);
			}
			if (reader.IsDBNull((int)AppointmentField.After) == false)
			{
				appointment.After = reader.GetDateTime((int)AppointmentField.After);
			}
			else
			{
				appointment.After = null;
			}
			if (reader.IsDBNull((int)AppointmentField.NextReminder) == false)
			{
				appointment.NextReminder = reader.GetDateTime((int)AppointmentField.NextReminder);
			}
			else
			{
				appointment.NextReminder = null;
			}
			if (reader.IsDBNull((int)AppointmentField.LabelColour) == false)
			{
				appointment.LabelColor = reader.GetInt32((int)AppointmentField.LabelColour);
			}
			else
			{
				appointment.LabelColor = null;
			}
			if (reader.IsDBNull((int)AppointmentField.OptionalAttendees) == false)
			{
				appointment.OptionalAttendees = reader.GetString((int)AppointmentField.OptionalAttendees);
			}
			if (reader.IsDBNull((int)AppointmentField.RequiredAttendees) == false)
			{
				appointment.RequiredAttendees = reader.GetString((int)AppointmentField.RequiredAttendees);
			}
			if (reader.IsDBNull((int)AppointmentField.Contacts) == false)
			{
				appointment.Contacts = reader.GetString((int)AppointmentField.Contacts);
			}
			if (reader.IsDBNull((int)AppointmentField.MessageClass) == false)
			{
				appointment.MessageClass = reader.GetString((int)AppointmentField.MessageClass);
			}
			if (reader.IsDBNull((int)AppointmentField.FormDescription) == false)
			{
				appointment.FormDescription = reader.GetString((int)AppointmentField.FormDescription);
			}
			if (reader.IsDBNull((int)AppointmentField.FormDescription2) == false)
			{
				appointment.FormDescription2 = reader.GetString((int)AppointmentField.FormDescription2);
			}
			if (reader.IsDBNull((int) AppointmentField.PriverenTimeZone) == false)
			{
				appointment.TimeZone = reader.GetString((int) AppointmentField.PriverenTimeZone);
			}
			if (reader.IsDBNull((int) AppointmentField.GlobalId) == false)
			{
				appointment.GlobalId = reader.GetString((int) AppointmentField.GlobalId);
			}
			else
			{
				appointment.GlobalId = null;
			}
			// A NULL sequence number becomes 0.
			if (reader.IsDBNull((int) AppointmentField.SequenceNumber) == false)
			{
				appointment.SequenceNumber = reader.GetInt32((int) AppointmentField.SequenceNumber);
			}
			else
			{
				appointment.SequenceNumber = 0;
			}
			// The stored integer is cast directly to WgsImportance, and a NULL becomes Normal.
			if (reader.IsDBNull((int) AppointmentField.Importance) == false)
			{
				appointment.Importance = (WgsImportance) reader.GetInt32((int) AppointmentField.Importance);
			}
			else
			{
				appointment.Importance = WgsImportance.Normal;
			}
			if (reader.IsDBNull((int) AppointmentField.FlagDueBy) == false)
			{
				DateTime dt = reader.GetDateTime((int) AppointmentField.FlagDueBy);
				// stored as utc
				appointment.FlagDueBy = new DateTimeOffset(dt, TimeSpan.Zero);
			}
			else
			{
				appointment.FlagDueBy = null;
			}
			if (reader.IsDBNull((int) AppointmentField.Organizer) == false)
			{
				appointment.Organizer = reader.GetString((int) AppointmentField.Organizer);
			}
			else
			{
				// to differentiate between the organizer field not being supported by a provider, but the organizer
				// actually being null
				appointment.Organizer = String.Empty;
			}
		}

		/// <summary>
		/// Saves the notes and, for an existing appointment, the recurrence. It is called after the
		/// insert in Add, so that Id is known, and before the row update in Update.
		/// </summary>
		private void updateAppointmentRelatedRecords(WgsAppointment appointment, bool newAppointment)
		{
			if (!newAppointment && appointment.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				recurrenceProvider.Update(appointment.Recurrence);
			}

			noteProvider.Source = Source;

			// Notes removed from the appointment are deleted first; the deleted list is then
			// cleared so that a later save does not delete them again.
			foreach (WgsNote deletedNote in appointment.Notes.DeletedItems)
			{
				noteProvider.Delete(deletedNote);
			}
			appointment.Notes.ClearDeletedItems();

			// Every note still attached goes to noteProvider.Update, with OwnerId and OwnerTable
			// pointing it at this appointment row.
			foreach (WgsNote note in appointment.Notes)
			{
				note.OwnerId = appointment.Id;
				note.OwnerTable = "Appointments";
				noteProvider.Update(note);
			}		
		}

		/// <summary>
		/// Removes the appointment's recurrence by Id and every note owned by this Appointments
		/// row. It runs before the row itself is deleted.
		/// </summary>
		private void deleteAppointmentRelatedRecords(WgsAppointment appointment)
		{
			if (appointment.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				recurrenceProvider.Delete(appointment.Recurrence.Id);
			}

			noteProvider.Source = Source;
			noteProvider.DeleteAll(appointment.Id, "Appointments");
		}

		/// <summary>
		/// Replaces the Id-only recurrence shell with the full stored record, and links the
		/// appointment back to this provider.
		/// </summary>
		private void readAppointmentRelatedRecords(WgsAppointment appointment)
		{
			if (appointment.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				appointment.Recurrence = recurrenceProvider.GetItem(appointment.Recurrence.Id);
			}
			appointment.AppointmentProvider = this;
		}

		/// <summary>
		/// Exposes the note provider that saves this provider's notes, to other code in the same
		/// assembly.
		/// </summary>
		internal WgsAccessNoteProvider NoteProvider
		{
			get
			{
				return noteProvider;
			}
		}

		/// <summary>
		/// Placeholder positions for the Modified-only update: the timestamp first, then the ID in
		/// the WHERE clause.
		/// </summary>
		private enum setModifiedParameters
		{
			Modified = 0,
			AppointmentId = 1,
		}

		/// <summary>
		/// Cached like the other commands, and built on the first SetModified call.
		/// </summary>
		private OdbcCommand setModifiedCommand;

		private void createSstModifiedCommand()
		{
			setModifiedCommand = new OdbcCommand("update Appointments set Modified = ? where ([ID] = ? )");

			Source.AddParameter(setModifiedCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(setModifiedCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Writes only the Modified column of one appointment, using the time the caller supplies.
		/// Unlike Update, it leaves the folder's last-update time alone and does not change the
		/// caller's objects.
		/// </summary>
		public void SetModified(DateTime now, int AppointmentID)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (setModifiedCommand == null)
				{
					createSstModifiedCommand();
				}

				setModifiedCommand.Connection = Source.Connection;
				// Bound by index, so the ID lands at position 1 and the time at 0 even though the
				// ID is set first.
				Source.SetRequiredParameter(setModifiedCommand, (int)setModifiedParameters.AppointmentId, AppointmentID);
				Source.SetRequiredParameter(setModifiedCommand, (int)setModifiedParameters.Modified, now);

				Source.IncrementUsedTables(1);
				setModifiedCommand.ExecuteNonQuery();
			}
		}
	}
}
