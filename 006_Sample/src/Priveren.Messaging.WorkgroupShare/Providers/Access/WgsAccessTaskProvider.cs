using System;
using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.WorkgroupShare.Properties;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>
	/// Stores tasks in the Tasks table through ODBC. Recurrences, notes and folder timestamps are
	/// handed to their own Access providers, each given this provider's Source before use. All work
	/// in one call runs under the lock on Source.Connection.
	/// </summary>
	public class WgsAccessTaskProvider : WgsTaskProvider
	{
		/// <summary>
		/// Column positions read by readTask. The get-task, get-tasks and get-modified select lists
		/// follow this order, and so must the columns returned by the date-range resource query,
		/// since readTask reads those rows too.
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
		/// Positions of the "?" placeholders in the insert text. ODBC binds by position, so this
		/// order, the column list and the AddParameter calls must agree.
		/// </summary>
		private enum AddParameters
		{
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
		/// Matches the update text, which has no Created column, so an update never changes
		/// Created. Id comes last to fit the where clause.
		/// </summary>
		private enum UpdateParameters
		{
			Name,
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

		private enum DeleteParameters
		{
			Id
		}

		private enum ExistsParameters
		{
			Id
		}

		/// <summary>
		/// Each *Null value is 1 when the matching field is null and 0 otherwise. The query's "(col
		/// is null and ? = 1)" branch lets a null field match a null column.
		/// </summary>
		private enum GetIdParameters
		{
			Owner,
			OwnerNull,
			Folder,
			FolderNull,
			Name,
			NameNull
		}

		private enum GetTaskParameters
		{
			Id
		}

		private enum GetModifiedItemsParameters
		{
			Folder,
			Modified
		}

		private enum GetItemsByDateParameters
		{
			Folder,
			Date
		}

		/// <summary>
		/// Folder is position 0 in both count queries, and Create is position 1 in the dated one.
		/// </summary>
		private enum GetItemCountParameter
		{
			Folder,
			Create
		}

		/// <summary>
		/// Must match the placeholder order of Resources.GetTasksByDateRangeAccessQuery.
		/// </summary>
		private enum GetItemsByDateRangeParameters
		{
			FolderID,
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

		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getTaskCommand;
		private OdbcCommand getTasksCommand;
		private OdbcCommand getModifiedItemsCommand;
		private OdbcCommand updateCommand;
		private OdbcCommand getItemCountCommand;
		private OdbcCommand getItemCountDateCommand;
		private OdbcCommand getItemsByDateCommand;
		WgsAccessProviderSource source;
		WgsAccessRecurrenceProvider recurrenceProvider = new WgsAccessRecurrenceProvider();
		WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();
		WgsAccessFolderProvider folderProvider = new WgsAccessFolderProvider();

		/// <summary>
		/// Primary key for no recurrence
		/// </summary>
		static readonly int noRecurrenceId;

		/// <summary>
		/// default constructor.
		/// </summary>
		public WgsAccessTaskProvider()
		{
		}

		/// <summary>
		/// Creates a WgsAccessTaskProvider that has an active data source.
		/// </summary>
		/// <param name="accessSource">Data source to access providers with.</param>
		public WgsAccessTaskProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		/// <summary>
		/// Gets/Sets the WgsAccessProviderSource that will be used to access the data.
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
		/// Insert a new task into the provider.
		/// If this object is not new, call Update instead.
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid.
		/// </exception>
		public override void Add(WgsTask task)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (addCommand == null)
					createAddCommand();
				// For example, 14:00 local in a zone at UTC+2 during daylight saving becomes 12:00
				// UTC and is stored as 13:00. fixUTC_DST takes the hour back off when Created and
				// Modified are read.
				DateTime now = DateTime.Now;
				// Since the Access odbc driver converts the time to UTC, it's necessary to make it local to GMT + 1 hour if in day light savings...
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();
				addCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, task.Name);
				Source.SetRequiredParameter(addCommand, (int)AddParameters.Complete, task.Complete);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Deadline, task.Deadline);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Start, task.Start);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Owner, task.OwnerId);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Folder, task.Folder);
				// On insert Created and Modified share one value; Update later moves only
				// Modified.
				task.Created = now;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, task.Created);
				task.Modified = now;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Modified, task.Modified);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Completed, task.Completed);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Status, task.Status);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.PercentageComplete, task.PercentageComplete);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.TotalWork, task.TotalWork);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.ActualWork, task.ActualWork);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Mileage, task.Mileage);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.BillingInformation, task.BillingInformation);
				Source.SetRequiredParameter(addCommand, (int)AddParameters.Private, task.Private);
				// noRecurrenceId is never assigned, so it is 0. A task without a recurrence
				// therefore stores 0 in Recurrence rather than null, and readTask treats 0 as no
				// recurrence.
				int recurrenceIndex = noRecurrenceId;
				// The recurrence is inserted first so its generated Id is available for this row.
				// updateTaskRelatedRecords is later called with newTask true, so the recurrence is
				// not saved a second time.
				if (task.Recurrence != null)
				{
					recurrenceProvider.Source = Source;
					recurrenceProvider.Add(task.Recurrence);
					recurrenceIndex = task.Recurrence.Id;
				}
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Recurrence, (int?)recurrenceIndex);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Categories, task.Categories);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Priority, task.Priority);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Contacts, task.Contacts);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Companies, task.Companies);
				// MessageClass is always overwritten with "IPM.Task", whatever the caller set.
				task.MessageClass = "IPM.Task";
				Source.SetOptionalParameter(addCommand, (int)AddParameters.MessageClass, task.MessageClass);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.AssignedTo, task.AssignedTo);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription, task.FormDescription);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.FormDescription2, task.FormDescription2);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.Reminder, task.Reminder);
				Source.SetOptionalParameter(addCommand, (int)AddParameters.RemindTime, task.RemindTime);
				// FlagDueBy is stored as its UTC clock time with the offset dropped, and readTask
				// restores it with a zero offset. For example, 10:00 at +02:00 is stored as 08:00
				// and comes back as 08:00 +00:00.
				DateTime? flagDueByUtc = task.FlagDueBy.HasValue
					? task.FlagDueBy.Value.UtcDateTime
					: (DateTime?)null;
				Source.SetOptionalParameter(addCommand, (int)AddParameters.FlagDueBy, flagDueByUtc);
				Source.IncrementUsedTables(1);
				addCommand.ExecuteNonQuery();

				// As with the insert, the ID is recovered as the largest ID among rows matching
				// Owner, Folder and Name, under the same lock. Two tasks equal in all three
				// resolve to the newer row.
				if (getIdCommand == null)
					createGetIdCommand();
				getIdCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Owner, task.OwnerId);
				// For example, Owner 5, Folder null and Name "A" bind 5, 0, null, 1, "A", 0 in the
				// six placeholders.
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.OwnerNull, task.OwnerId.HasValue ? 0 : 1);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Folder, task.Folder);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.FolderNull, task.Folder.HasValue ? 0 : 1);
				Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Name, task.Name);
				Source.SetRequiredParameter(getIdCommand, (int)GetIdParameters.NameNull, task.Name != null ? 0 : 1);
				Source.IncrementUsedTables(1);
				// Must follow the insert and precede updateTaskRelatedRecords, which stamps notes
				// with task.Id.
				task.Id = (int)getIdCommand.ExecuteScalar();

				updateTaskRelatedRecords(task, true);
				// The folder's last-update time gets the same adjusted value as Created and
				// Modified. Tasks without a folder skip this step.
				if (task.Folder.HasValue)
				{
					folderProvider.Source = Source;
					folderProvider.SetLastItemUpdate(task.Folder.Value, now);
				}
			}
		}

		/// <summary>
		/// Delete a task from the provider.
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid.
		/// </exception>
		public override void Delete(WgsTask task)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (deleteCommand == null)
					createDeleteCommand();
				deleteCommand.Connection = Source.Connection;
				// The row is removed first. Recurrence and notes are removed afterwards, using the
				// Id and Recurrence still held on the in-memory task.
				Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, task.Id);
				Source.IncrementUsedTables(1);
				deleteCommand.ExecuteNonQuery();

				deleteTaskRelatedRecords(task);
				if (task.Folder.HasValue)
				{
					folderProvider.Source = Source;
					DateTime now = DateTime.Now;
					// Since the Access odbc driver converts the time to UTC, it's necessary to make it local to GMT + 1 hour if in day light savings...
					if (now.IsDaylightSavingTime())
						now = now.ToUniversalTime().AddHours(1);
					else
						now = now.ToUniversalTime();
					folderProvider.SetLastItemUpdate(task.Folder.Value, now);
				}
			}
		}

		/// <summary>
		/// Delete a task with a specified ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void Delete(int id)
		{
			// Loads the task first, so its recurrence and folder are known for deleting related
			// records and stamping the folder. This load takes the connection lock separately from
			// the delete.
			WgsTask task = this.GetItem(id);
			Delete(task);
		}

		/// <summary>
		/// Delete a task by folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void DeleteAll(int folderId)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (deleteAllCommand == null)
					createDeleteAllCommand();
				// Tasks are read before the delete-all runs, because their recurrences and notes
				// can only be found while the rows still exist. GetItems takes the connection lock
				// again on this thread.
				WgsTaskCollection tasks = GetItems(folderId);
				foreach (WgsTask task in tasks)
				{
					deleteTaskRelatedRecords(task);
				}
				deleteAllCommand.Connection = Source.Connection;
				// Position 0 is the Folder placeholder.
				Source.SetRequiredParameter(deleteAllCommand, 0, folderId);
				Source.IncrementUsedTables(1);
				deleteAllCommand.ExecuteNonQuery();
				folderProvider.Source = Source;
				DateTime now = DateTime.Now;
				// Since the Access odbc driver converts the time to UTC, it's necessary to make it local to GMT + 1 hour if in day light savings...
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();
				// The folder is stamped even when it held no tasks.
				folderProvider.SetLastItemUpdate(folderId, now);
			}
		}

		/// <summary>
		/// Determine if a given task exists in the store.
		/// </summary>
		/// <returns>True if the task exists.</returns>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid.
		/// </exception>
		public override bool Exists(int id)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (existsCommand == null)
					createExistsCommand();
				existsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);
				Source.IncrementUsedTables(1);
				// ExecuteScalar returns null when no row matches.
				object retval = existsCommand.ExecuteScalar();
				return (retval != null);
			}
		}

		/// <summary>
		/// Update an existing task in the provider.  If the task does not already exist, it will be added.
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid.
		/// </exception>
		public override void Update(WgsTask task)
		{
			// Id 0 marks a task that was never stored. It is added instead, which also sets
			// Created.
			if (task.Id == 0)
				Add(task);
			else
			{
				using (TimedLock.Lock(Source.Connection))
				{
					if (updateCommand == null)
						createUpdateCommand();
					DateTime now = DateTime.Now;
					// Since the Access odbc driver converts the time to UTC, it's necessary to make it local to GMT + 1 hour if in day light savings...
					if (now.IsDaylightSavingTime())
						now = now.ToUniversalTime().AddHours(1);
					else
						now = now.ToUniversalTime();
					// Recurrence and notes are saved before the task row, and recurrenceIndex
					// below is read from task.Recurrence.Id after that save.
					updateTaskRelatedRecords(task, false);
					updateCommand.Connection = Source.Connection;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, task.Name);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Complete, task.Complete);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Deadline, task.Deadline);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Start, task.Start);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Owner, task.OwnerId);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Folder, task.Folder);
					task.Modified = now;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Modified, task.Modified);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Completed, task.Completed);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Status, task.Status);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.PercentageComplete, task.PercentageComplete);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.TotalWork, task.TotalWork);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.ActualWork, task.ActualWork);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Mileage, task.Mileage);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.BillingInformation, task.BillingInformation);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Private, task.Private);
					// 0 is the same value as noRecurrenceId, so dropping the recurrence stores 0,
					// which readTask reads back as none.
					int recurrenceIndex = 0;
					if (task.Recurrence != null)
						recurrenceIndex = task.Recurrence.Id;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Recurrence, (int?)recurrenceIndex);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Categories, task.Categories);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Priority, task.Priority);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Contacts, task.Contacts);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Companies, task.Companies);
					task.MessageClass = "IPM.Task";
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.MessageClass, task.MessageClass);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.AssignedTo, task.AssignedTo);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription, task.FormDescription);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FormDescription2, task.FormDescription2);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Reminder, task.Reminder);
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.RemindTime, task.RemindTime);
					DateTime? flagDueByUtc = task.FlagDueBy.HasValue
						? task.FlagDueBy.Value.UtcDateTime
						: (DateTime?)null;
					Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.FlagDueBy, flagDueByUtc);
					Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, task.Id);
					Source.IncrementUsedTables(1);
					updateCommand.ExecuteNonQuery();
					if (task.Folder.HasValue)
					{
						folderProvider.Source = Source;
						folderProvider.SetLastItemUpdate(task.Folder.Value, now);
					}
				}
			}
		}

		/// <summary>
		/// Retrieve a task with a specified ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override WgsTask GetItem(int id)
		{
			WgsTask item = new WgsTask();
			GetItem(id, item);
			return item;
		}

		/// <summary>
		/// Retrieve a task with a specified ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void GetItem(int id, WgsTask task)
		{
			// Fills a caller-supplied task. When no row matches, the task keeps its prior values,
			// and related records are still loaded and TaskProvider is still set.
			using (TimedLock.Lock(Source.Connection))
			{
				if (getTaskCommand == null)
					createGetTaskCommand();
				getTaskCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getTaskCommand, (int)GetTaskParameters.Id, id);
				Source.IncrementUsedTables(1);
				using (OdbcDataReader dr = getTaskCommand.ExecuteReader())
				{
					if (dr.Read())
						readTask(dr, task);
				}
				// Runs after the reader is disposed, so the recurrence query never runs while the
				// reader is open on the shared connection.
				readTaskRelatedRecords(task);
			}
		}

		/// <summary>
		/// Retrieve all tasks with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override WgsTaskCollection GetItems(int folderId)
		{
			WgsTaskCollection collection = new WgsTaskCollection();
			GetItems(folderId, collection);
			return collection;
		}

		/// <summary>
		/// Retrieve all tasks with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void GetItems(int folderId, WgsTaskCollection tasks)
		{
			// Appends to tasks without clearing it first. Related records are then loaded for
			// every task in the collection, including any it held before the call.
			using (TimedLock.Lock(Source.Connection))
			{
				if (getTasksCommand == null)
					createGetTasksCommand();
				getTasksCommand.Connection = Source.Connection;
				// GetTaskParameters.Id is position 0, which is the Folder placeholder here.
				Source.SetRequiredParameter(getTasksCommand, (int)GetTaskParameters.Id, folderId);
				Source.IncrementUsedTables(1);
				using (OdbcDataReader dr = getTasksCommand.ExecuteReader())
				{
					while (dr.Read())
					{
						WgsTask task = new WgsTask();
						readTask(dr, task);
						tasks.Add(task);
					}
				}
				foreach (WgsTask task in tasks)
				{
					readTaskRelatedRecords(task);
				}
			}
		}

		/// <summary>
		/// Retrieve all tasks updated after a particular date with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override WgsTaskCollection GetModifiedItems(int folderId, DateTime rangeStart)
		{
			WgsTaskCollection collection = new WgsTaskCollection();
			GetModifiedItems(folderId, rangeStart, collection);
			return collection;
		}

		/// <summary>
		/// Retrieve all tasks updated after a particular date with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsTaskCollection tasks)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getModifiedItemsCommand == null)
					createGetModifiedItemsCommand();
				getModifiedItemsCommand.Connection = Source.Connection;
				// The range start is converted to UTC before it is compared with stored Modified
				// values, which Add and Update write as UTC plus the daylight-saving hour.
				Source.SetRequiredParameter(getModifiedItemsCommand, (int)GetTaskParameters.Id, folderId);
				Source.SetRequiredParameter(getModifiedItemsCommand, (int)GetModifiedItemsParameters.Modified, rangeStart.ToUniversalTime());
				Source.IncrementUsedTables(1);
				using (OdbcDataReader dr = getModifiedItemsCommand.ExecuteReader())
				{
					while (dr.Read())
					{
						WgsTask task = new WgsTask();
						readTask(dr, task);
						tasks.Add(task);
					}
				}
				foreach (WgsTask task in tasks)
				{
					readTaskRelatedRecords(task);
				}
			}
		}

		/// <summary>
		/// Retrieve all tasks within a date range with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override WgsTaskCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
		{
			WgsTaskCollection collection = new WgsTaskCollection();
			GetItemsByDate(folderId, rangeStart, rangeEnd, collection);
			return collection;
		}

		/// <summary>
		/// Retrieve all tasks within a date range with a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsTaskCollection tasks)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemsByDateCommand == null)
					createGetItemsByDateCommand();
				// Called before binding, so the command is bound to whatever connection Source
				// holds after the reset. It is called again once the reader is disposed, before
				// related records are read.
				Source.ResetConnection();
				getItemsByDateCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.FolderID, folderId);
				// Every range bound is converted to UTC. rangeStart and rangeEnd each fill several
				// placeholders because the query tests the task start as well as the recurrence
				// start and end against them.
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateRangeBegin, rangeStart.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateRangeEnd, rangeEnd.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartDateBeforeEndDate, rangeEnd.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartDateRangeBegin, rangeStart.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartDateRangeEnd, rangeEnd.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndDateRangeBegin, rangeStart.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndDateRangeEnd, rangeEnd.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.TaskStartBeforeRangeBegin, rangeStart.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceStartBeforeRangeBegin, rangeStart.ToUniversalTime());
				Source.SetRequiredParameter(getItemsByDateCommand, (int)GetItemsByDateRangeParameters.RecurrenceEndAfterRangeEnd, rangeEnd.ToUniversalTime());
				// This query counts as two used tables, where the single-table commands count one.
				Source.IncrementUsedTables(2);

				using (OdbcDataReader dr = getItemsByDateCommand.ExecuteReader())
				{
					while (dr.Read())
					{
						var task = new WgsTask();
						readTask(dr, task);
						tasks.Add(task);
					}
				}
				Source.ResetConnection();
				foreach (WgsTask task in tasks)
				{
					readTaskRelatedRecords(task);
				}
			}
		}

		/// <summary>
		/// Retrieve number of tasks for a specified parent folder ID
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override int GetItemCount(int folderId)
		{
			int result;
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemCountCommand == null)
					createGetItemCountCommand();
				getItemCountCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(getItemCountCommand, (int)GetItemCountParameter.Folder, folderId);
				Source.IncrementUsedTables(1);
				// count(ID) is never null, so a folder with no tasks gives 0.
				result = (int)getItemCountCommand.ExecuteScalar();
			}
			return result;
		}

		/// <summary>
		/// Retrieve number of tasks for a specified parent folder ID created after a specified date
		/// </summary>
		/// <exception cref="WgsAccessException">
		/// Thrown if the underlying store does not exist or if the connection is invalid
		/// </exception>
		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			int result;
			using (TimedLock.Lock(Source.Connection))
			{
				if (getItemCountDateCommand == null)
					createGetItemCountDateCommand();
				getItemCountDateCommand.Connection = Source.Connection;
				// Parameters are bound by position, so setting Create before Folder does not
				// matter.
				Source.SetRequiredParameter(getItemCountDateCommand, (int)GetItemCountParameter.Create, rangeStart);
				Source.SetRequiredParameter(getItemCountDateCommand, (int)GetItemCountParameter.Folder, folderId);
				Source.IncrementUsedTables(1);
				result = (int)getItemCountDateCommand.ExecuteScalar();
			}
			return result;
		}

		/// <summary>
		/// create the add command
		/// </summary>
		private void createAddCommand()
		{
			// Twenty-eight placeholders, one per AddParameters value, in the same order.
			addCommand =
				new OdbcCommand("insert into Tasks ([Name], Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, FormDescription2, Reminder, RemindTime, FlagDueBy) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			Source.AddParameter(addCommand, "Name", OdbcType.NText);
			Source.AddParameter(addCommand, "Complete", OdbcType.Bit);
			Source.AddParameter(addCommand, "Deadline", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Owner", OdbcType.Int);
			Source.AddParameter(addCommand, "Folder", OdbcType.Int);
			Source.AddParameter(addCommand, "Created", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Completed", OdbcType.DateTime);
			Source.AddParameter(addCommand, "Status", OdbcType.Int);
			Source.AddParameter(addCommand, "PercentageComplete", OdbcType.Int);
			Source.AddParameter(addCommand, "TotalWork", OdbcType.Int);
			Source.AddParameter(addCommand, "ActualWork", OdbcType.Int);
			Source.AddParameter(addCommand, "Mileage", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "BillingInformation", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "Private", OdbcType.Bit);
			Source.AddParameter(addCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(addCommand, "Categories", OdbcType.NText);
			Source.AddParameter(addCommand, "Priority", OdbcType.Int);
			Source.AddParameter(addCommand, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "Companies", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "AssignedTo", OdbcType.NVarChar);
			Source.AddParameter(addCommand, "FormDescription", OdbcType.NText);
			Source.AddParameter(addCommand, "FormDescription2", OdbcType.NText);
			Source.AddParameter(addCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(addCommand, "RemindTime", OdbcType.DateTime);
			Source.AddParameter(addCommand, "FlagDueBy", OdbcType.DateTime);
		}

		/// <summary>
		/// create the delete command
		/// </summary>
		private void createDeleteCommand()
		{
			deleteCommand = new
				OdbcCommand("delete from Tasks where (ID = ?)");
			Source.AddParameter(deleteCommand, "Id", OdbcType.Int);
		}

		/// <summary>
		/// create the delete all command
		/// </summary>
		private void createDeleteAllCommand()
		{
			deleteAllCommand = new
				OdbcCommand("delete from Tasks where (Folder = ?)");
			Source.AddParameter(deleteAllCommand, "FolderId", OdbcType.Int);
		}

		/// <summary>
		/// create the exists command
		/// </summary>
		private void createExistsCommand()
		{
			existsCommand = new OdbcCommand("select [ID] from Tasks where ([ID] = ?)");
			Source.AddParameter(existsCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Create the id command
		/// </summary>
		private void createGetIdCommand()
		{
			// Null flags are compared with "= 1" here, while the recurrence exception query
			// repeats the value itself and tests "? is null".
			getIdCommand = new OdbcCommand("select max([ID]) from Tasks where ((Owner = ? or (Owner is null and ? = 1)) and (Folder = ? or (Folder is null and ? = 1)) and (Name = ? or (Name is null and ? = 1)))");
			Source.AddParameter(getIdCommand, "Owner", OdbcType.Int);
			Source.AddParameter(getIdCommand, "OwnerNull", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getIdCommand, "FolderNull", OdbcType.Int);
			Source.AddParameter(getIdCommand, "Name", OdbcType.NText);
			Source.AddParameter(getIdCommand, "NameNull", OdbcType.Int);
		}

		/// <summary>
		/// Create the update command
		/// </summary>
		private void createUpdateCommand()
		{
			updateCommand =
				new OdbcCommand("update Tasks set Name = ?, Complete = ?, Deadline = ?, Start = ?, Owner = ?, Folder = ?, Modified = ?, Completed = ?, Status = ?, PercentageComplete = ?, TotalWork = ?, ActualWork = ?, Mileage = ?, BillingInformation = ?, Private = ?, Recurrence = ?, Categories = ?, Priority = ?, Contacts = ?, Companies = ?, MessageClass = ?, AssignedTo = ?, FormDescription = ?, FormDescription2 = ?, Reminder = ?, RemindTime = ?, FlagDueBy = ? where ([ID] = ? )");
			Source.AddParameter(updateCommand, "Name", OdbcType.NText);
			Source.AddParameter(updateCommand, "Complete", OdbcType.Bit);
			Source.AddParameter(updateCommand, "Deadline", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Start", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Owner", OdbcType.Int);
			Source.AddParameter(updateCommand, "Folder", OdbcType.Int);
			Source.AddParameter(updateCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Completed", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "Status", OdbcType.Int);
			Source.AddParameter(updateCommand, "PercentageComplete", OdbcType.Int);
			Source.AddParameter(updateCommand, "TotalWork", OdbcType.Int);
			Source.AddParameter(updateCommand, "ActualWork", OdbcType.Int);
			Source.AddParameter(updateCommand, "Mileage", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "BillingInformation", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "Private", OdbcType.Bit);
			Source.AddParameter(updateCommand, "Recurrence", OdbcType.Int);
			Source.AddParameter(updateCommand, "Categories", OdbcType.NText);
			Source.AddParameter(updateCommand, "Priority", OdbcType.Int);
			Source.AddParameter(updateCommand, "Contacts", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "Companies", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "MessageClass", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "AssignedTo", OdbcType.NVarChar);
			Source.AddParameter(updateCommand, "FormDescription", OdbcType.NText);
			Source.AddParameter(updateCommand, "FormDescription2", OdbcType.NText);
			Source.AddParameter(updateCommand, "Reminder", OdbcType.Bit);
			Source.AddParameter(updateCommand, "RemindTime", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "FlagDueBy", OdbcType.DateTime);
			Source.AddParameter(updateCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Create GetItemsByDate command
		/// </summary>
		private void createGetItemsByDateCommand()
		{
			// The query text comes from the resource file. Its placeholders must appear in the
			// order of GetItemsByDateRangeParameters and of these AddParameter calls, and its
			// columns in TaskField order for readTask.
			getItemsByDateCommand = new OdbcCommand(Resources.GetTasksByDateRangeAccessQuery);
			Source.AddParameter(getItemsByDateCommand, "FolderID", OdbcType.Int);
			Source.AddParameter(getItemsByDateCommand, "TaskStartDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "TaskStartDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "TaskStartDateBeforeEndDate", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceStartDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceStartDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceEndDateRangeBegin", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceEndDateRangeEnd", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "TaskStartBeforeRangeBegin", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceStartBeforeRangeBegin", OdbcType.DateTime);
			Source.AddParameter(getItemsByDateCommand, "RecurrenceEndAfterRangeEnd", OdbcType.DateTime);
		}

		/// <summary>
		/// Create the GET Command
		/// </summary>
		private void createGetTaskCommand()
		{
			getTaskCommand = new
				OdbcCommand(@"select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, 
					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, 
					FormDescription2, Reminder, RemindTime, FlagDueBy
					from Tasks where ([ID] = ?)");
			Source.AddParameter(getTaskCommand, "ID", OdbcType.Int);
		}

		/// <summary>
		/// Create the GET TASKS Command
		/// </summary>
		private void createGetTasksCommand()
		{
			getTasksCommand = new
				OdbcCommand(@"select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, 
					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, 
					FormDescription2, Reminder, RemindTime, FlagDueBy
					from Tasks where (Folder = ?)");
			Source.AddParameter(getTasksCommand, "Folder", OdbcType.Int);
		}

		/// <summary>
		/// Create the GetModified command
		/// </summary>
		private void createGetModifiedItemsCommand()
		{
			// "Modified > ?" is strict, so a task modified exactly at rangeStart is left out.
			getModifiedItemsCommand = new OdbcCommand(@"select Id, Name, Complete, Deadline, Start, Owner, Folder, Created, Modified, Completed, Status, PercentageComplete, TotalWork, ActualWork, 
					Mileage, BillingInformation, Private, Recurrence, Categories, Priority, Contacts, Companies, MessageClass, AssignedTo, FormDescription, 
					FormDescription2, Reminder, RemindTime, FlagDueBy
					from Tasks where (Folder = ? AND Modified > ?)");
			Source.AddParameter(getModifiedItemsCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getModifiedItemsCommand, "Modified", OdbcType.DateTime);
		}

		/// <summary>
		/// Create GetItemCount Command
		/// </summary>
		private void createGetItemCountCommand()
		{
			getItemCountCommand = new OdbcCommand("select count(ID) from Tasks  where (Folder = ?)");
			Source.AddParameter(getItemCountCommand, "Folder", OdbcType.Int);
		}

		/// <summary>
		/// Create GetItemCountDate Command
		/// </summary>
		private void createGetItemCountDateCommand()
		{
			// Parameters are added Folder then Created to match the text order, and
			// GetItemCountParameter holds the same positions.
			getItemCountDateCommand = new OdbcCommand("select count(ID) from Tasks  where (Folder = ? and Created >= ?)");
			Source.AddParameter(getItemCountDateCommand, "Folder", OdbcType.Int);
			Source.AddParameter(getItemCountDateCommand, "Created", OdbcType.DateTime);
		}

		/// <summary>
		/// Fills a task from the current row of a reader
		/// </summary>
		/// <param name="reader">Reader positioned on a task row</param>
		/// <param name="task">Task to fill</param>
		private void readTask(OdbcDataReader reader, WgsTask task)
		{
			// Id, Complete and Private are read without a null check, so a null column throws.
			// Text fields, Reminder and RemindTime are only assigned when not null, so refilling
			// an existing task keeps their previous values when the column is null.
			task.Id = reader.GetInt32((int)TaskField.Id);
			if (!reader.IsDBNull((int)TaskField.Name))
				task.Name = reader.GetString((int)TaskField.Name);
			task.Complete = reader.GetBoolean((int)TaskField.Complete);
			task.Deadline = reader.IsDBNull((int)TaskField.Deadline) ? (DateTime?)null : reader.GetDateTime((int)TaskField.Deadline);
			task.Start = reader.IsDBNull((int)TaskField.Start) ? (DateTime?)null : reader.GetDateTime((int)TaskField.Start);
			task.OwnerId = reader.IsDBNull((int)TaskField.Owner) ? (int?)null : reader.GetInt32((int)TaskField.Owner);
			task.Folder = reader.IsDBNull((int)TaskField.Folder) ? (int?)null : reader.GetInt32((int)TaskField.Folder);
			// Created and Modified were stored with the daylight-saving hour added in Add and
			// Update, so fixUTC_DST removes it here. Other date columns are returned as stored.
			task.Created = reader.IsDBNull((int)TaskField.Created) ? (DateTime?)null : fixUTC_DST(reader.GetDateTime((int)TaskField.Created));
			task.Modified = reader.IsDBNull((int)TaskField.Modified) ? (DateTime?)null : fixUTC_DST(reader.GetDateTime((int)TaskField.Modified));
			task.Completed = reader.IsDBNull((int)TaskField.Completed) ? (DateTime?)null : reader.GetDateTime((int)TaskField.Completed);
			task.Status = reader.IsDBNull((int)TaskField.Status) ? (int?)null : reader.GetInt32((int)TaskField.Status);
			task.PercentageComplete = reader.IsDBNull((int)TaskField.PercentageComplete) ? (int?)null : reader.GetInt32((int)TaskField.PercentageComplete);
			task.TotalWork = reader.IsDBNull((int)TaskField.TotalWork) ? (int?)null : reader.GetInt32((int)TaskField.TotalWork);
			task.ActualWork = reader.IsDBNull((int)TaskField.ActualWork) ? (int?)null : reader.GetInt32((int)TaskField.ActualWork);
			if (!reader.IsDBNull((int)TaskField.Mileage))
				task.Mileage = reader.GetString((int)TaskField.Mileage);
			if (!reader.IsDBNull((int)TaskField.BillingInformation))
				task.BillingInformation = reader.GetString((int)TaskField.BillingInformation);
			task.Private = reader.GetBoolean((int)TaskField.Private);
			if (!reader.IsDBNull((int)TaskField.Recurrence))
			{
				int recurrenceId = reader.GetInt32((int)TaskField.Recurrence);
				// Both null and 0 mean no recurrence. Only the Id is set here, and
				// readTaskRelatedRecords replaces this stub with the stored recurrence.
				if (recurrenceId != 0)
				{
					task.Recurrence = new WgsRecurrence();
					task.Recurrence.Id = recurrenceId;
				}
			}
			if (!reader.IsDBNull((int)TaskField.Categories))
				task.Categories = reader.GetString((int)TaskField.Categories);
			task.Priority = reader.IsDBNull((int)TaskField.Priority) ? (int?)null : reader.GetInt32((int)TaskField.Priority);
			if (!reader.IsDBNull((int)TaskField.Contacts))
				task.Contacts = reader.GetString((int)TaskField.Contacts);
			if (!reader.IsDBNull((int)TaskField.Companies))
				task.Companies = reader.GetString((int)TaskField.Companies);
			if (!reader.IsDBNull((int)TaskField.MessageClass))
				task.MessageClass = reader.GetString((int)TaskField.MessageClass);
			if (!reader.IsDBNull((int)TaskField.AssignedTo))
				task.AssignedTo = reader.GetString((int)TaskField.AssignedTo);
			if (!reader.IsDBNull((int)TaskField.FormDescription))
				task.FormDescription = reader.GetString((int)TaskField.FormDescription);
			if (!reader.IsDBNull((int)TaskField.FormDescription2))
				task.FormDescription2 = reader.GetString((int)TaskField.FormDescription2);
			if (!reader.IsDBNull((int)TaskField.Reminder))
				task.Reminder = reader.GetBoolean((int)TaskField.Reminder);
			if (!reader.IsDBNull((int)TaskField.RemindTime))
				task.RemindTime = reader.GetDateTime((int)TaskField.RemindTime);
			if (!reader.IsDBNull((int)TaskField.FlagDueBy))
			{
				DateTime flagDueBy = reader.GetDateTime((int)TaskField.FlagDueBy);
				task.FlagDueBy = new DateTimeOffset(flagDueBy, TimeSpan.Zero);
			}
		}

		/// <summary>
		/// Gets additional information about the task stored elsewhere in the database
		/// </summary>
		/// <param name="task">The task to be updated with data stored elsewhere in the database</param>
		private void readTaskRelatedRecords(WgsTask task)
		{
			//Note Provider does not support retrieving additional data!
			if (task.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				task.Recurrence = recurrenceProvider.GetItem(task.Recurrence.Id);
			}
			// Every loaded task carries a reference back to this provider.
			task.TaskProvider = this;
		}

		/// <summary>
		/// Update records related to the task (recurrence and notes) in the supporting naive tables
		/// </summary>
		/// <param name="task">Task that the records are related to</param>
		/// <param name="newTask">True if adding the task - forces replacement of related records</param>
		private void updateTaskRelatedRecords(WgsTask task, bool newTask)
		{
			// On insert, Add has already stored the recurrence, so it is not saved again here.
			if (!newTask)
			{
				if (task.Recurrence != null)
				{
					recurrenceProvider.Source = Source;
					recurrenceProvider.Update(task.Recurrence);
				}
			}
			noteProvider.Source = Source;
			// Deleted notes are removed and the list is cleared first, so a second save does not
			// repeat those deletes. Each remaining note is then owned by this task under "Tasks".
			foreach (WgsNote note in task.Notes.DeletedItems)
			{
				noteProvider.Delete(note);
			}
			task.Notes.ClearDeletedItems();
			foreach (WgsNote note in task.Notes)
			{
				note.OwnerId = task.Id;
				note.OwnerTable = "Tasks";
				noteProvider.Update(note);
			}
		}

		/// <summary>
		/// Delete records related to the task (recurrence and notes)
		/// </summary>
		/// <param name="task">Task to remove related records for</param>
		private void deleteTaskRelatedRecords(WgsTask task)
		{
			// Removes the task's recurrence and notes only. The Tasks row itself is deleted by the
			// caller.
			if (task.Recurrence != null)
			{
				recurrenceProvider.Source = Source;
				recurrenceProvider.Delete(task.Recurrence.Id);
			}
			noteProvider.Source = Source;
			noteProvider.DeleteAll(task.Id, "Tasks");
		}

		/// <summary>
		/// Fixes a UTC_DST time to be UTC. Applies only if user daylight savings are observed. The UTC DST time is received when records are retrieved,
		/// we must turn them to UTC to have consistent data.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		private DateTime? fixUTC_DST(DateTime? dateTime)
		{
			// Subtracts the hour that Add and Update add while the local zone is in daylight
			// saving, judged on the stored value under the local zone's rules. For example, 13:00
			// stored on a daylight-saving date reads back as 12:00. A null value is returned
			// unchanged.
			if (dateTime.HasValue)
			{
				DateTime stored = dateTime.Value;
				if (stored.IsDaylightSavingTime())
					return dateTime.Value.AddHours(-1);
			}
			return dateTime;
		}

		/// <summary>
		/// Retieve the NoteProvider
		/// </summary>
		internal WgsAccessNoteProvider NoteProvider
		{
			get
			{
				return noteProvider;
			}
		}
	}
}
