/*
 * Saves and loads recurrence patterns in a Recurrences table over pooled ODBC connections. It also
 * keeps each pattern's exception rows in step, and the modification stamps of the appointment and
 * folder that point at it. Each public operation builds its own parameterized command through a
 * private factory method and borrows a connection from Source.Connections just for that command.
 * Add and Update write the row, save the exceptions through a shared exception provider, and then
 * stamp the appointment and folder; Add also reads back the new ID before those steps. GetItem
 * maps the row onto a WgsRecurrence, settles its end type and loads its exceptions.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    using System;
    using System.Data;
    using System.Data.Odbc;
    using System.Data.OleDb;

    /// <summary>
    /// SQL-backed recurrence provider; every data method reaches the database through Source, so
    /// Source must be set before any of them is called.
    /// </summary>
    public class WgsSqlRecurrenceProvider : WgsRecurrenceProvider
    {
        /// <summary>
        /// Backing field for Source; stays null after the parameterless constructor until a caller
        /// assigns it.
        /// </summary>
        private WgsSqlProviderSource source;
        /// <summary>
        /// One exception provider per instance, created without a source; each method that uses it
        /// first copies this.Source onto it, so a later change to Source reaches it too.
        /// </summary>
        private WgsSqlRecurrenceExceptionProvider recurrenceExceptionProvider = new WgsSqlRecurrenceExceptionProvider();

        /// <summary>
        /// Leaves Source null, so the caller must set Source before calling Add, Update, Delete,
        /// Exists or GetItem.
        /// </summary>
        public WgsSqlRecurrenceProvider()
        {
        }

        /// <summary>
        /// Binds the provider to the given source at construction, so it is ready for database
        /// calls at once.
        /// </summary>
        public WgsSqlRecurrenceProvider(WgsSqlProviderSource accessSource)
        {
            this.Source = accessSource;
        }

        /// <summary>
        /// Inserts the recurrence, finds its new ID by matching the inserted values, then saves its
        /// exceptions and stamps the owning appointment and folder. Null fields on the passed
        /// object are overwritten with defaults, so the caller's object changes even if the insert
        /// later fails.
        /// </summary>
        public override void Add(WgsRecurrence recurrence)
        {
            /*
            insert into Recurrences (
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
            EndType) values (
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?,
                ?
                )
             */
            using (OdbcCommand insertCmd = this.createAddCommand())
            {
                // The connection is held only for the insert and goes back to the pool when this
                // block ends; the ID lookup below borrows a connection of its own.
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    insertCmd.Connection = acquiredConnection.Item;
                    // Nulls are replaced before binding because the ID lookup below compares with
                    // "=", and in SQL a NULL never equals anything. A field left null would make
                    // the lookup miss the row just inserted. For example, a null RecurrenceType
                    // becomes 1 and is stored and matched as 1.
                    if (!recurrence.RecurrenceType.HasValue)
                    {
                        recurrence.RecurrenceType = 1;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.RecurrenceType, recurrence.RecurrenceType);
                    if (!recurrence.DayOfMonth.HasValue)
                    {
                        recurrence.DayOfMonth = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.DayOfMonth, recurrence.DayOfMonth);
                    if (!recurrence.DayOfWeekMask.HasValue)
                    {
                        recurrence.DayOfWeekMask = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.DayOfWeekMask, recurrence.DayOfWeekMask);
                    if (!recurrence.Instance.HasValue)
                    {
                        recurrence.Instance = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.Instance, recurrence.Instance);
                    if (!recurrence.Duration.HasValue)
                    {
                        recurrence.Duration = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.Duration, recurrence.Duration);
                    if (!recurrence.EndTime.HasValue)
                    {
                        // Missing date fields get this fixed date, for the same reason as the
                        // numeric defaults: the lookup query must be able to match them.
                        recurrence.EndTime = new DateTime(1899, 12, 30);
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.EndTime, recurrence.EndTime);
                    if (!recurrence.Interval.HasValue)
                    {
                        recurrence.Interval = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.Interval, recurrence.Interval);
                    if (!recurrence.MonthOfYear.HasValue)
                    {
                        recurrence.MonthOfYear = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.MonthOfYear, recurrence.MonthOfYear);
                    // NoEndDate is bound as it stands, with no default, and the lookup matches it
                    // by equality as well.
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.NoEndDate, recurrence.NoEndDate);
                    if (!recurrence.PatternStartDate.HasValue)
                    {
                        recurrence.PatternStartDate = new DateTime(1899, 12, 30);
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.PatternStartDate, recurrence.PatternStartDate);
                    // PatternEndDate may stay null because the lookup query does not compare it.
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.PatternEndDate, recurrence.PatternEndDate);
                    if (!recurrence.StartTime.HasValue)
                    {
                        recurrence.StartTime = new DateTime(1899, 12, 30);
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.StartTime, recurrence.StartTime);
                    if (!recurrence.Occurrences.HasValue)
                    {
                        recurrence.Occurrences = 0;
                    }
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.Occurrences, recurrence.Occurrences);
                    // The enum is bound as its integer value, and readRecurrence casts that
                    // integer back to the enum.
                    this.Source.SetOptionalParameter(insertCmd, (int) AddParameters.EndType, (int) recurrence.EndType);
                    // After this the row exists but its ID is still unknown to the object.
                    insertCmd.ExecuteNonQuery();
                }
            }

            /*
            select
                max(ID)
            from [Recurrences]
            where
                RecurrenceType = ? and
                DayOfMonth = ? and
                DayOfWeekMask = ? and
                Instance = ? and
                Duration = ? and
                EndTime = ? and
                Interval = ? and
                MonthOfYear = ? and
                NoEndDate = ? and
                PatternStartDate = ? and
                StartTime = ? and
                Occurrences = ?
            */
            using (OdbcCommand getIdCommand = this.createGetIdCommand())
            {
                // A separate pooled connection is used for the lookup; it finds the row by its
                // values, not through any state left on the insert's connection.
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    getIdCommand.Connection = acquiredConnection.Item;
                    // Required parameters are used here because every compared field was given a
                    // default above, so none of them is null at this point.
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.RecurrenceType, recurrence.RecurrenceType);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.DayOfMonth, recurrence.DayOfMonth);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.DayOfWeekMask, recurrence.DayOfWeekMask);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Instance, recurrence.Instance);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Duration, recurrence.Duration);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.EndTime, recurrence.EndTime);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Interval, recurrence.Interval);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.MonthOfYear, recurrence.MonthOfYear);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.NoEndDate, recurrence.NoEndDate);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.PatternStartDate, recurrence.PatternStartDate);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.StartTime, recurrence.StartTime);
                    this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Occurrences, recurrence.Occurrences);
                    // max(ID) returns the highest ID among all rows with the same twelve values.
                    // For example, if an identical pattern already exists as ID 40 and this insert
                    // became ID 57, the lookup yields 57.
                    recurrence.Id = (int) getIdCommand.ExecuteScalar();
                }
            }

            // The exceptions are saved only after the ID is known, because
            // updateRecurrenceExceptions stamps recurrence.Id onto each exception.
            this.updateRecurrenceExceptions(recurrence);
            this.setLastUpdatedOnAppointmentAndFolder(recurrence.Id);
        
            return;
        }

        /// <summary>
        /// Deletes by the object's ID only; the object's other fields and exception collection are
        /// not consulted.
        /// </summary>
        public override void Delete(WgsRecurrence recurrence)
        {
            this.Delete(recurrence.Id);
        }

        public override void Delete(int id)
        {
            // Exceptions are removed before the recurrence row, so none is left pointing at an ID
            // that no longer exists.
            this.recurrenceExceptionProvider.Source = this.Source;
            // Must delete the exceptions referring to this recurrence or it will be orphaned within
            // the database.
            WgsRecurrenceExceptionCollection recurrenceExceptionCollection = this.recurrenceExceptionProvider.GetItems(id);
            // Each exception row found in the database for this ID is deleted one at a time
            // through the exception provider.
            foreach (WgsRecurrenceException recurrenceException in recurrenceExceptionCollection)
            {
                this.recurrenceExceptionProvider.Delete(recurrenceException);
            }

            /*
            delete from Recurrences where (ID = ?)
            */
            using (OdbcCommand deleteCmd = this.createDeleteCommand())
            {
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    deleteCmd.Connection = acquiredConnection.Item;
                    // Deleting an ID with no matching row runs without error and changes nothing.
                    this.Source.SetRequiredParameter(deleteCmd, (int) DeleteParameters.Id, id);
                    deleteCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reports whether a Recurrences row with this ID exists.
        /// </summary>
        public override bool Exists(int id)
        {
            /*
            select
                [ID]
            from Recurrences
            where ([ID] = ?)
            */
            using (OdbcCommand existsCmd = this.createExistsCommand())
            {
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    existsCmd.Connection = acquiredConnection.Item;
                    this.Source.SetRequiredParameter(existsCmd, (int) ExistsParameters.Id, id);
                    // When no row matches, ExecuteScalar returns null; the nullable cast then has
                    // no value and the method returns false.
                    int? returnedId = (int?) existsCmd.ExecuteScalar();
                    return returnedId.HasValue;
                }
            }
        }

        /// <summary>
        /// Writes every column of an existing row. An ID of 0 marks an object never saved, which is
        /// passed to Add instead.
        /// </summary>
        public override void Update(WgsRecurrence recurrence)
        {
            // Add sets recurrence.Id itself, so the caller gets the new ID through either path.
            if (recurrence.Id == 0)
            {
                this.Add(recurrence);
                return;
            }

            /*
            update Recurrences set
                RecurrenceType = ?,
                DayOfMonth = ?,
                DayOfWeekMask = ?,
                Instance = ?,
                Duration = ?,
                EndTime = ?,
                Interval = ?,
                MonthOfYear = ?,
                NoEndDate = ?,
                PatternStartDate = ?,
                PatternEndDate = ?,
                StartTime = ?,
                Occurrences = ?,
                EndType = ?
                where ([ID] = ? )

            */
            using (OdbcCommand updateCmd = this.createUpdateCommand())
            {
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    updateCmd.Connection = acquiredConnection.Item;
                    // Unlike Add, Update does not replace nulls with defaults; each nullable field
                    // goes to SetOptionalParameter exactly as the object holds it.
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.RecurrenceType, recurrence.RecurrenceType);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.DayOfMonth, recurrence.DayOfMonth);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.DayOfWeekMask, recurrence.DayOfWeekMask);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.Instance, recurrence.Instance);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.Duration, recurrence.Duration);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.EndTime, recurrence.EndTime);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.Interval, recurrence.Interval);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.MonthOfYear, recurrence.MonthOfYear);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.NoEndDate, recurrence.NoEndDate);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.PatternStartDate, recurrence.PatternStartDate);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.PatternEndDate, recurrence.PatternEndDate);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.StartTime, recurrence.StartTime);
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.Occurrences, recurrence.Occurrences);
                    // EndType is written as its integer value, in the same form Add uses.
                    this.Source.SetOptionalParameter(updateCmd, (int) UpdateParameters.EndType, (int) recurrence.EndType);
                    // The ID is bound last because it fills the final "?" in the WHERE clause.
                    this.Source.SetRequiredParameter(updateCmd, (int) UpdateParameters.Id, recurrence.Id);
                    updateCmd.ExecuteNonQuery();
                }
            }

            // Exceptions and stamps follow the row update in the same order as in Add; if no row
            // has this ID, the update affects nothing, but these steps still run.
            this.updateRecurrenceExceptions(recurrence);
            this.setLastUpdatedOnAppointmentAndFolder(recurrence.Id);
        }

        /// <summary>
        /// Convenience overload that fills a new WgsRecurrence; when no row has the ID, the object
        /// comes back with its constructor defaults, apart from any exceptions that GetItems adds
        /// for that ID.
        /// </summary>
        public override WgsRecurrence GetItem(int id)
        {
            WgsRecurrence recurrence = new WgsRecurrence();
            this.GetItem(id, recurrence);
            return recurrence;
        }

        /// <summary>
        /// Fills the given object in place from the row with this ID and then loads its exceptions.
        /// </summary>
        public override void GetItem(int id, WgsRecurrence recurrence)
        {
            /*
            select
                ID,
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
            from Recurrences
            where ([ID] = ?)
            */
            using (OdbcCommand selectCmd = this.createGetRecurrenceCommand())
            {
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    selectCmd.Connection = acquiredConnection.Item;
                    this.Source.SetRequiredParameter(selectCmd, (int) GetRecurrenceParameters.Id, id);
                    using (OdbcDataReader reader = selectCmd.ExecuteReader())
                    {
                        // At most one row is expected for an ID; when none is found, the object's
                        // fields are left as they were.
                        if (reader.Read())
                        {
                            this.readRecurrence(reader, recurrence);
                        }
                    }
                }
            }
            // Runs even when no row was read, using whatever ID the object already held, so
            // exceptions are looked up for that ID.
            this.readRecurrenceRelatedRecords(recurrence);
        }

        /// <summary>
        /// ODBC binds "?" placeholders by position, not by name. The AddParameter calls must
        /// therefore follow the column order in the SQL, and AddParameters must use the same
        /// indexes.
        /// </summary>
        private OdbcCommand createAddCommand()
        {
            OdbcCommand insertCmd = new OdbcCommand(
                @"insert into Recurrences (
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
                EndType) values (
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?,
                    ?
                    )
                ");
            // The name passed here is a label only; the position of the call decides which "?"
            // this parameter fills.
            this.Source.AddParameter(insertCmd, "RecurrenceType", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "DayOfMonth", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "DayOfWeekMask", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "Instance", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "Duration", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "EndTime", OdbcType.DateTime);
            this.Source.AddParameter(insertCmd, "Interval", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "MonthOfYear", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "NoEndDate", OdbcType.Bit);
            this.Source.AddParameter(insertCmd, "PatternStartDate", OdbcType.DateTime);
            this.Source.AddParameter(insertCmd, "PatternEndDate", OdbcType.DateTime);
            this.Source.AddParameter(insertCmd, "StartTime", OdbcType.DateTime);
            this.Source.AddParameter(insertCmd, "Occurrences", OdbcType.Int);
            this.Source.AddParameter(insertCmd, "EndType", OdbcType.Int);
            return insertCmd;
        }

        /// <summary>
        /// Single-parameter delete, indexed by DeleteParameters.Id.
        /// </summary>
        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand deleteCmd = new OdbcCommand(@"
                delete from Recurrences
                where (ID = ?)");
            this.Source.AddParameter(deleteCmd, "Id", OdbcType.Int);
            return deleteCmd;
        }

        /// <summary>
        /// Returns the ID column only, so Exists can test for presence through ExecuteScalar.
        /// </summary>
        private OdbcCommand createExistsCommand()
        {
            OdbcCommand existsCmd = new OdbcCommand(@"
                select [ID] from Recurrences
                where ([ID] = ?)");
            this.Source.AddParameter(existsCmd, "ID", OdbcType.Int);
            return existsCmd;
        }

        /// <summary>
        /// Compares twelve of the fourteen inserted columns; it leaves out PatternEndDate and
        /// EndType, so GetIdParameters numbers StartTime 10 and Occurrences 11, not 11 and 12 as in
        /// AddParameters.
        /// </summary>
        private OdbcCommand createGetIdCommand()
        {
            OdbcCommand getIdCmd = new OdbcCommand(
                @"select max([ID]) from Recurrences
                where (RecurrenceType = ? and
                DayOfMonth = ? and
                DayOfWeekMask = ? and
                Instance = ? and
                Duration = ? and
                EndTime = ? and
                Interval = ? and
                MonthOfYear = ? and
                NoEndDate = ? and
                PatternStartDate = ? and
                StartTime = ? and
                Occurrences = ?)
                ");
            this.Source.AddParameter(getIdCmd, "RecurrenceType", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "DayOfMonth", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "DayOfWeekMask", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "Instance", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "Duration", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "EndTime", OdbcType.DateTime);
            this.Source.AddParameter(getIdCmd, "Interval", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "MonthOfYear", OdbcType.Int);
            this.Source.AddParameter(getIdCmd, "NoEndDate", OdbcType.Bit);
            this.Source.AddParameter(getIdCmd, "PatternStartDate", OdbcType.DateTime);
            this.Source.AddParameter(getIdCmd, "StartTime", OdbcType.DateTime);
            this.Source.AddParameter(getIdCmd, "Occurrences", OdbcType.Int);
            return getIdCmd;
        }

        /// <summary>
        /// Fourteen SET placeholders followed by the ID in the WHERE clause, fifteen positions in
        /// all, mirrored by UpdateParameters.
        /// </summary>
        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand updateCmd = new OdbcCommand(
                @"update Recurrences set
                RecurrenceType = ?,
                DayOfMonth = ?,
                DayOfWeekMask = ?,
                Instance = ?,
                Duration = ?,
                EndTime = ?,
                Interval = ?,
                MonthOfYear = ?,
                NoEndDate = ?,
                PatternStartDate = ?,
                PatternEndDate = ?,
                StartTime = ?,
                Occurrences = ?,
                EndType = ?
                where ([ID] = ? )
                ");
            this.Source.AddParameter(updateCmd, "RecurrenceType", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "DayOfMonth", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "DayOfWeekMask", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "Instance", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "Duration", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "EndTime", OdbcType.DateTime);
            this.Source.AddParameter(updateCmd, "Interval", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "MonthOfYear", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "NoEndDate", OdbcType.Bit);
            this.Source.AddParameter(updateCmd, "PatternStartDate", OdbcType.DateTime);
            this.Source.AddParameter(updateCmd, "PatternEndDate", OdbcType.DateTime);
            this.Source.AddParameter(updateCmd, "StartTime", OdbcType.DateTime);
            this.Source.AddParameter(updateCmd, "Occurrences", OdbcType.Int);
            this.Source.AddParameter(updateCmd, "EndType", OdbcType.Int);
            // Added last to match the WHERE placeholder that follows the SET list.
            this.Source.AddParameter(updateCmd, "ID", OdbcType.Int);
            return updateCmd;
        }

        /// <summary>
        /// Selects ID first and then the other columns in the order RecurrenceField numbers them,
        /// so readRecurrence can read by ordinal.
        /// </summary>
        private OdbcCommand createGetRecurrenceCommand()
        {
            OdbcCommand getRecurrenceCmd = new OdbcCommand(
                @"select
                ID,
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
            from Recurrences
            where ([ID] = ?)");
            this.Source.AddParameter(getRecurrenceCmd, "ID", OdbcType.Int);
            return getRecurrenceCmd;
        }

        /// <summary>
        /// Applies the in-memory exception collection to the database: removals first, then an
        /// update for each exception still in the collection.
        /// </summary>
        private void updateRecurrenceExceptions(WgsRecurrence recurrence)
        {
            this.recurrenceExceptionProvider.Source = this.Source;
            // Delete any exceptions that have been removed from the collection.
            foreach (WgsRecurrenceException deletedException in recurrence.Exceptions.DeletedItems)
            { 
                // Items removed from the collection are deleted from the database so they do not
                // linger under this recurrence.
                this.recurrenceExceptionProvider.Delete(deletedException);
            }

            // Each remaining exception is saved through the exception provider's Update.
            foreach (WgsRecurrenceException exception in recurrence.Exceptions)
            {
                // The parent ID is stamped on every exception before it is saved, which is how
                // exceptions of a recurrence just added get linked to its new ID.
                exception.Recurrence = recurrence.Id;
                this.recurrenceExceptionProvider.Update(exception);
            }
        }

        /// <summary>
        /// Maps one reader row onto the object, turning database NULLs into null properties, and
        /// then decides EndType from NoEndDate, the EndType column, PatternEndDate and Occurrences.
        /// </summary>
        private void readRecurrence(OdbcDataReader reader, WgsRecurrence recurrence)
        {
            // ID is read without a null check, since it is the key used to select the row.
            recurrence.Id = reader.GetInt32((int) RecurrenceField.Id);
            // Each nullable column follows the same pattern: a value is copied, and a NULL sets
            // the property to null so older values on a reused object do not survive.
            if (!reader.IsDBNull((int) RecurrenceField.RecurrenceType))
            {
                recurrence.RecurrenceType = reader.GetInt32((int) RecurrenceField.RecurrenceType);
            }
            else
            {
                recurrence.RecurrenceType = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.DayOfMonth))
            {
                recurrence.DayOfMonth = reader.GetInt32((int) RecurrenceField.DayOfMonth);
            }
            else
            {
                recurrence.DayOfMonth = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.DayOfWeekMask))
            {
                recurrence.DayOfWeekMask = reader.GetInt32((int) RecurrenceField.DayOfWeekMask);
            }
            else
            {
                recurrence.DayOfWeekMask = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.Instance))
            {
                recurrence.Instance = reader.GetInt32((int) RecurrenceField.Instance);
            }
            else
            {
                recurrence.Instance = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.Duration))
            {
                recurrence.Duration = reader.GetInt32((int) RecurrenceField.Duration);
            }
            else
            {
                recurrence.Duration = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.EndTime))
            {
                recurrence.EndTime = reader.GetDateTime((int) RecurrenceField.EndTime);
            }
            else
            {
                recurrence.EndTime = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.Interval))
            {
                recurrence.Interval = reader.GetInt32((int) RecurrenceField.Interval);
            }
            else
            {
                recurrence.Interval = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.MonthOfYear))
            {
                recurrence.MonthOfYear = reader.GetInt32((int) RecurrenceField.MonthOfYear);
            }
            else
            {
                recurrence.MonthOfYear = null;
            }

            // NoEndDate is read with no IsDBNull check, so the column must hold a value for this
            // call to succeed.
            recurrence.NoEndDate = reader.GetBoolean((int) RecurrenceField.NoEndDate);

            if (!reader.IsDBNull((int) RecurrenceField.PatternStartDate))
            {
                recurrence.PatternStartDate = reader.GetDateTime((int) RecurrenceField.PatternStartDate);
            }
            else
            {
                recurrence.PatternStartDate = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.PatternEndDate))
            {
                recurrence.PatternEndDate = reader.GetDateTime((int) RecurrenceField.PatternEndDate);
            }
            else
            {
                recurrence.PatternEndDate = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.StartTime))
            {
                recurrence.StartTime = reader.GetDateTime((int) RecurrenceField.StartTime);
            }
            else
            {
                recurrence.StartTime = null;
            }

            if (!reader.IsDBNull((int) RecurrenceField.Occurrences))
            {
                recurrence.Occurrences = reader.GetInt32((int) RecurrenceField.Occurrences);
            }
            else
            {
                recurrence.Occurrences = null;
            }

            // A set NoEndDate flag takes priority, and the stored EndType column is not read at
            // all.
            if (recurrence.NoEndDate == true)
            {
                recurrence.EndType = WgsRecurrenceEndType.NoEnd;
            }
            else
            {
                // -1 stands for a NULL EndType column; it falls outside the three end types tested
                // below, so it leads to the derivation branch.
                int endType = -1;
                if (!reader.IsDBNull((int) RecurrenceField.EndType))
                {
                    endType = reader.GetInt32((int) RecurrenceField.EndType);
                }

                // Any stored integer is cast without range checking; the test below catches values
                // that are not one of the three handled end types.
                recurrence.EndType = (WgsRecurrenceEndType) endType;
                // An unknown or missing end type is derived from the other fields. With EndType
                // NULL, PatternEndDate NULL and Occurrences 5, the value becomes -1 and then
                // AfterNumberOfOccurrences.
                if (recurrence.EndType != WgsRecurrenceEndType.NoEnd &&  recurrence.EndType != WgsRecurrenceEndType.AfterNumberOfOccurrences && recurrence.EndType != WgsRecurrenceEndType.OnDate)
                {
                    // An end date wins over an occurrence count. A null Occurrences compares as
                    // not greater than 0 under C# lifted comparison, so with no end date it falls
                    // through to NoEnd.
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
        /// Loads the exceptions stored under the object's current ID into its Exceptions
        /// collection, after giving the exception provider this Source.
        /// </summary>
        private void readRecurrenceRelatedRecords(WgsRecurrence recurrence)
        {
            this.recurrenceExceptionProvider.Source = this.Source;
            this.recurrenceExceptionProvider.GetItems(recurrence.Id, recurrence.Exceptions);
        }

        /// <summary>
        /// Finds appointments whose Recurrence column points at this recurrence; the column order
        /// matches getAppointmentAndFolderIdFields.
        /// </summary>
        private OdbcCommand createGetAppointmentAndFolderIdCommand()
        {
            OdbcCommand cmd = new OdbcCommand("SELECT [ID], [Folder] FROM [Appointments] where [Recurrence] = ?");
            this.Source.AddParameter(cmd, "Recurrence", OdbcType.Int);
            return cmd;
        }

        /// <summary>
        /// Stamps the appointment that uses this recurrence, and its folder, with one shared
        /// modification time. It does nothing when no such appointment is found.
        /// </summary>
        private void setLastUpdatedOnAppointmentAndFolder(int recurrenceId)
        {
            // Zero serves as "not found" for both IDs, so the update below is skipped unless a row
            // supplied nonzero values.
            int appointmentId = 0;
            int folderId = 0;

            using (OdbcCommand selectCmd = this.createGetAppointmentAndFolderIdCommand())
            {
                using (PoolAcquisition<OdbcConnection> acquiredConnection = this.Source.Connections.AcquireDisposable())
                {
                    selectCmd.Connection = acquiredConnection.Item;
                    this.Source.SetRequiredParameter(selectCmd, (int) getAppointmentAndFolderIdParameters.RecurrenceId, recurrenceId);
                    using (OdbcDataReader reader = selectCmd.ExecuteReader())
                    {
                        // Every matching row overwrites both variables, so when several
                        // appointments share the recurrence, only the last row read is stamped.
                        while (reader.Read())
                        {
                            folderId = reader.GetInt32((int) getAppointmentAndFolderIdFields.FolderId);
                            appointmentId = reader.GetInt32((int) getAppointmentAndFolderIdFields.AppointmentId);
                        }
                    }
                }
            }

            // Update last update on the folder and the appointment now
            if (folderId != 0)
            {
                // A folder without an appointment ID is not stamped either; both IDs must be
                // nonzero.
                if (appointmentId == 0)
                {
                    return;
                }

                // The local time is turned into UTC, and one hour is added while daylight saving
                // time is in effect. For example, local 14:00 in a zone two hours ahead of UTC
                // during daylight saving becomes 12:00 UTC and then 13:00.
                DateTime lastUpdated = DateTime.Now;
                if (lastUpdated.IsDaylightSavingTime())
                {
                    lastUpdated = lastUpdated.ToUniversalTime().AddHours(1);
                }
                else
                {
                    lastUpdated = lastUpdated.ToUniversalTime();
                }

                // The folder and appointment providers are created on demand and share this
                // provider's Source, so they draw on the same connection pool.
                WgsSqlFolderProvider sqlFolder = new WgsSqlFolderProvider { Source = this.Source };
                sqlFolder.SetLastItemUpdate(folderId, lastUpdated);
                // The appointment receives the same timestamp as its folder.
                WgsSqlAppointmentProvider sqlApp = new WgsSqlAppointmentProvider { Source = this.Source };
                sqlApp.SetModified(lastUpdated, appointmentId);
            }
        }

        /// <summary>
        /// Connection source shared by every command in this class and copied onto the exception,
        /// folder and appointment providers before they are used.
        /// </summary>
        public WgsSqlProviderSource Source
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
        /// Column ordinals for the appointment lookup: ID is selected first and Folder second.
        /// </summary>
        private enum getAppointmentAndFolderIdFields
        {
            AppointmentId = 0,
            FolderId = 1
        }

        /// <summary>
        /// Parameter position of the recurrence ID in the appointment lookup.
        /// </summary>
        private enum getAppointmentAndFolderIdParameters
        {
            RecurrenceId = 0
        }

        /// <summary>
        /// Positions of the fourteen insert parameters, in the order createAddCommand adds them.
        /// </summary>
        private enum AddParameters
        {
            RecurrenceType = 0,
            DayOfMonth = 1,
            DayOfWeekMask = 2,
            Instance = 3,
            Duration = 4,
            EndTime = 5,
            Interval = 6,
            MonthOfYear = 7,
            NoEndDate = 8,
            PatternStartDate = 9,
            PatternEndDate = 10,
            StartTime = 11,
            Occurrences = 12,
            EndType = 13
        }

        /// <summary>
        /// Position of the ID parameter in the delete command.
        /// </summary>
        private enum DeleteParameters
        {
            Id = 0
        }

        private enum ExistsParameters
        {
            Id = 0
        }

        /// <summary>
        /// Positions for the ID lookup; with PatternEndDate absent, every index from StartTime on
        /// is one lower than in AddParameters.
        /// </summary>
        private enum GetIdParameters
        {
            RecurrenceType = 0,
            DayOfMonth = 1,
            DayOfWeekMask = 2,
            Instance = 3,
            Duration = 4,
            EndTime = 5,
            Interval = 6,
            MonthOfYear = 7,
            NoEndDate = 8,
            PatternStartDate = 9,
            StartTime = 10,
            Occurrences = 11
        }

        private enum GetRecurrenceParameters
        {
            Id = 0
        }

        /// <summary>
        /// Ordinals of the columns returned by the select in createGetRecurrenceCommand, with ID at
        /// 0, so every other field sits one position higher than in AddParameters.
        /// </summary>
        private enum RecurrenceField
        {
            Id = 0,
            RecurrenceType = 1,
            DayOfMonth = 2,
            DayOfWeekMask = 3,
            Instance = 4,
            Duration = 5,
            EndTime = 6,
            Interval = 7,
            MonthOfYear = 8,
            NoEndDate = 9,
            PatternStartDate = 10,
            PatternEndDate = 11,
            StartTime = 12,
            Occurrences = 13,
            EndType = 14
        }

        /// <summary>
        /// Positions of the update parameters: the fourteen SET values in insert order, then the ID
        /// at 14.
        /// </summary>
        private enum UpdateParameters
        {
            RecurrenceType = 0,
            DayOfMonth = 1,
            DayOfWeekMask = 2,
            Instance = 3,
            Duration = 4,
            EndTime = 5,
            Interval = 6,
            MonthOfYear = 7,
            NoEndDate = 8,
            PatternStartDate = 9,
            PatternEndDate = 10,
            StartTime = 11,
            Occurrences = 12,
            EndType = 13,
            Id = 14
        }
    }
}
