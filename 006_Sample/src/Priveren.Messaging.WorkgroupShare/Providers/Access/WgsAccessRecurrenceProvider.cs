/*
 * Stores recurrence patterns in the Recurrences table through ODBC and keeps their recurrence
 * exceptions, plus the timestamps of the linked appointment and folder, in step. Each public
 * operation takes a TimedLock on the shared Source.Connection. It then builds its cached
 * OdbcCommand on first use, rebinds it to that connection, fills positional parameters by enum
 * index and executes it. Add inserts a row and then finds the new ID by querying for the inserted
 * values. Add and Update then write the exception collection and stamp the linked appointment and
 * folder. GetItem fills a recurrence from one row and then loads its exceptions, and Delete
 * removes the exceptions before the row.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics.CodeAnalysis;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Recurrence provider bound to a WgsAccessProviderSource. Each command field below is created
	/// on its first use and reused by every later call, with its parameters created through the
	/// Source in effect at that moment.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class WgsAccessRecurrenceProvider : WgsRecurrenceProvider
	{
		/// <summary>
		/// Positional indexes into addCommand's parameters. The order must match both the
		/// AddParameter calls in createAddCommand and the insert's column list, because ODBC binds
		/// '?' markers by position.
		/// </summary>
		private enum AddParameters
		{
			RecurrenceType,
			DayOfMonth,
			DayOfWeekMask,
			Instance,
			Duration,
			EndTime,
			Interval,
			MonthOfYear,
			NoEndDate,
			PatternStartDate,
			PatternEndDate,
			StartTime,
			Occurrences,
			EndType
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
		/// Leaves out PatternEndDate and EndType, matching the where clause of createGetIdCommand,
		/// so those two columns play no part in finding a newly inserted row.
		/// </summary>
		private enum GetIdParameters
		{
			RecurrenceType,
			DayOfMonth,
			DayOfWeekMask,
			Instance,
			Duration,
			EndTime,
			Interval,
			MonthOfYear,
			NoEndDate,
			PatternStartDate,
			StartTime,
			Occurrences
		}

		private enum GetRecurrenceParameters
		{
			Id
		}

		/// <summary>
		/// Column ordinals of the select in createGetRecurrenceCommand. readRecurrence reads by
		/// these, so adding or moving a selected column means changing this enum as well.
		/// </summary>
		private enum RecurrenceField
		{
			Id,
			RecurrenceType,
			DayOfMonth,
			DayOfWeekMask,
			Instance,
			Duration,
			EndTime,
			Interval,
			MonthOfYear,
			NoEndDate,
			PatternStartDate,
			PatternEndDate,
			StartTime,
			Occurrences,
			EndType
		}

		/// <summary>
		/// Id comes last because the update's where-clause marker follows the fourteen set-column
		/// markers.
		/// </summary>
		private enum UpdateParameters
		{
			RecurrenceType,
			DayOfMonth,
			DayOfWeekMask,
			Instance,
			Duration,
			EndTime,
			Interval,
			MonthOfYear,
			NoEndDate,
			PatternStartDate,
			PatternEndDate,
			StartTime,
			Occurrences,
			EndType,
			Id
		}

		/// <summary>
		/// Ordinals of the appointment lookup: [ID] is column 0 and [Folder] is column 1.
		/// </summary>
		private enum getAppointmentAndFolderIdFields
		{
			AppointmentId,
			FolderId
		}

		private enum getAppointmentAndFolderIdParameters
		{
			RecurrenceId
		}

		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getRecurrenceCommand;
		private OdbcCommand updateCommand;
		private WgsAccessProviderSource source;
		private OdbcCommand getAppointmentAndFolderIdCommand;
		/// <summary>
		/// Shared helper for exception rows. Its Source is reassigned from this provider before
		/// each use, so a change to Source here carries over to it.
		/// </summary>
		private WgsAccessRecurrenceExceptionProvider recurrenceExceptionProvider = new WgsAccessRecurrenceExceptionProvider();

		public WgsAccessRecurrenceProvider()
		{
		}

		public WgsAccessRecurrenceProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		/// <summary>
		/// Hides the base Source with the Access-specific type. Commands read it when they are
		/// created and rebind to its Connection on every call.
		/// </summary>
		public new WgsAccessProviderSource Source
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
		/// Inserts the recurrence, assigns its new Id, saves its exceptions and stamps the linked
		/// appointment and folder. Null fields are replaced with defaults on the passed object
		/// itself, so the caller sees those defaults afterwards.
		/// </summary>
		public override void Add(WgsRecurrence recurrence)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (addCommand == null)
				{
					createAddCommand();
				}
				addCommand.Connection = Source.Connection;

				// Defaults are needed because the ID lookup below compares each column with '=',
				// and a SQL null never equals anything. A null column would leave the new row
				// unfindable. RecurrenceType defaults to 1 and the integer fields default to 0.
				if (recurrence.RecurrenceType == null)
				{
					recurrence.RecurrenceType = 1;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.RecurrenceType, recurrence.RecurrenceType);

				if (recurrence.DayOfMonth == null)
				{
					recurrence.DayOfMonth = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.DayOfMonth, recurrence.DayOfMonth);


				if (recurrence.DayOfWeekMask == null)
				{
					recurrence.DayOfWeekMask = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.DayOfWeekMask, recurrence.DayOfWeekMask);

				if (recurrence.Instance == null)
				{
					recurrence.Instance = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Instance, recurrence.Instance);

				if (recurrence.Duration == null)
				{
					recurrence.Duration = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Duration, recurrence.Duration);

				// Null dates become 30 December 1899 for the same reason; EndTime,
				// PatternStartDate and StartTime all take this value.
				if (recurrence.EndTime == null)
				{
					recurrence.EndTime = new DateTime(1899, 12, 30);
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.EndTime, recurrence.EndTime);

				if (recurrence.Interval == null)
				{
					recurrence.Interval = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Interval, recurrence.Interval);

				if (recurrence.MonthOfYear == null)
				{
					recurrence.MonthOfYear = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.MonthOfYear, recurrence.MonthOfYear);
				// NoEndDate and PatternEndDate get no default. NoEndDate is a plain bool, and
				// PatternEndDate is not part of the ID lookup.
				Source.SetOptionalParameter(addCommand, (int)AddParameters.NoEndDate, recurrence.NoEndDate);

				if (recurrence.PatternStartDate == null)
				{
					recurrence.PatternStartDate = new DateTime(1899, 12, 30);
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.PatternStartDate, recurrence.PatternStartDate);

				Source.SetOptionalParameter(addCommand, (int)AddParameters.PatternEndDate, recurrence.PatternEndDate);

				if (recurrence.StartTime == null)
				{
					recurrence.StartTime = new DateTime(1899, 12, 30);
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.StartTime, recurrence.StartTime);

				if (recurrence.Occurrences == null)
				{
					recurrence.Occurrences = 0;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Occurrences, recurrence.Occurrences);

				// EndType is cast to int and then to int? so it goes through the same nullable
				// parameter path; after these casts it is never null.
				Source.SetOptionalParameter(addCommand, (int)AddParameters.EndType, (int?)(int)recurrence.EndType);

				Source.IncrementUsedTables();

				addCommand.ExecuteNonQuery();

				// The new row's key is recovered as max(ID) among rows holding the same values.
				// For example, if rows 5 and 9 both match, Id becomes 9.
				if (getIdCommand == null)
				{
					createGetIdCommand();
				}
				getIdCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.RecurrenceType, recurrence.RecurrenceType);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.DayOfMonth, recurrence.DayOfMonth);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.DayOfWeekMask, recurrence.DayOfWeekMask);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.Instance, recurrence.Instance);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.Duration, recurrence.Duration);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.EndTime, recurrence.EndTime);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.Interval, recurrence.Interval);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.MonthOfYear, recurrence.MonthOfYear);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.NoEndDate, recurrence.NoEndDate);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.PatternStartDate, recurrence.PatternStartDate);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.StartTime, recurrence.StartTime);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.Occurrences, recurrence.Occurrences);

				Source.IncrementUsedTables();

				recurrence.Id = (int)getIdCommand.ExecuteScalar();
				// Exceptions are written only after Id is set, because updateRecurrenceExceptions
				// copies that Id into each exception's Recurrence field.
				updateRecurrenceExceptions(recurrence);
				// Called while this method still holds the connection lock; the helper takes the
				// same lock again.
				setLastUpdatedOnAppointmentAndFolder(recurrence.Id);
			}
		}

		public override void Delete(WgsRecurrence recurrence)
		{
			Delete(recurrence.Id);
		}

		/// <summary>
		/// Deletes the stored exceptions for the id one by one, then the recurrence row, all under
		/// one lock on the connection.
		/// </summary>
		public override void Delete(int id)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (deleteCommand == null)
				{
					createDeleteCommand();
				}
				// Points the helper at the current Source before use, because the helper holds its
				// own reference.
				recurrenceExceptionProvider.Source = Source;
				WgsRecurrenceExceptionCollection exceptions = recurrenceExceptionProvider.GetItems(id);
				foreach (WgsRecurrenceException exception in exceptions)
				{
					recurrenceExceptionProvider.Delete(exception);
				}

				deleteCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, id);

				Source.IncrementUsedTables();

				deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// ExecuteScalar returns null when the select yields no row, so a non-null result means a
		/// row with this ID exists.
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

				Source.IncrementUsedTables();

				int? result = (int?)existsCommand.ExecuteScalar();
				return result != null;
			}
		}

		/// <summary>
		/// An Id of 0 marks an unsaved recurrence and is routed to Add, which also applies the null
		/// defaults. This path writes nullable fields exactly as they are.
		/// </summary>
		public override void Update(WgsRecurrence recurrence)
		{
			if (recurrence.Id == 0)
			{
				Add(recurrence);
				return;
			}

			using (TimedLock.Lock(Source.Connection))
			{
				if (updateCommand == null)
				{
					createUpdateCommand();
				}
				updateCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RecurrenceType, recurrence.RecurrenceType);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.DayOfMonth, recurrence.DayOfMonth);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.DayOfWeekMask, recurrence.DayOfWeekMask);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Instance, recurrence.Instance);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Duration, recurrence.Duration);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.EndTime, recurrence.EndTime);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Interval, recurrence.Interval);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MonthOfYear, recurrence.MonthOfYear);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.NoEndDate, recurrence.NoEndDate);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.PatternStartDate, recurrence.PatternStartDate);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.PatternEndDate, recurrence.PatternEndDate);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.StartTime, recurrence.StartTime);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Occurrences, recurrence.Occurrences);
				Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.EndType, (int?)(int)recurrence.EndType);
				
				// Id is bound last to fill the where-clause marker that follows the set values.
				Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, recurrence.Id);

				Source.IncrementUsedTables();
				updateCommand.ExecuteNonQuery();
				// Saving exceptions and stamping the appointment and folder follow the row update,
				// in the same order as in Add.
				updateRecurrenceExceptions(recurrence);
				setLastUpdatedOnAppointmentAndFolder(recurrence.Id);
			}
		}

		/// <summary>
		/// Fills a new WgsRecurrence. If no row matches, the result keeps its constructor values.
		/// </summary>
		public override WgsRecurrence GetItem(int id)
		{
			WgsRecurrence result = new WgsRecurrence();
			GetItem(id, result);
			return result;
		}

		/// <summary>
		/// Fills the given object in place from the row with this id, then loads its exceptions. If
		/// no row matches, readRecurrence is skipped and the object keeps its previous values.
		/// Exceptions are then loaded for the object's existing Id rather than the requested id.
		/// </summary>
		public override void GetItem(int id, WgsRecurrence recurrence)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getRecurrenceCommand == null)
				{
					createGetRecurrenceCommand();
				}
				getRecurrenceCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getRecurrenceCommand, (int)GetRecurrenceParameters.Id, id);

				Source.IncrementUsedTables();

				using (OdbcDataReader reader = getRecurrenceCommand.ExecuteReader())
				{
					if (reader.Read())
					{
						readRecurrence(reader, recurrence);
					}
				}

				readRecurrenceRelatedRecords(recurrence);
			}
		}

		/// <summary>
		/// Parameter creation order must match AddParameters and the insert's column list, since
		/// markers bind by position.
		/// </summary>
		private void createAddCommand()
		{
			addCommand = new OdbcCommand("insert into Recurrences (RecurrenceType, DayOfMonth, DayOfWeekMask, Instance, Duration, EndTime, Interval, MonthOfYear, NoEndDate, PatternStartDate, PatternEndDate, StartTime, Occurrences, EndType) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			Source.AddParameter(addCommand, "RecurrenceType", OdbcType.Int);
			Source.AddParameter(addCommand, "DayOfMonth", OdbcType.Int);
			Source.AddParameter(addCommand, "DayOfWeekMask", OdbcType.Int);
			Source.AddParameter(addCommand, "Instance", OdbcType.Int);
			Source.AddParameter(addCommand, "Duration", OdbcType.Int);
			Source.AddParameter(addCommand, "EndTime", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Interval", OdbcType.Int);
			Source.AddParameter(addCommand, "MonthOfYear", OdbcType.Int);
			Source.AddParameter(addCommand, "NoEndDate", OdbcType.Bit);
			Source.AddParameter(addCommand, "PatternStartDate", OdbcType.DateTime);
			Source.AddParameter(addCommand, "PatternEndDate", OdbcType.DateTime);
			Source.AddParameter(addCommand, "StartTime", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Occurrences", OdbcType.Int);
			Source.AddParameter(addCommand, "EndType", OdbcType.Int);
		}

		private void createDeleteCommand()
		{
			deleteCommand = new OdbcCommand("delete from Recurrences where (ID = ?)");
			Source.AddParameter(deleteCommand, "Id", OdbcType.Int);
		}

		private void createExistsCommand()
		{
			existsCommand = new OdbcCommand("select [ID] from Recurrences where ([ID] = ?)");
			Source.AddParameter(existsCommand, "ID", OdbcType.Int);
		}

		private void createGetIdCommand()
		{
			// Every listed column is compared with '=', which is why Add replaces nulls before
			// this runs. Parameters follow the GetIdParameters order.
			getIdCommand = new OdbcCommand("select max([ID]) from Recurrences where (RecurrenceType = ? and DayOfMonth = ? and DayOfWeekMask = ? and Instance = ? and Duration = ? and EndTime = ? and Interval = ? and MonthOfYear = ? and NoEndDate = ? and PatternStartDate = ? and StartTime = ? and Occurrences = ?)");
			Source.AddParameter(getIdCommand, "RecurrenceType", OdbcType.Int);
			Source.AddParameter(getIdCommand, "DayOfMonth", OdbcType.Int);
			Source.AddParameter(getIdCommand, "DayOfWeekMask", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Instance", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Duration", OdbcType.Int);
			Source.AddParameter(getIdCommand, "EndTime", OdbcType.DateTime);
			Source.AddParameter(getIdCommand, "Interval", OdbcType.Int);
			Source.AddParameter(getIdCommand, "MonthOfYear", OdbcType.Int);
			Source.AddParameter(getIdCommand, "NoEndDate", OdbcType.Bit);
			Source.AddParameter(getIdCommand, "PatternStartDate", OdbcType.DateTime);
			Source.AddParameter(getIdCommand, "StartTime", OdbcType.DateTime);
			Source.AddParameter(getIdCommand, "Occurrences", OdbcType.Int);
		}

		private void createUpdateCommand()
		{
			updateCommand = new OdbcCommand("update Recurrences set RecurrenceType = ?, DayOfMonth = ?, DayOfWeekMask = ?, Instance = ?, Duration = ?, EndTime = ?, Interval = ?, MonthOfYear = ?, NoEndDate = ?, PatternStartDate = ?, PatternEndDate = ?, StartTime = ?, Occurrences = ?, EndType = ? where ([ID] = ? )");
			Source.AddParameter(updateCommand, "RecurrenceType", OdbcType.Int);
			Source.AddParameter(updateCommand, "DayOfMonth", OdbcType.Int);
			Source.AddParameter(updateCommand, "DayOfWeekMask", OdbcType.Int);
			Source.AddParameter(updateCommand, "Instance", OdbcType.Int);
			Source.AddParameter(updateCommand, "Duration", OdbcType.Int);
			Source.AddParameter(updateCommand, "EndTime", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Interval", OdbcType.Int);
			Source.AddParameter(updateCommand, "MonthOfYear", OdbcType.Int);
			Source.AddParameter(updateCommand, "NoEndDate", OdbcType.Bit);
			Source.AddParameter(updateCommand, "PatternStartDate", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "PatternEndDate", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "StartTime", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Occurrences", OdbcType.Int);
			Source.AddParameter(updateCommand, "EndType", OdbcType.Int);
			Source.AddParameter(updateCommand, "ID", OdbcType.Int);
		}

		private void createGetRecurrenceCommand()
		{
			// The column order here defines the RecurrenceField ordinals.
			getRecurrenceCommand = new OdbcCommand("select ID, RecurrenceType, DayOfMonth, DayOfWeekMask, Instance, Duration, EndTime, Interval, MonthOfYear, NoEndDate, PatternStartDate, PatternEndDate, StartTime, Occurrences, EndType from Recurrences where ([ID] = ?)");
			Source.AddParameter(getRecurrenceCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Deletes removed exceptions first, then writes each remaining one with its Recurrence set
		/// to this recurrence's Id. This is what ties new exceptions to a freshly added row.
		/// </summary>
		private void updateRecurrenceExceptions(WgsRecurrence recurrence)
		{
			recurrenceExceptionProvider.Source = Source;
			foreach (WgsRecurrenceException exception in recurrence.Exceptions.DeletedItems)
			{
				recurrenceExceptionProvider.Delete(exception);
			}
			foreach (WgsRecurrenceException exception in recurrence.Exceptions)
			{
				exception.Recurrence = recurrence.Id;
				recurrenceExceptionProvider.Update(exception);
			}
		}

		/// <summary>
		/// Copies one row into the object, turning database nulls into null properties. Only Id and
		/// NoEndDate are read without a null check.
		/// </summary>
		private void readRecurrence(OdbcDataReader reader, WgsRecurrence recurrence)
		{
			recurrence.Id = reader.GetInt32((int)RecurrenceField.Id);
			if (!reader.IsDBNull((int)RecurrenceField.RecurrenceType))
			{
				recurrence.RecurrenceType = reader.GetInt32((int)RecurrenceField.RecurrenceType);
			}
			else
			{
				recurrence.RecurrenceType = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.DayOfMonth))
			{
				recurrence.DayOfMonth = reader.GetInt32((int)RecurrenceField.DayOfMonth);
			}
			else
			{
				recurrence.DayOfMonth = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.DayOfWeekMask))
			{
				recurrence.DayOfWeekMask = reader.GetInt32((int)RecurrenceField.DayOfWeekMask);
			}
			else
			{
				recurrence.DayOfWeekMask = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.Instance))
			{
				recurrence.Instance = reader.GetInt32((int)RecurrenceField.Instance);
			}
			else
			{
				recurrence.Instance = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.Duration))
			{
				recurrence.Duration = reader.GetInt32((int)RecurrenceField.Duration);
			}
			else
			{
				recurrence.Duration = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.EndTime))
			{
				recurrence.EndTime = reader.GetDateTime((int)RecurrenceField.EndTime);
			}
			else
			{
				recurrence.EndTime = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.Interval))
			{
				recurrence.Interval = reader.GetInt32((int)RecurrenceField.Interval);
			}
			else
			{
				recurrence.Interval = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.MonthOfYear))
			{
				recurrence.MonthOfYear = reader.GetInt32((int)RecurrenceField.MonthOfYear);
			}
			else
			{
				recurrence.MonthOfYear = null;
			}
			recurrence.NoEndDate = reader.GetBoolean((int)RecurrenceField.NoEndDate);
			if (!reader.IsDBNull((int)RecurrenceField.PatternStartDate))
			{
				recurrence.PatternStartDate = reader.GetDateTime((int)RecurrenceField.PatternStartDate);
			}
			else
			{
				recurrence.PatternStartDate = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.PatternEndDate))
			{
				recurrence.PatternEndDate = reader.GetDateTime((int)RecurrenceField.PatternEndDate);
			}
			else
			{
				recurrence.PatternEndDate = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.StartTime))
			{
				recurrence.StartTime = reader.GetDateTime((int)RecurrenceField.StartTime);
			}
			else
			{
				recurrence.StartTime = null;
			}
			if (!reader.IsDBNull((int)RecurrenceField.Occurrences))
			{
				recurrence.Occurrences = reader.GetInt32((int)RecurrenceField.Occurrences);
			}
			else
			{
				recurrence.Occurrences = null;
			}
			// EndType is derived. If NoEndDate is set, the result is NoEnd. Otherwise the stored
			// EndType is kept when it is one of the three known values, and a missing value (read
			// as -1) or any other value is inferred from the pattern fields.
			if (recurrence.NoEndDate)
			{
				recurrence.EndType = WgsRecurrenceEndType.NoEnd;
			}
			else
			{
				var endType = -1;
				if (!reader.IsDBNull((int)RecurrenceField.EndType))
				{
					endType = reader.GetInt32((int)RecurrenceField.EndType);
				}
				recurrence.EndType = (WgsRecurrenceEndType)endType;
				if ((recurrence.EndType != WgsRecurrenceEndType.NoEnd)
					&& (recurrence.EndType != WgsRecurrenceEndType.AfterNumberOfOccurrences)
					&& (recurrence.EndType != WgsRecurrenceEndType.OnDate))
				{
					// Inference order: a PatternEndDate gives OnDate, else a positive Occurrences
					// gives AfterNumberOfOccurrences, else NoEnd. For example, EndType null,
					// PatternEndDate null and Occurrences 10 give -1 and then
					// AfterNumberOfOccurrences. A null Occurrences is not greater than 0 and gives
					// NoEnd.
					if (recurrence.PatternEndDate != null)
					{
						recurrence.EndType = WgsRecurrenceEndType.OnDate;
					}
					else if (recurrence.Occurrences > 0)
					{
						recurrence.EndType = WgsRecurrenceEndType.AfterNumberOfOccurrences;
					}
					else
					{
						recurrence.EndType = WgsRecurrenceEndType.NoEnd;
					}
				}
			}
		}

		/// <summary>
		/// Loads the exceptions stored under recurrence.Id into its Exceptions collection.
		/// </summary>
		private void readRecurrenceRelatedRecords(WgsRecurrence recurrence)
		{
			recurrenceExceptionProvider.Source = Source;
			recurrenceExceptionProvider.GetItems(recurrence.Id, recurrence.Exceptions);
        }

		private void createGetAppointmentAndFolderIdCommand()
		{
            getAppointmentAndFolderIdCommand = new OdbcCommand("SELECT [ID], [Folder] FROM [Appointments] where [Recurrence] = ?");
            Source.AddParameter(getAppointmentAndFolderIdCommand, "Recurrence", OdbcType.Int);
		}

        /// <summary>
        /// Stamps the appointment that uses this recurrence, and its folder, with the current time.
        /// If several appointments reference the recurrence, the loop keeps only the last row read.
        /// If none do, both ids stay 0 and nothing is written.
        /// </summary>
        private void setLastUpdatedOnAppointmentAndFolder(int recurrenceId)
        {
                var appointmentId = 0;
                var folderId = 0;
            using (TimedLock.Lock(Source.Connection))
                {
                    if (getAppointmentAndFolderIdCommand == null)
                    {
                        createGetAppointmentAndFolderIdCommand();
                    }
                    getAppointmentAndFolderIdCommand.Connection = Source.Connection;
                    Source.SetRequiredParameter(getAppointmentAndFolderIdCommand, (int)getAppointmentAndFolderIdParameters.RecurrenceId, recurrenceId);
                    Source.IncrementUsedTables();
            using (OdbcDataReader reader = getAppointmentAndFolderIdCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    folderId = reader.GetInt32((int)getAppointmentAndFolderIdFields.FolderId);
                    appointmentId = reader.GetInt32((int)getAppointmentAndFolderIdFields.AppointmentId);
                }
            }
        }
            
            // Both ids must be non-zero before anything is updated.
            if (folderId != 0) 
            {
                if (appointmentId == 0) 
                {
                    return;
                }

                // The timestamp is local time converted to UTC, plus one hour when local time is
                // in daylight saving. For example, 14:00 local in a zone two hours ahead of UTC
                // during daylight saving becomes 12:00 UTC, then 13:00.
                var utcNow = DateTime.Now;
                if (utcNow.IsDaylightSavingTime()) 
                {
                    utcNow = utcNow.ToUniversalTime().AddHours(1);
                } else 
                {
                    utcNow = utcNow.ToUniversalTime();
                }

                // New providers sharing this Source write the same timestamp to the folder and
                // then the appointment. These writes run after the lock taken above has been
                // released.
                new WgsAccessFolderProvider 
                { 
                    Source = Source 
                }.SetLastItemUpdate(folderId, utcNow);

                new WgsAccessAppointmentProvider 
                { 
                    Source = Source 
                }.SetModified(utcNow, appointmentId);
            }
        }
	}
}
