using System;

using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// ODBC SQL based sync key provider implementation.
    /// </summary>
    public class EasSqlSyncKeyProvider : EasSyncKeyProvider
    {
        #region Helper methods for retrieving information from the database


        /// <summary>
        /// Declaration of the database fields. The query helpers
        /// use these fields to build the SQL statements.
        /// </summary>
        private static QueryHelperField DeviceId = new QueryHelperField() { Name = "DeviceId", OdbcType = OdbcType.Int };
        /// <summary>
        /// The field name ItemUid maps to the column "ItemId". The SQL uses the Name string, not
        /// the field's identifier.
        /// </summary>
        private static QueryHelperField ItemUid = new QueryHelperField() { Name = "ItemId", OdbcType = OdbcType.UniqueIdentifier };
        private static QueryHelperField SyncKey = new QueryHelperField() { Name = "SyncKey", OdbcType = OdbcType.BigInt };
        private static QueryHelperField PreviousSyncKey = new QueryHelperField() { Name = "PreviousSyncKey",  OdbcType = OdbcType.BigInt };
        /// <summary>
        /// DeviceId is declared Int here, unlike the NVarChar-free VarChar DeviceId of
        /// EasDeviceInformation, and it carries the integer the callers pass in.
        /// </summary>
        private static string TableName = "EasSyncKeys";

        #endregion

        #region constructors

        /// <summary>
        /// Constructor for sql provider implementation.
        /// </summary>
        /// <param name="Source">the provider setting used for the sql provider.</param>
        public EasSqlSyncKeyProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }

        #endregion

        public WgsSqlProviderSource Source { get; set; }

        /// <summary>
        /// Insert a new data item.
        /// </summary>
        /// <param name="item">the item to insert.</param>
        public override void Add(EasSyncKey item)
        {
            QueryHelperInsert helper = new QueryHelperInsert(Source, TableName);
            helper.AddParam(DeviceId, item.DeviceId);
            helper.AddParam(ItemUid, item.ItemId);
            helper.AddParam(SyncKey, item.SyncKey);
            helper.AddParam(PreviousSyncKey, item.PreviousSyncKey);

            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            using (var Cmd = helper.GetCommand()) // Create a command that will use that connection
            {
                Cmd.Connection = Cnxn.Item; // Set the connection on the command
                Cmd.ExecuteNonQuery(); // Execute the command
            }
        }

        /// <summary>
        /// Delete all items for the specified device identified by its Id.
        /// </summary>
        public override void DeleteAllKeys(int deviceId)
        {
            // Removes every sync key row of the device, whatever its ItemId.
            QueryHelperDelete helper = new QueryHelperDelete(Source, TableName);
            helper.AddWhereParam(DeviceId, deviceId);

            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            using (var Cmd = helper.GetCommand()) // Create a command that will use that connection
            {
                Cmd.Connection = Cnxn.Item; // Set the connection on the command
                Cmd.ExecuteNonQuery(); // Execute the command
            }

        }

        public override void Delete(EasSyncKey item)
        {

            // Rows are identified by the DeviceId and ItemId pair. Every row with that pair is
            // removed.
            QueryHelperDelete helper = new QueryHelperDelete(Source, TableName);
            helper.AddWhereParam(DeviceId, item.DeviceId);
            helper.AddWhereParam(ItemUid, item.ItemId);
            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            using (var Cmd = helper.GetCommand()) // Create a command that will use that connection
            {
                Cmd.Connection = Cnxn.Item; // Set the connection on the command
                Cmd.ExecuteNonQuery(); // Execute the command
            }
        }

        /// <summary>
        /// Update the sync keys of the item identified with deviceId and ItemId.
        /// </summary>
        /// <param name="item">the item to update.</param>
        public override void Update(EasSyncKey item)
        {
            // The WHERE conditions are added first here, but GetCommand still binds the SET values
            // before the WHERE values.
            QueryHelperUpdate helper = new QueryHelperUpdate(Source, TableName);
            helper.AddWhereParam(DeviceId, item.DeviceId);
            helper.AddWhereParam(ItemUid, item.ItemId);
            

            helper.AddParam(SyncKey, item.SyncKey);
            helper.AddParam(PreviousSyncKey, item.PreviousSyncKey);


            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            using (var Cmd = helper.GetCommand()) // Create a command that will use that connection
            {
                Cmd.Connection = Cnxn.Item; // Set the connection on the command
                Cmd.ExecuteNonQuery(); // Execute the command
            }
        }

        /// <summary>
        /// Retrieve the sync keys of the item identified by its device and ItemId.
        /// </summary>
        public override void GetItem(ref EasSyncKey item)
        {
            // Build a query that obtains the desired fields and filters
            QueryHelperReader helper = new QueryHelperReader(Source, TableName);
            // Reads the first row for the DeviceId and ItemId pair and writes both keys into the
            // item passed in.
            helper.AddWhereParam(DeviceId, item.DeviceId);
            helper.AddWhereParam(ItemUid, item.ItemId);

            helper.AddParam(SyncKey);
            helper.AddParam(PreviousSyncKey);

            using (var cnxn = Source.Connections.AcquireDisposable())
            using (var cmd = helper.GetCommand())
            {
                cmd.Connection = cnxn.Item; // Set the connection on the command
                using (var dr = cmd.ExecuteReader()) // Create a reader that reads rows
                {
                    if (dr.Read()) // Move to the first record
                    {
                        // Ordinal 0 is SyncKey and ordinal 1 is PreviousSyncKey, following the
                        // AddParam order above.
                        item.SyncKey = dr.GetInt64(0);
                        item.PreviousSyncKey = dr.GetInt64(1);
                    }
                    else
                        throw new ArgumentException("SyncKey for Device '" + item.DeviceId + "' and ItemId '" + item.ItemId + "' was not found");
                }
            }
        }

        /// <summary>
        /// Determines whether the item for the specified device and ItemId is still in the database.
        /// </summary>
        public override bool Exists(EasSyncKey item)
        {
            // Build a query that obtains the desired fields and filters
            QueryHelperReader helper = new QueryHelperReader(Source, TableName);
            helper.AddWhereParam(DeviceId, item.DeviceId);
            helper.AddWhereParam(ItemUid, item.ItemId);
            // SyncKey is selected only so the column list is not empty. Only the presence of a row
            // is tested.
            helper.AddParam(SyncKey);

            using (var cnxn = Source.Connections.AcquireDisposable())
            using (var cmd = helper.GetCommand())
            {
                cmd.Connection = cnxn.Item; // Set the connection on the command
                using (var dr = cmd.ExecuteReader()) // Create a reader that reads rows
                {
                    if (dr.Read()) // Move to the first record
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Not supported. Use the methods taking the device and ItemId.
        /// </summary>
        public override void Delete(int id)
        {
            // Rows have no single integer key. All access goes through the DeviceId and ItemId
            // pair.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported. Use GetItem by Device and ItemId.
        /// </summary>
        public override EasSyncKey GetItem(int id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported. Use GetItem by Device and ItemId.
        /// </summary>
        public override void GetItem(int id, EasSyncKey item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported. Use Exists by Device and ItemId.
        /// </summary>
        public override bool Exists(int id)
        {
            throw new NotImplementedException();
        }

    }
}
