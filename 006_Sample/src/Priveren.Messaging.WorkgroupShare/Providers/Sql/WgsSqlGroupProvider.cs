/*
 * Stores and loads group records in a Groups table over ODBC, mapping each row to a WgsGroup. Each
 * public operation builds a fresh parameterized command in a private create helper, borrows a
 * pooled connection from Source for that one call, binds values by enum index and executes. Source
 * must be set before any operation, because every command builder and every connection acquisition
 * goes through it. Adding a group takes two round trips: an insert, then a lookup of the highest
 * Id with the same name. Deleting a group first removes its links through a link provider that is
 * given the same Source.
 */
using System;
using Priveren.Messaging.Utilities;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    public class WgsSqlGroupProvider : WgsGroupProvider
    {
        /// <summary>
        /// Column ordinals for the select statements (Id = 0 through Modified = 6). They must match
        /// the column order in createGetGroupCommand and createGetGroupsCommand, or readGroup reads
        /// the wrong columns.
        /// </summary>
        private enum GroupField : int { Id = 0, Name, WMGroupId, ADGuid, SID, Created, Modified };

        /// <summary>
        /// Each parameter enum follows the order of the ? placeholders in its SQL. ODBC binds these
        /// by position, not by name, so reordering an enum without changing the SQL binds values to
        /// the wrong columns.
        /// </summary>
        private enum AddParameters : int { Name = 0, WMGroupId, ADGuid, SID, Created, Modified };
        /// <summary>
        /// Id is last, at index 6, because its placeholder is in the where clause after the six set
        /// columns.
        /// </summary>
        private enum UpdateParameters : int { Name = 0, WMGroupId, ADGuid, SID, Created, Modified, Id };
        private enum DeleteParameters : int { Id = 0 };
        private enum ExistsParameters : int { Name = 0 };
        private enum GetGroupParameters : int { Id = 0 };
        /// <summary>
        /// Both indexes receive the same name value, so the query can match a null name through "?
        /// is null".
        /// </summary>
        private enum GetIdParameters : int { Name = 0, NameIsNull = 1 };

        /// <summary>
        /// Null until it is set through the constructor or the Source property, and every operation
        /// dereferences it.
        /// </summary>
        WgsSqlProviderSource source;
        /// <summary>
        /// Created once per instance; deleteGroupRelatedRecords gives it the current Source before
        /// each use.
        /// </summary>
        WgsSqlGroupLinkProvider groupLinkProvider = new WgsSqlGroupLinkProvider();
        /// <summary>
        /// Constructs a new instance of WgsSqlGroupProvider.
        /// </summary>
        public WgsSqlGroupProvider()
            : base()
        {
        }

        /// <summary>
        /// Constructs a new instance of WgsSqlGroupProvider using the given source.
        /// </summary>
        /// <param name="accessSource">
        /// The provider source to use.
        /// </param>
        public WgsSqlGroupProvider(WgsSqlProviderSource accessSource)
            : base()
        {
            Source = accessSource;
        }

        /// <summary>
        /// Gets or sets the database access source.
        /// </summary>
        public WgsSqlProviderSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override WgsGroup GetItem(Int32 id)
        {
            // Stays null when no row matches, so callers get null for an unknown id.
            WgsGroup group = null;

            OdbcCommand command = createGetGroupCommand();
            // The using block returns the connection to the pool when it ends, and the reader is
            // disposed first.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)GetGroupParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read, since the query filters on the Id column.
                    if (reader.Read())
                    {
                        group = new WgsGroup();
                        readGroup(reader, group);
                    }
                }
            }

            return group;
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override WgsGroupCollection GetItems()
        {
            WgsGroupCollection groups = new WgsGroupCollection();
            // The overload appends rows and never clears the collection, so this method starts
            // from an empty collection.
            GetItems(groups);
            return groups;
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void GetItems(WgsGroupCollection groups)
        {
            OdbcCommand command = createGetGroupsCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Adds one new WgsGroup per row to whatever the collection already holds, in
                    // the order the database returns them; the query has no order by.
                    while (reader.Read())
                    {
                        WgsGroup group = new WgsGroup();
                        readGroup(reader, group);
                        groups.Add(group);
                    }
                }
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        [CLSCompliant(false)]
        public override Int32 AddGroup(WgsGroup group)
        {
            OdbcCommand command = createAddCommand();
            //If we are currently in Daylight Saving Time, we need to add one hour to current datetime
            DateTime datetime = DateTime.Now;
            // The UTC value gets one extra hour while local time is in daylight saving. For
            // example, 14:00 local in a zone at UTC+2 under daylight saving becomes 12:00 UTC and
            // is stored as 13:00.
            if (datetime.IsDaylightSavingTime())
                datetime = datetime.ToUniversalTime().AddHours(1);
            else
                datetime = datetime.ToUniversalTime();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;

                Source.SetOptionalParameter(command, (Int32)AddParameters.Name, group.Name);
                Source.SetOptionalParameter(command, (Int32)AddParameters.WMGroupId, group.WMGroupId);
                Source.SetOptionalParameter(command, (Int32)AddParameters.ADGuid, group.ADGuid);
                Source.SetOptionalParameter(command, (Int32)AddParameters.SID, group.SID);
                // Created and Modified both get the same timestamp and are written back onto the
                // caller's object, so the caller sees the stored values after the call.
                group.Created = datetime;
                Source.SetOptionalParameter(command, (Int32)AddParameters.Created, group.Created);
                group.Modified = datetime;
                Source.SetOptionalParameter(command, (Int32)AddParameters.Modified, group.Modified);
                command.ExecuteNonQuery();
            }

            // Some (ODBC) drivers will not report the identifier correctly on execute, so we re-fetch
            OdbcCommand idCommand = createGetIdCommand();
            // A second pooled connection is used for the lookup. The query takes max(ID) among
            // rows with this name, so when several groups share a name, the highest Id is
            // returned.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                idCommand.Connection = connection.Item;

                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.Name, group.Name);
                // The same name is bound twice. When the name is null, the equality test matches
                // no row and the "? is null" branch matches rows whose Name is null.
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.NameIsNull, group.Name);

                // The Id is written onto the group and also returned.
                group.Id = (Int32)idCommand.ExecuteScalar();
                return group.Id;
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void UpdateGroup(WgsGroup group)
        {
            // An Id of 0 marks a group that is not stored yet, so the update becomes an insert.
            // AddGroup sets group.Id, and its return value is not needed here.
            if (group.Id == 0)
            {
                AddGroup(group);
                return;
            }

            OdbcCommand command = createUpdateCommand();

            //If we are currently in Daylight Saving Time, we need to add one hour to current datetime
            DateTime datetime = DateTime.Now;
            if (datetime.IsDaylightSavingTime())
                datetime = datetime.ToUniversalTime().AddHours(1);
            else
                datetime = datetime.ToUniversalTime();

            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.Name, group.Name);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.WMGroupId, group.WMGroupId);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.ADGuid, group.ADGuid);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.SID, group.SID);
                // An existing Created value is kept and is only filled in when it is missing,
                // while Modified is refreshed on every update.
                if (!group.Created.HasValue)
                    group.Created = datetime;
                // AddParameters indexes are used here. Created (4) and Modified (5) have the same
                // values in UpdateParameters because both enums list the same first six members in
                // the same order.
                Source.SetOptionalParameter(command, (Int32)AddParameters.Created, group.Created);
                group.Modified = datetime;
                Source.SetOptionalParameter(command, (Int32)AddParameters.Modified, group.Modified);
                // The Id selects the row. If no row has this Id, the update affects nothing and
                // the row count is ignored.
                Source.SetRequiredParameter(command, (Int32)UpdateParameters.Id, group.Id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override bool GroupExists(String name)
        {
            OdbcCommand command = createExistsCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)ExistsParameters.Name, name);

                // ExecuteScalar gives null when no row matches, so the nullable cast yields
                // HasValue false. Any matching Id yields true.
                return ((Int32?)command.ExecuteScalar()).HasValue;
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        [CLSCompliant(false)]
        public override void DeleteGroup(Int32 id)
        {
            // The full group is loaded first so the overload can delete its links and its row by
            // the loaded Id.
            WgsGroup group = GetItem(id);
            DeleteGroup(group);
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void DeleteGroup(WgsGroup group)
        {
            OdbcCommand command = createDeleteCommand();
            // Links are removed before the group row, and they use their own connection through
            // the link provider.
            deleteGroupRelatedRecords(group);
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)DeleteParameters.Id, group.Id);

                command.ExecuteNonQuery();
            }
        }

        private OdbcCommand createGetGroupCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = 
                "select Id, Name, WMGroupId, ADGuid, SID, Created, Modified from Groups where (ID = ?)";

            // Only one placeholder, so one Int parameter bound at index 0.
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetGroupsCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // No where clause and no parameters, so every row in Groups is returned.
            command.CommandText = "select Id, Name, WMGroupId, ADGuid, SID, Created, Modified from Groups";

            return command;
        }

        private OdbcCommand createAddCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Id is not supplied, so AddGroup has to read it back with createGetIdCommand after
            // the insert.
            command.CommandText = "insert into Groups ([Name], WMGroupID, ADGUID, SID, Created, Modified) values (?, ?, ?, ?, ?, ?)";

            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "WMGroupID", OdbcType.Int);
            Source.AddParameter(command, "ADGUID", OdbcType.NVarChar);
            Source.AddParameter(command, "SID", OdbcType.NVarChar);
            Source.AddParameter(command, "Created", OdbcType.DateTime);
            Source.AddParameter(command, "Modified", OdbcType.DateTime);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // The six set columns come before the where key, which is why UpdateParameters ends
            // with Id.
            command.CommandText = "update Groups set Name = ?, WMGroupID = ?, ADGUID = ?, SID = ?, Created = ?, Modified = ? where ([ID] = ?)";

            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "WMGroupID", OdbcType.Int);
            Source.AddParameter(command, "ADGUID", OdbcType.NVarChar);
            Source.AddParameter(command, "SID", OdbcType.NVarChar);
            Source.AddParameter(command, "Created", OdbcType.DateTime);
            Source.AddParameter(command, "Modified", OdbcType.DateTime);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Returns the ID of a matching row or no row at all; GroupExists only checks which of
            // the two it got.
            command.CommandText = "select [ID] from Groups where ([Name] = ?)";
            
            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            
            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Removes only the Groups row; the related links are removed beforehand by
            // deleteGroupRelatedRecords.
            command.CommandText = "delete from Groups where (ID = ?)";

            Source.AddParameter(command, "Id", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // max() turns any number of matching rows into one scalar, the highest ID.
            command.CommandText = "select max([ID]) from Groups where (Name = ? or (? is null and Name is null))";

            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            // Declared as NVarChar because it carries the same name string as the first parameter.
            Source.AddParameter(command, "NameIsNull", OdbcType.NVarChar);

            return command;
        }

        /// <summary>
        /// Id is read unconditionally. WMGroupId, Created and Modified are reset to null on DBNull.
        /// Name, ADGuid and SID are left unchanged when null, so a reused object keeps its earlier
        /// values for those fields.
        /// </summary>
        private void readGroup(OdbcDataReader reader, WgsGroup group)
        {
            group.Id = reader.GetInt32((Int32)GroupField.Id);
            if (!reader.IsDBNull((Int32)GroupField.Name))
            {
                group.Name = reader.GetString((Int32)GroupField.Name);
            }
            if (!reader.IsDBNull((Int32)GroupField.WMGroupId))
            {
                group.WMGroupId = reader.GetInt32((Int32)GroupField.WMGroupId);
            }
            else
            {
                group.WMGroupId = null;
            }

            if (!reader.IsDBNull((Int32)GroupField.ADGuid))
            {
                group.ADGuid = reader.GetString((Int32)GroupField.ADGuid);
            }

            if (!reader.IsDBNull((Int32)GroupField.SID))
            {
                group.SID = reader.GetString((Int32)GroupField.SID);
            }

            if (!reader.IsDBNull((Int32)GroupField.Created))
            {
                group.Created = reader.GetDateTime((Int32)GroupField.Created);
            }
            else
            {
                group.Created = null;
            }

            if (!reader.IsDBNull((Int32)GroupField.Modified))
            {
                group.Modified = reader.GetDateTime((Int32)GroupField.Modified);
            }
            else
            {
                group.Modified = null;
            }
        }

        private void deleteGroupRelatedRecords(WgsGroup group)
        {
            // The current Source is assigned on each call, so links are deleted through the same
            // access source as the group.
            groupLinkProvider.Source = Source;
            groupLinkProvider.DeleteAllGroupLinks(group.Id);
        }
    }
}
