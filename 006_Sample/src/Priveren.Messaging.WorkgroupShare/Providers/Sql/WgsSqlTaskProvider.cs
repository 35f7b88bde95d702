/*
 * Stores and reads task rows in a Tasks table over ODBC, using a shared WgsSqlProviderSource for
 * pooled connections and parameter helpers. Each public operation builds a fresh command with
 * positional ? placeholders, binds values at the indices given by one of the private enums, runs
 * it on a pooled connection and disposes both. Writes also keep companion records in step through
 * the recurrence, note and folder providers, and each of these is handed this provider's Source
 * just before use. Reads fill WgsTask objects column by column, then load the full recurrence and
 * stamp the task with this provider. Source must be set before any operation is called.
 */
using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.Utilities;
using Priveren.Messaging.WorkgroupShare.Properties;
using System;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
	/// <summary>
	/// Provides a data source for the a Tasks.
	/// </summary>
	public class WgsSqlTaskProvider : WgsTaskProvider
	{
		/// <summary>
		/// Ordinal positions of the parameters built by createAddCommand. ODBC binds ? placeholders
		/// by position, so this order must match both the insert's column list and the order of its
		/// AddParameter calls, or values land in the wrong columns. Id is absent because the insert
		/// leaves it to the database.
		/// </summary>
		private enum AddParameters
		{
			Name = 0,
			Complete,
			Deadline,
			Start,
			Owner,
			Folder,
			Created,
			Modified,
			Completed,
			Status,
			PercentageComplete,
			TotalWork,
			ActualWork,
			Mileage,
			BillingInformation,
			Private,
			Recurrence,
			Categories,
			Priority,
			Contacts,
			Companies,
			MessageClass,
			AssignedTo,
			FormDescription,
			FormDescription2,
			Reminder,
			RemindTime,
			FlagDueBy,
		}

		private enum DeleteParameters
		{
			Id = 0,
		}

		private enum ExistsParameters
		{
			Id = 0,
		}

		/// <summary>
		/// Each filter column is bound twice: once for the equality test and once for the "? is
		/// null" test. Each value/IsNull pair therefore receives the same value.
		/// </summary>
		private enum GetIdParameters
		{
			Owner = 0,
			OwnerIsNull,
			Folder,
			FolderIsNull,
			Name,
			NameIsNull
		}

		/// <summary>
		/// Folder is index 0 and Create is index 1, which matches the placeholder order in
		/// createGetItemCountDateCommand. The simpler count command uses only index 0.
		/// </summary>
		private enum GetItemCountParameter
		{
			Folder = 0,
			Create
		}

		/// <summary>
		/// Positions of the placeholders in the query text held in
		/// Resources.GetTasksByDateRangeSqlQuery. The same two range bounds are bound repeatedly,
		/// so the query's placeholders must appear in exactly this order.
		/// </summary>
		private enum GetItemsByDateRangeParameters
		{
			FolderID = 0,
			TaskStartDateRangeBegin,
			TaskStartDateRangeEnd,
			TaskStartDateBeforeEndDate,
			RecurrenceStartDateRangeBegin,
			RecurrenceStartDateRangeEnd,
			RecurrenceEndDateRangeBegin,
			RecurrenceEndDateRangeEnd,
			TaskStartBeforeRangeBegin,
			RecurrenceStartBeforeRangeBegin,
			RecurrenceEndAfterRangeEnd
		}

		private enum GetModifiedItemsParameters
		{
			Folder = 0,
			Modified
		}

		private enum GetTaskParameters
		{
			Id = 0,
		}

		/// <summary>
		/// Column ordinals of the select list shared by the single-task, folder and modified-since
		/// queries. Id is ordinal 0, so every other field sits one position higher than in
		/// AddParameters.
		/// </summary>
		private enum TaskField
		{
			Id,
			Name,
			Complete,
			Deadline,
			Start,
			Owner,
			Folder,
			Created,
			Modified,
			Completed,
			Status,
			PercentageComplete,
			TotalWork,
			ActualWork,
			Mileage,
			BillingInformation,
			Private,
			Recurrence,
			Categories,
			Priority,
			Contacts,
			Companies,
			MessageClass,
			AssignedTo,
			FormDescription,
			FormDescription2,
			Reminder,
			RemindTime,
			FlagDueBy
		}

		/// <summary>
		/// Matches the update statement. Created is left out so an update never changes the
		/// creation time, and Id comes last because it feeds the where clause.
		/// </summary>
		private enum UpdateParameters
		{
			Name = 0,
			Complete,
			Deadline,
			Start,
			Owner,
			Folder,
			Modified,
			Completed,
			Status,
			PercentageComplete,
			TotalWork,
			ActualWork,
			Mileage,
			BillingInformation,
			Private,
			Recurrence,
			Categories,
			Priority,
			Contacts,
			Companies,
			MessageClass,
			AssignedTo,
			FormDescription,
			FormDescription2,
			Reminder,
			RemindTime,
			FlagDueBy,
			Id
		}

		/// <summary>
		/// Stored in the Recurrence column when a task has no recurrence. readTask treats a stored
		/// 0 the same as no recurrence.
		/// </summary>
		private static readonly int noRecurrenceId = 0;

		/// <summary>
		/// Null until assigned through the constructor or the Source property. Every operation
		/// dereferences it.
		/// </summary>
		private WgsSqlProviderSource source = null;

		/// <summary>
		/// Companion providers are created once per instance. Their Source is reassigned to this
		/// provider's Source right before each use, so they always share its connection pool.
		/// </summary>
		private  WgsSqlRecurrenceProvider recurrenceProvider = new WgsSqlRecurrenceProvider();

		private  WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();

		private  WgsSqlFolderProvider folderProvider = new WgsSqlFolderProvider();

		/// <summary>
		/// Leaves Source null, so it has to be assigned before any operation.
		/// </summary>
		public WgsSqlTaskProvider()
			: base()
		{
		}

		public WgsSqlTaskProvider(WgsSqlProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		public WgsSqlProviderSource Source
		{
			get { return source; }
			set { source = value; }
		}

		/// <summary>
		/// Inserts the row, looks up its new Id, saves notes under that Id, and then touches the
		/// folder's last-update time. A recurrence is inserted before the task row so its Id can be
		/// stored in the Recurrence column.
		/// </summary>
		public override void Add(WgsTask task)
		{
			// Converts local now to UTC and adds one hour when the local time is in daylight
			// saving. For example, 10:00 local at UTC-4 under DST gives 14:00 + 1 = 15:00. The
			// same value is used for Created, Modified and the folder's last-update time.
			DateTime currentDateTime = DateTime.Now;
			//adjusting to deal with the daylight savings government decree.
			if (currentDateTime.IsDaylightSavingTime())
				currentDateTime = currentDateTime.ToUniversalTime().AddHours(1);
			else
				currentDateTime = currentDateTime.ToUniversalTime();
                
			OdbcCommand addCommand = createAddCommand();
			using (addCommand)
			{
				// Disposing the acquisition hands the connection back to Source's pool, even when
				// execution throws.
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					addCommand.Connection = connection.Item;
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, task.Name);
					Source.SetRequiredParameter(addCommand, (int)AddParameters.Complete, task.Complete);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Deadline, task.Deadline);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Start, task.Start);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Owner, task.OwnerId);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Folder, task.Folder);
					// Created and Modified are written onto the caller's task object as well, so
					// after Add it holds the stored timestamps.
					task.Created = currentDateTime;
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, task.Created);
					task.Modified = currentDateTime;
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Modified, task.Modified);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Completed, task.Completed);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Status, task.Status);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.PercentageComplete, task.PercentageComplete);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.TotalWork, task.TotalWork);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.ActualWork, task.ActualWork);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Mileage, task.Mileage);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.BillingInformation, task.BillingInformation);
					Source.SetRequiredParameter(addCommand, (int)AddParameters.Private, task.Private);
					// Despite its name, this holds the recurrence Id, not the task Id. It stays 0
					// when the task has no recurrence.
					int taskId = noRecurrenceId;
					if (task.Recurrence != null)
					{
						// recurrenceProvider.Add must run before the insert executes because the
						// Recurrence column takes the Id that Add leaves on task.Recurrence.
						recurrenceProvider.Source = Source;
						recurrenceProvider.Add(task.Recurrence);
						taskId = task.Recurrence.Id;
					}
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Recurrence, (int?)taskId);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Categories, task.Categories);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Priority, task.Priority);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Contacts, task.Contacts);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Companies, task.Companies);

					// Ignore property setting, always write "IPM.Task" because of ESHELP-833.
					task.MessageClass = "IPM.Task";
					Source.SetOptionalParameter(addCommand, (int)AddParameters.MessageClass, task.MessageClass);

					Source.SetOptionalParameter(addCommand, (int)AddParameters.AssignedTo, task.AssignedTo);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription, task.FormDescription);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription2, task.FormDescription2);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.Reminder, task.Reminder);
					Source.SetOptionalParameter(addCommand, (int)AddParameters.RemindTime, task.RemindTime);
					// The DateTimeOffset is stored as its UTC DateTime, and a null value stays
					// null. readTask rebuilds it with a zero offset.
					Source.SetOptionalParameter(addCommand, (int)AddParameters.FlagDueBy, task.FlagDueBy == null ? (DateTime?)null : task.FlagDueBy.Value.UtcDateTime);
					addCommand.ExecuteNonQuery();
				}
			}

			// Handling task (one which doesn't have a recurrence) with duration longer than 
			// a day. Get task id for this task.
			using (OdbcCommand idCommand = createGetIdCommand())
			{
				// The new Id is recovered as the largest ID among rows with the same owner, folder
				// and name, where null matches null. This relies on the row just inserted having
				// the highest ID among such rows.
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					idCommand.Connection = connection.Item;
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.Owner, task.OwnerId);
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.OwnerIsNull, task.OwnerId);
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.Folder, task.Folder);
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.FolderIsNull, task.Folder);
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.Name, task.Name);
					Source.SetOptionalParameter(idCommand, (int)GetIdParameters.NameIsNull, task.Name);
					task.Id = (int)idCommand.ExecuteScalar();
				}
			}

			// Must follow the Id lookup because each note's OwnerId is set from task.Id. Passing
			// true skips the recurrence update, since the recurrence was just added.
			updateTaskRelatedRecords(task, true);

			// The folder's last-update time is only touched when the task belongs to a folder.
			if (task.Folder != null)
			{
				folderProvider.Source = Source;
				folderProvider.SetLastItemUpdate(task.Folder.Value, currentDateTime);
			}
		}

		/// <summary>
		/// Deletes the row by Id, then the recurrence and notes, then touches the folder's
		/// last-update time. Recurrence and Folder are taken from the passed object, not from the
		/// row, so the object has to reflect what was stored.
		/// </summary>
		public override void Delete(WgsTask task)
		{
			using (OdbcCommand deleteCommand = createDeleteCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					deleteCommand.Connection = connection.Item;
					Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, task.Id);
					deleteCommand.ExecuteNonQuery();
				}
			}

			deleteTaskRelatedRecords(task);

			if (task.Folder != null)
			{
				folderProvider.Source = Source;
				// Uses the same UTC-plus-daylight-saving-hour rule as Add for the folder
				// timestamp.
				DateTime currentDateTime = DateTime.Now;
				if (currentDateTime.IsDaylightSavingTime()) currentDateTime = currentDateTime.ToUniversalTime().AddHours(1);
				else currentDateTime = currentDateTime.ToUniversalTime();
				folderProvider.SetLastItemUpdate(task.Folder.Value, currentDateTime);
			}
		}

		public override void Delete(int id)
		{
			// The task is loaded first so its recurrence, notes and folder are known to
			// Delete(WgsTask).
			WgsTask task = GetItem(id);
			Delete(task);
		}

		/// <summary>
		/// Tasks are read first so each one's recurrence and notes can be removed. A single
		/// statement then deletes every row in the folder. The folder timestamp is updated even
		/// when the folder held no tasks. Reading through GetItems also loads each task's full
		/// recurrence before it is deleted.
		/// </summary>
		public override void DeleteAll(int folderId)
		{
			WgsTaskCollection tasks = GetItems(folderId);
			foreach (WgsTask task in tasks)
			{
				deleteTaskRelatedRecords(task);
			}

			OdbcCommand deleteAllCommand = createDeleteAllCommand();
			using (deleteAllCommand)
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					deleteAllCommand.Connection = connection.Item;
					// Index 0 is the command's only parameter, the folder Id.
					Source.SetRequiredParameter(deleteAllCommand, 0, folderId);
					deleteAllCommand.ExecuteNonQuery();
				}
			}
			folderProvider.Source = Source;
			DateTime currentDateTime = DateTime.Now;
			if (currentDateTime.IsDaylightSavingTime()) currentDateTime = currentDateTime.ToUniversalTime().AddHours(1);
			else currentDateTime = currentDateTime.ToUniversalTime();
			folderProvider.SetLastItemUpdate(folderId, currentDateTime);
		}

		/// <summary>
		/// Returns true when a row with the Id exists. With no matching row ExecuteScalar returns
		/// null, the cast to int? keeps it null, and the result is false.
		/// </summary>
		public override bool Exists(int id)
		{
			using (OdbcCommand existsCommand = createExistsCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					existsCommand.Connection = connection.Item;
					Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);
					return (int?)existsCommand.ExecuteScalar() != null;
				}
			}
		}

		public override void Update(WgsTask task)
		{
			// An Id of 0 marks a task that has never been saved, so it is inserted instead and Add
			// assigns its Id.
			if (task.Id == 0)
			{
				Add(task);
				return;
			}
            
			DateTime currentDateTime = DateTime.Now;
			//dealing with daylight savings time, U.S government decree
			if (currentDateTime.IsDaylightSavingTime()) currentDateTime = currentDateTime.ToUniversalTime().AddHours(1);
			else currentDateTime = currentDateTime.ToUniversalTime();
			// Notes and the existing recurrence are saved before the task row. Deleted notes are
			// removed here too.
			updateTaskRelatedRecords(task, false);

			OdbcCommand updateCommand = createUpdateCommand();
			using (updateCommand)
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					updateCommand.Connection = connection.Item;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, task.Name);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Complete, task.Complete);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Deadline, task.Deadline);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Start, task.Start);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Owner, task.OwnerId);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Folder, task.Folder);
					task.Modified = currentDateTime;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Modified, task.Modified);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Completed, task.Completed);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Status, task.Status);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.PercentageComplete, task.PercentageComplete);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.TotalWork, task.TotalWork);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.ActualWork, task.ActualWork);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Mileage, task.Mileage);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.BillingInformation, task.BillingInformation);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Private, task.Private);
					// Taken from the recurrence already attached to the task. It is 0 when there
					// is none, the same value as noRecurrenceId.
					int taskId = 0;
					if (task.Recurrence != null)
					{
						taskId = task.Recurrence.Id;
					}
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Recurrence, (int?)taskId);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Categories, task.Categories);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Priority, task.Priority);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Contacts, task.Contacts);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Companies, task.Companies);

					// Ignore property setting, always write "IPM.Task" because of ESHELP-833.
					task.MessageClass = "IPM.Task";
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MessageClass, task.MessageClass);

					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.AssignedTo, task.AssignedTo);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription, task.FormDescription);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription2, task.FormDescription2);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Reminder, task.Reminder);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RemindTime, task.RemindTime);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FlagDueBy, task.FlagDueBy == null ? (DateTime?)null : task.FlagDueBy.Value.UtcDateTime);
					// Bound last to match the where clause, which follows all 27 set clauses.
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, task.Id);
					updateCommand.ExecuteNonQuery();
				}
			}

			// Reuses the timestamp written to Modified, so the row and the folder share one update
			// time.
			if (task.Folder != null)
			{
				folderProvider.Source = Source;
				folderProvider.SetLastItemUpdate(task.Folder.Value, currentDateTime);
			}
		}

		/// <summary>
		/// When no row matches, this still returns a new, unfilled WgsTask, stamped with this
		/// provider by readTaskRelatedRecords.
		/// </summary>
		public override WgsTask GetItem(int id)
		{
			WgsTask task = new WgsTask();
			GetItem(id, task);
			return task;
		}

		/// <summary>
		/// Fills the given task in place. String and reminder fields whose columns are null keep
		/// whatever the object already held, because readTask only assigns them when a value is
		/// present.
		/// </summary>
		public override void GetItem(int id, WgsTask task)
		{
			using (OdbcCommand getTaskCommand = createGetTaskCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getTaskCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getTaskCommand, (int)GetTaskParameters.Id, id);
					using (OdbcDataReader reader = getTaskCommand.ExecuteReader())
					{
						if (reader.Read())
						{
							readTask(reader, task);
						}
					}
				}
			}
			// Runs after the reader and connection are disposed, so the recurrence lookup takes
			// its own pooled connection.
			readTaskRelatedRecords(task);
		}

		public override WgsTaskCollection GetItems(int folderId)
		{
			WgsTaskCollection tasks = new WgsTaskCollection();
			GetItems(folderId, tasks);
			return tasks;
		}

		/// <summary>
		/// Appends to the given collection rather than replacing its contents.
		/// </summary>
		public override void GetItems(int folderId, WgsTaskCollection tasks)
		{
			using (OdbcCommand getTasksCommand = createGetTasksCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getTasksCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getTasksCommand, 0, folderId);
					using (OdbcDataReader reader = getTasksCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							WgsTask task = new WgsTask();
							readTask(reader, task);
							tasks.Add(task);
						}
					}
				}
			}
			// The loop covers the whole collection, so items that were already in it before the
			// call are also reloaded and stamped.
			foreach (WgsTask task in tasks)
			{
				readTaskRelatedRecords(task);
			}
		}

		public override WgsTaskCollection GetModifiedItems(int folderId, DateTime rangeStart)
		{
			WgsTaskCollection tasks = new WgsTaskCollection();
			GetModifiedItems(folderId, rangeStart, tasks);
			return tasks;
		}

		/// <summary>
		/// Returns tasks in the folder whose Modified is strictly later than rangeStart. Modified
		/// is stored with the same daylight-saving-adjusted UTC rule used by Add and Update.
		/// </summary>
		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsTaskCollection tasks)
		{
			using (OdbcCommand getModifiedTasksCommand = createGetModifiedItemsCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getModifiedTasksCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getModifiedTasksCommand, (int)GetModifiedItemsParameters.Folder, folderId);
					Source.SetRequiredParameter(getModifiedTasksCommand, (int)GetModifiedItemsParameters.Modified, rangeStart);
					using (OdbcDataReader reader = getModifiedTasksCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							WgsTask task = new WgsTask();
							readTask(reader, task);
							tasks.Add(task);
						}
					}
				}
			}
			foreach (WgsTask task in tasks)
			{
				readTaskRelatedRecords(task);
			}
		}

		public override WgsTaskCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
		{
			WgsTaskCollection tasks = new WgsTaskCollection();
			GetItemsByDate(folderId, rangeStart, rangeEnd, tasks);
			return tasks;
		}

		/// <summary>
		/// Binds rangeStart and rangeEnd into eleven placeholders in the order of
		/// GetItemsByDateRangeParameters. Which tasks count as in range is decided entirely by the
		/// resource query.
		/// </summary>
		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsTaskCollection tasks)
		{
			using (OdbcCommand getItemsByDateCommand = createGetItemsByDateCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getItemsByDateCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.FolderID, folderId);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateRangeBegin, rangeStart);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateRangeEnd, rangeEnd);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateBeforeEndDate, rangeEnd);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartDateRangeBegin, rangeStart);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartDateRangeEnd, rangeEnd);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndDateRangeBegin, rangeStart);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndDateRangeEnd, rangeEnd);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartBeforeRangeBegin, rangeStart);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartBeforeRangeBegin, rangeStart);
					Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndAfterRangeEnd, rangeEnd);
					using (OdbcDataReader reader = getItemsByDateCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							WgsTask task = new WgsTask();
							readTask(reader, task);
							tasks.Add(task);
						}
					}
				}
			}
			foreach (WgsTask task in tasks)
			{
				readTaskRelatedRecords(task);
			}
		}

		/// <summary>
		/// count(ID) yields a number even for an empty folder (0), so the scalar always casts to
		/// int.
		/// </summary>
		public override int GetItemCount(int folderId)
		{
			using (OdbcCommand getItemCountCommand = createGetItemCountCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getItemCountCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getItemCountCommand, (int)GetItemCountParameter.Folder, folderId);
					return (int)getItemCountCommand.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Counts tasks in the folder created on or after rangeStart. Parameters are set by index,
		/// so setting Create before Folder does not affect binding.
		/// </summary>
		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			using (OdbcCommand getItemCountCommand = createGetItemCountDateCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					getItemCountCommand.Connection = connection.Item;
					Source.SetRequiredParameter(getItemCountCommand, (int)GetItemCountParameter.Create, rangeStart);
					Source.SetRequiredParameter(getItemCountCommand, (int)GetItemCountParameter.Folder, folderId);
					return (int)getItemCountCommand.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// ODBC matches ? placeholders by position, not by name. The names given to AddParameter
		/// are labels only, and the call order must follow both the column list and AddParameters.
		/// </summary>
		private OdbcCommand createAddCommand()
		{
			OdbcCommand cmd = new OdbcCommand("insert into Tasks ([Name], Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, " +
				"TotalWork, ActualWork, Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, " +
				"Companies, MessageClass, AssignedTo, FormDescription, FormDescription2, Reminder, RemindTime, " +
				"FlagDueBy) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			Source.AddParameter(cmd, "Name", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Complete", OdbcType.Bit);
			Source.AddParameter(cmd, "Deadline", OdbcType.DateTime);
			Source.AddParameter(cmd, "Start", OdbcType.DateTime);
			Source.AddParameter(cmd, "Owner", OdbcType.Int);
			Source.AddParameter(cmd, "Folder", OdbcType.Int);
			Source.AddParameter(cmd, "Created", OdbcType.DateTime);
			Source.AddParameter(cmd, "Modified", OdbcType.DateTime);
			Source.AddParameter(cmd, "Completed", OdbcType.DateTime);
			Source.AddParameter(cmd, "Status", OdbcType.Int);
			Source.AddParameter(cmd, "PercentageComplete", OdbcType.Int);
			Source.AddParameter(cmd, "TotalWork", OdbcType.Int);
			Source.AddParameter(cmd, "ActualWork", OdbcType.Int);
			Source.AddParameter(cmd, "Mileage", OdbcType.NVarChar);
			Source.AddParameter(cmd, "BillingInformation", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Private", OdbcType.Bit);
			Source.AddParameter(cmd, "Recurrence", OdbcType.Int);
			Source.AddParameter(cmd, "Categories", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Priority", OdbcType.Int);
			Source.AddParameter(cmd, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Companies", OdbcType.NVarChar);
			Source.AddParameter(cmd, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(cmd, "AssignedTo", OdbcType.NVarChar);
			Source.AddParameter(cmd, "FormDescription", OdbcType.NVarChar);
			Source.AddParameter(cmd, "FormDescription2", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Reminder", OdbcType.Bit);
			Source.AddParameter(cmd, "RemindTime", OdbcType.DateTime);
			Source.AddParameter(cmd, "FlagDueBy", OdbcType.DateTime);
			return cmd;
		}

		private OdbcCommand createDeleteCommand()
		{
			OdbcCommand cmd = new OdbcCommand("delete from Tasks where (ID = ?)");
			Source.AddParameter(cmd, "Id", OdbcType.Int);
			return cmd;
		}

		private OdbcCommand createDeleteAllCommand()
		{
			// The parameter name FolderId is a label; Delete binds it by index 0.
			OdbcCommand cmd = new OdbcCommand("delete from Tasks where (Folder = ?)");
			Source.AddParameter(cmd, "FolderId", OdbcType.Int);
			return cmd;
		}

		private OdbcCommand createExistsCommand()
		{
			OdbcCommand cmd = new OdbcCommand("select [ID] from Tasks where ([ID] = ?)");
			Source.AddParameter(cmd, "ID", OdbcType.Int);
			return cmd;
		}

		private OdbcCommand createGetIdCommand()
		{
			// In SQL, a plain "Owner = ?" never matches NULL, so each column also gets "? is null
			// and column is null" to let a null value match a null column. Example: owner null,
			// folder 5 and name "Call" select the largest ID among rows with Owner NULL, Folder 5
			// and Name 'Call'.
			OdbcCommand cmd = new OdbcCommand("select max([ID]) from Tasks where ((Owner = ? or (? is null and Owner is null)) and (Folder = ? or (? is null and Folder is null)) and (Name = ? or (? is null and Name is null)))");
			Source.AddParameter(cmd, "Owner", OdbcType.Int);
			// Each IsNull parameter has the same type as its partner because it receives the same
			// value.
			Source.AddParameter(cmd, "OwnerIsNull", OdbcType.Int);
			Source.AddParameter(cmd, "Folder", OdbcType.Int);
			Source.AddParameter(cmd, "FolderIsNull", OdbcType.Int);
			Source.AddParameter(cmd, "Name", OdbcType.NVarChar);
			Source.AddParameter(cmd, "NameIsNull", OdbcType.NVarChar);
			return cmd;
		}

		private OdbcCommand createUpdateCommand()
		{
			// Created is not in the set list, and ID is the final placeholder, matching
			// UpdateParameters.
			OdbcCommand cmd = new OdbcCommand("update Tasks set Name = ?, Complete = ?, Deadline = ?, Start = ?, " +
				"Owner = ?, Folder = ?, Modified = ?, Completed = ?, Status = ?, PercentageComplete = ?, " +
				"TotalWork = ?, ActualWork = ?, Mileage = ?, BillingInformation = ?, Private = ?, Recurrence = ?, " +
				"Categories = ?, Priority = ?, Contacts = ?, Companies = ?, MessageClass = ?, AssignedTo = ?, " +
				"FormDescription = ?, FormDescription2 = ?, Reminder = ?, RemindTime = ?, FlagDueBy = ? where ([ID] = ? )");
			Source.AddParameter(cmd, "Name", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Complete", OdbcType.Bit);
			Source.AddParameter(cmd, "Deadline", OdbcType.DateTime);
			Source.AddParameter(cmd, "Start", OdbcType.DateTime);
			Source.AddParameter(cmd, "Owner", OdbcType.Int);
			Source.AddParameter(cmd, "Folder", OdbcType.Int);
			Source.AddParameter(cmd, "Modified", OdbcType.DateTime);
			Source.AddParameter(cmd, "Completed", OdbcType.DateTime);
			Source.AddParameter(cmd, "Status", OdbcType.Int);
			Source.AddParameter(cmd, "PercentageComplete", OdbcType.Int);
			Source.AddParameter(cmd, "TotalWork", OdbcType.Int);
			Source.AddParameter(cmd, "ActualWork", OdbcType.Int);
			Source.AddParameter(cmd, "Mileage", OdbcType.NVarChar);
			Source.AddParameter(cmd, "BillingInformation", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Private", OdbcType.Bit);
			Source.AddParameter(cmd, "Recurrence", OdbcType.Int);
			Source.AddParameter(cmd, "Categories", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Priority", OdbcType.Int);
			Source.AddParameter(cmd, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Companies", OdbcType.NVarChar);
			Source.AddParameter(cmd, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(cmd, "AssignedTo", OdbcType.NVarChar);
			Source.AddParameter(cmd, "FormDescription", OdbcType.NVarChar);
			Source.AddParameter(cmd, "FormDescription2", OdbcType.NVarChar);
			Source.AddParameter(cmd, "Reminder", OdbcType.Bit);
			Source.AddParameter(cmd, "RemindTime", OdbcType.DateTime);
			Source.AddParameter(cmd, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(cmd, "ID", OdbcType.Int);
			return cmd;
		}

		private OdbcCommand createGetItemsByDateCommand()
		{
			// The query text comes from the resources, and its placeholder order must follow the
			// AddParameter calls below.
			OdbcCommand cmd = new OdbcCommand(Resources.GetTasksByDateRangeSqlQuery);
			Source.AddParameter(cmd, "FolderID", OdbcType.Int);
			Source.AddParameter(cmd, "TaskStartDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(cmd, "TaskStartDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(cmd, "TaskStartDateBeforeEndDate", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceStartDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceStartDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceEndDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceEndDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(cmd, "TaskStartBeforeRangeBegin", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceStartBeforeRangeBegin", OdbcType.DateTime);
			Source.AddParameter(cmd, "RecurrenceEndAfterRangeEnd", OdbcType.DateTime);
			return cmd;
		}

		private OdbcCommand createGetTaskCommand()
		{
			// This column order is the one TaskField indexes into. The folder and modified-since
			// queries repeat the same list, so all three must change together.
			OdbcCommand cmd = new OdbcCommand("select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, \r\n" +
				"					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, \r\n" +
				"					FormDescription2, Reminder, RemindTime, FlagDueBy\r\n" +
				"					from Tasks where ([ID] = ?)");
			Source.AddParameter(cmd, "ID", OdbcType.Int);

			return cmd;
		}

		private OdbcCommand createGetTasksCommand()
		{
			OdbcCommand cmd = new OdbcCommand("select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, \r\n" +
				"					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, \r\n" +
				"					FormDescription2, Reminder, RemindTime, FlagDueBy\r\n" +
				"					from Tasks where (Folder = ?)");
			Source.AddParameter(cmd, "Folder", OdbcType.Int);

			return cmd;
		}

		private OdbcCommand createGetModifiedItemsCommand()
		{
			// Uses a strict greater-than, so a task modified exactly at rangeStart is excluded.
			OdbcCommand cmd = new OdbcCommand("select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, \r\n" +
				"					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, \r\n" +
				"					FormDescription2, Reminder, RemindTime, FlagDueBy\r\n" +
				"					from Tasks where (Folder = ? AND Modified > ?)");
			Source.AddParameter(cmd, "Folder", OdbcType.Int);
			Source.AddParameter(cmd, "Modified", OdbcType.DateTime);

			return cmd;
		}

		private OdbcCommand createGetItemCountCommand()
		{
			OdbcCommand cmd = new OdbcCommand("select count(ID) from Tasks  where (Folder = ?)");
			Source.AddParameter(cmd, "Folder", OdbcType.Int);

			return cmd;
		}

		private OdbcCommand createGetItemCountDateCommand()
		{
			// Folder is the first placeholder and Created the second, matching
			// GetItemCountParameter.Folder (0) and Create (1).
			OdbcCommand cmd = new OdbcCommand("select count(ID) from Tasks  where (Folder = ? and Created >= ?)");

			Source.AddParameter(cmd, "Folder", OdbcType.Int);
			Source.AddParameter(cmd, "Created", OdbcType.DateTime);

			return cmd;
		}

		/// <summary>
		/// Reads columns by TaskField ordinal. Id, Complete and Private are read without a null
		/// check, so those columns are expected to hold values. Nullable value fields are set to
		/// null for DBNull. String fields, Reminder, RemindTime and FlagDueBy are only assigned
		/// when present, so a reused object keeps its earlier values for those.
		/// </summary>
		private void readTask(OdbcDataReader reader, WgsTask task)
		{
			task.Id = reader.GetInt32((int)TaskField.Id);
			if (!reader.IsDBNull((int)TaskField.Name))
			{
				task.Name = reader.GetString((int)TaskField.Name);
			}
			task.Complete = reader.GetBoolean((int)TaskField.Complete);
			if (!reader.IsDBNull((int)TaskField.Deadline))
			{
				task.Deadline = reader.GetDateTime((int)TaskField.Deadline);
			}
			else
			{
				task.Deadline = null;
			}
			if (!reader.IsDBNull((int)TaskField.Start))
			{
				task.Start = reader.GetDateTime((int)TaskField.Start);
			}
			else
			{
				task.Start = null;
			}
			if (!reader.IsDBNull((int)TaskField.Owner))
			{
				task.OwnerId = reader.GetInt32((int)TaskField.Owner);
			}
			else
			{
				task.OwnerId = null;
			}
			if (!reader.IsDBNull((int)TaskField.Folder))
			{
				task.Folder = reader.GetInt32((int)TaskField.Folder);
			}
			else
			{
				task.Folder = null;
			}
			if (!reader.IsDBNull((int)TaskField.Created))
			{
				// Only Created and Modified go through Utility.FixUTC_DST, which pairs with the
				// daylight-saving-adjusted UTC values written for them. The other dates are used
				// exactly as stored.
				task.Created = Utility.FixUTC_DST(reader.GetDateTime((int)TaskField.Created));
			}
			else
			{
				task.Created = null;
			}
			if (!reader.IsDBNull((int)TaskField.Modified))
			{
				task.Modified = Utility.FixUTC_DST(reader.GetDateTime((int)TaskField.Modified));
			}
			else
			{
				task.Modified = null;
			}
			if (!reader.IsDBNull((int)TaskField.Completed))
			{
				task.Completed = reader.GetDateTime((int)TaskField.Completed);
			}
			else
			{
				task.Completed = null;
			}
			if (!reader.IsDBNull((int)TaskField.Status))
			{
				task.Status = reader.GetInt32((int)TaskField.Status);
			}
			else
			{
				task.Status = null;
			}
			if (!reader.IsDBNull((int)TaskField.PercentageComplete))
			{
				task.PercentageComplete = reader.GetInt32((int)TaskField.PercentageComplete);
			}
			else
			{
				task.PercentageComplete = null;
			}
			if (!reader.IsDBNull((int)TaskField.TotalWork))
			{
				task.TotalWork = reader.GetInt32((int)TaskField.TotalWork);
			}
			else
			{
				task.TotalWork = null;
			}
			if (!reader.IsDBNull((int)TaskField.ActualWork))
			{
				task.ActualWork = reader.GetInt32((int)TaskField.ActualWork);
			}
			else
			{
				task.ActualWork = null;
			}
			if (!reader.IsDBNull((int)TaskField.Mileage))
			{
				task.Mileage = reader.GetString((int)TaskField.Mileage);
			}
			if (!reader.IsDBNull((int)TaskField.BillingInformation))
			{
				task.BillingInformation = reader.GetString((int)TaskField.BillingInformation);
			}
			task.Private = reader.GetBoolean((int)TaskField.Private);
			// Only the Id is recorded here; readTaskRelatedRecords later replaces this shell with
			// the full recurrence. A stored 0 leaves Recurrence as it was on the object.
			if (!reader.IsDBNull((int)TaskField.Recurrence))
			{
				int recurrenceId = reader.GetInt32((int)TaskField.Recurrence);
				if (0 != recurrenceId)
				{
					task.Recurrence = new WgsRecurrence();
					task.Recurrence.Id = recurrenceId;
				}
			}
			if (!reader.IsDBNull((int)TaskField.Categories))
			{
				task.Categories = reader.GetString((int)TaskField.Categories);
			}
			if (!reader.IsDBNull((int)TaskField.Priority))
			{
				task.Priority = reader.GetInt32((int)TaskField.Priority);
			}
			else
			{
				task.Priority = null;
			}
			if (!reader.IsDBNull((int)TaskField.Contacts))
			{
				task.Contacts = reader.GetString((int)TaskField.Contacts);
			}
			if (!reader.IsDBNull((int)TaskField.Companies))
			{
				task.Companies = reader.GetString((int)TaskField.Companies);
			}
			if (!reader.IsDBNull((int)TaskField.MessageClass))
			{
				task.MessageClass = reader.GetString((int)TaskField.MessageClass);
			}
			if (!reader.IsDBNull((int)TaskField.AssignedTo))
			{
				task.AssignedTo = reader.GetString((int)TaskField.AssignedTo);
			}
			if (!reader.IsDBNull((int)TaskField.FormDescription))
			{
				task.FormDescription = reader.GetString((int)TaskField.FormDescription);
			}
			if (!reader.IsDBNull((int)TaskField.FormDescription2))
			{
				task.FormDescription2 = reader.GetString((int)TaskField.FormDescription2);
			}
			if (!reader.IsDBNull((int)TaskField.Reminder))
			{
				task.Reminder = reader.GetBoolean((int)TaskField.Reminder);
			}
			if (!reader.IsDBNull((int)TaskField.RemindTime))
			{
				task.RemindTime = reader.GetDateTime((int)TaskField.RemindTime);
			}
			if (!reader.IsDBNull((int)TaskField.FlagDueBy))
			{
				var dateTime = reader.GetDateTime((int)TaskField.FlagDueBy);
				// Add and Update store the UTC DateTime, so it is rewrapped with a zero offset.
				task.FlagDueBy = new DateTimeOffset(dateTime, TimeSpan.Zero);
			}
		}

		/// <summary>
		/// Replaces the Id-only recurrence set by readTask with the one loaded by
		/// recurrenceProvider. This costs one extra query per task that has a recurrence.
		/// </summary>
		private void readTaskRelatedRecords(WgsTask task)
		{
			if (task.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				task.Recurrence = recurrenceProvider.GetItem(task.Recurrence.Id);
			}

			// Set TaskProvider here in order to record the currently used WGSTaskProvider, which responsibles for the backend database read/write.
			// Only items that are read from the backend database have TaskProvider set to WGSTaskProvider.
			task.TaskProvider = this;
		}

		/// <summary>
		/// Exposes this instance's note provider. Its Source is only assigned when this provider
		/// saves or deletes notes.
		/// </summary>
		internal WgsSqlNoteProvider NoteProvider
		{
			get { return noteProvider; }
		}

		/// <summary>
		/// With newTask false, the existing recurrence is updated first. Notes marked deleted are
		/// then removed, and the deleted list is cleared only after every delete has returned. Each
		/// remaining note is then linked to this task and saved through noteProvider.Update.
		/// </summary>
		private void updateTaskRelatedRecords(WgsTask task, bool newTask)
		{
			if (!newTask && task.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				recurrenceProvider.Update(task.Recurrence);
			}

			noteProvider.Source = Source;
			foreach (WgsNote note in task.Notes.DeletedItems)
			{
				noteProvider.Delete(note);
			}
			task.Notes.ClearDeletedItems();
			foreach (WgsNote note in task.Notes)
			{
				// Links the note by task Id and the table name "Tasks", the same pair
				// deleteTaskRelatedRecords uses to remove them.
				note.OwnerId = task.Id;
				note.OwnerTable = "Tasks";
				noteProvider.Update(note);
			}
		}

		/// <summary>
		/// Removes the recurrence by Id, then all notes whose owner is this task Id in table
		/// "Tasks". The task row itself is deleted by the caller.
		/// </summary>
		private void deleteTaskRelatedRecords(WgsTask task)
		{
			if (task.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				recurrenceProvider.Delete(task.Recurrence.Id);
			}

			noteProvider.Source = Source;
			noteProvider.DeleteAll(task.Id, "Tasks");
		}
	}
}
