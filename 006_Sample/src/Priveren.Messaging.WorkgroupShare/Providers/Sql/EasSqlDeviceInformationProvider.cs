/*
 * Stores, updates, deletes and reads device records in one table through the QueryHelper builders,
 * with a connection acquired from Source.Connections for each call. Each method names the columns
 * it touches through the static field descriptors, builds the statement, attaches the connection
 * and executes it inside using blocks that dispose the command and the connection handle. Reads
 * map columns by ordinal, so the order of the AddParam calls decides which reader index each
 * property comes from. Records are addressed either by the numeric Id or by the pair DeviceId and
 * OwnerId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// This is a sample implementation for the ODBC based provider.
    /// It does not contain any sophisticated error handling.
    /// 
    /// This providers uses SQL databases for storing WGS data.
    /// The database layout and driver for accessing a database
    /// might to be customized in the configuration file. Please
    /// consult the product manual for details.
    /// </summary>
    public class EasSqlDeviceInformationProvider : EasDeviceInformationProvider
    {
        #region Helper methods for retrieving information from the database

        /// <summary>
        /// Declaration of the database fields. The query helpers
        /// use these fields to build the SQL statements.
        /// </summary>
        private static QueryHelperField Id = new QueryHelperField() {Name = "Id", OdbcType = OdbcType.Int};
        /// <summary>
        /// Column descriptors shared by every call. Name is the column name written in brackets,
        /// and OdbcType is the parameter type.
        /// </summary>
        private static QueryHelperField DeviceId = new QueryHelperField() { Name = "DeviceId", OdbcType = OdbcType.VarChar };
        private static QueryHelperField Notes = new QueryHelperField() { Name = "Notes", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField OwnerId = new QueryHelperField() { Name = "OwnerId", OdbcType = OdbcType.Int };
        private static QueryHelperField EasProvisionPolicyId = new QueryHelperField() { Name = "EasProvisionPolicyId", OdbcType = OdbcType.BigInt };
        private static QueryHelperField RemoteWipeRequested = new QueryHelperField() { Name = "RemoteWipeRequested", OdbcType = OdbcType.Bit};
        private static QueryHelperField RemoteWipeCompleted = new QueryHelperField() { Name = "RemoteWipeCompleted", OdbcType = OdbcType.Bit};
        private static QueryHelperField Model = new QueryHelperField() { Name = "Model", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField IMEI = new QueryHelperField() { Name = "IMEI", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField FriendlyName = new QueryHelperField() { Name = "FriendlyName", OdbcType = OdbcType.NVarChar};
        private static QueryHelperField OS = new QueryHelperField() { Name = "OS", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField OSLanguage = new QueryHelperField() { Name = "OSLanguage", OdbcType = OdbcType.NVarChar};
        private static QueryHelperField PhoneNumber = new QueryHelperField() { Name = "PhoneNumber", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField MobileOperator = new QueryHelperField() { Name = "MobileOperator", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField UserAgent = new QueryHelperField() { Name = "UserAgent", OdbcType = OdbcType.NVarChar };
        private static QueryHelperField DevicePassword = new QueryHelperField() { Name = "DevicePassword", OdbcType = OdbcType.NVarChar };
        /// <summary>
        /// Target table for every statement this provider builds.
        /// </summary>
        private static string TableName = "EasDeviceInformation";
        #endregion

        #region constructors

        /// <summary>
        /// Constructor for sql provider implementation.
        /// </summary>
        /// <param name="Source">the provider setting used for the sql provider.</param>
        public EasSqlDeviceInformationProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }
        #endregion

        /// <summary>
        /// Supplies the connections and the parameter helpers that the query builders call.
        /// </summary>
        public WgsSqlProviderSource Source { get; set; }

        /// <summary>
        /// add a EAS device information
        /// </summary>
        public override void Add(EasDeviceInformation deviceInfo)
        {
            // The Output clause makes the INSERT return the generated Id, which ExecuteScalar
            // reads below. Id itself is not in the column list.
            QueryHelperInsert commandHelper = new QueryHelperInsert(Source, TableName, "Output INSERTED.Id");
            commandHelper.AddParam(DeviceId, deviceInfo.DeviceId);
            commandHelper.AddParam(Notes, deviceInfo.Notes);
            commandHelper.AddParam(OwnerId, deviceInfo.OwnerId);
            // Nullable values are unwrapped, so the parameter receives the plain value, or null
            // when it is unset.
            if (deviceInfo.EasProvisionPolicyId != null)
                commandHelper.AddParam(EasProvisionPolicyId, deviceInfo.EasProvisionPolicyId.Value);
            else
                commandHelper.AddParam(EasProvisionPolicyId, null);
            // RemoteWipeRequested is written here, but RemoteWipeCompleted is not part of the
            // insert, so that value on deviceInfo is not stored by Add.
            if (deviceInfo.RemoteWipeRequested != null)
                commandHelper.AddParam(RemoteWipeRequested, deviceInfo.RemoteWipeRequested.Value);
            else
                commandHelper.AddParam(RemoteWipeRequested, null);
            commandHelper.AddParam(Model, deviceInfo.Model);
            commandHelper.AddParam(IMEI, deviceInfo.IMEI);
            commandHelper.AddParam(FriendlyName, deviceInfo.FriendlyName);
            commandHelper.AddParam(OS, deviceInfo.OS);
            commandHelper.AddParam(OSLanguage, deviceInfo.OSLanguage);
            commandHelper.AddParam(PhoneNumber, deviceInfo.PhoneNumber);
            commandHelper.AddParam(MobileOperator, deviceInfo.MobileOperator);
            commandHelper.AddParam(UserAgent, deviceInfo.UserAgent);
            commandHelper.AddParam(DevicePassword, deviceInfo.DevicePassword);

            // The command gets its connection only after both exist. Both are disposed when the
            // block ends.
            using (var Cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = commandHelper.GetCommand())
            {
                
             Cmd.Connection = Cnxn.Item;
                // The returned Id is cast to int and written back, so the caller's object carries
                // its new key.
                deviceInfo.Id = (int) Cmd.ExecuteScalar();
                
            }

        }

        /// <summary>
        /// update a EAS device information .
        /// </summary>
        public override void Update(EasDeviceInformation deviceInfo)
        {
            // Rows are matched by DeviceId and OwnerId, not by Id, so deviceInfo.Id is ignored.
            // These two columns are conditions only and are never changed by the update.
            QueryHelperUpdate commandHelper = new QueryHelperUpdate(Source, TableName);
            commandHelper.AddWhereParam(DeviceId, deviceInfo.DeviceId);
            commandHelper.AddWhereParam(OwnerId, deviceInfo.OwnerId);

            // Adding conditions before SET fields is fine, because the builder keeps them in
            // separate lists. The 13 SET parameters take positions 0 to 12, and the two conditions
            // take 13 and 14.
            commandHelper.AddParam(Notes, deviceInfo.Notes);
            if (deviceInfo.EasProvisionPolicyId != null)
                commandHelper.AddParam(EasProvisionPolicyId, deviceInfo.EasProvisionPolicyId.Value);
            else
                commandHelper.AddParam(EasProvisionPolicyId, null);
            if (deviceInfo.RemoteWipeRequested != null)
                commandHelper.AddParam(RemoteWipeRequested, deviceInfo.RemoteWipeRequested.Value);
            else
                commandHelper.AddParam(RemoteWipeRequested, null);
            if (deviceInfo.RemoteWipeCompleted != null)
                commandHelper.AddParam(RemoteWipeCompleted, deviceInfo.RemoteWipeCompleted.Value);
            else
                commandHelper.AddParam(RemoteWipeCompleted, null);
            commandHelper.AddParam(Model, deviceInfo.Model);
            commandHelper.AddParam(IMEI, deviceInfo.IMEI);
            commandHelper.AddParam(FriendlyName, deviceInfo.FriendlyName);
            commandHelper.AddParam(OS, deviceInfo.OS);
            commandHelper.AddParam(OSLanguage, deviceInfo.OSLanguage);
            commandHelper.AddParam(PhoneNumber, deviceInfo.PhoneNumber);
            commandHelper.AddParam(MobileOperator, deviceInfo.MobileOperator);
            commandHelper.AddParam(UserAgent, deviceInfo.UserAgent);
            commandHelper.AddParam(DevicePassword, deviceInfo.DevicePassword);

            using (var Cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = commandHelper.GetCommand())
            {
                Cmd.Connection = Cnxn.Item;
                // When no row matches, nothing changes, and the affected-row count is not checked.
                Cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// delete the device information
        /// </summary>
        public override void Delete(EasDeviceInformation deviceInfo)
        {
            // Removes every row with this DeviceId and OwnerId pair. Id plays no part.
            QueryHelperDelete commandHelper = new QueryHelperDelete(Source, TableName);
            commandHelper.AddWhereParam(DeviceId, deviceInfo.DeviceId);
            commandHelper.AddWhereParam(OwnerId, deviceInfo.OwnerId);

            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            {
                using (var Cmd = commandHelper.GetCommand()) // Create a command that will use that connection
                {

                    Cmd.Connection = Cnxn.Item;
                    Cmd.ExecuteNonQuery(); // Execute the command
                }        
            }
        }

        /// <summary>
        /// delete the device information. By using the key provided.
        /// </summary>
        public override void Delete(int id)
        {
            QueryHelperDelete helper = new QueryHelperDelete(Source, TableName);
            // Matches on the numeric Id. A missing Id leaves the table unchanged and raises no
            // error here.
            helper.AddWhereParam(Id, id);

            using (var Cnxn = Source.Connections.AcquireDisposable()) // Acquire a connection
            using (var Cmd = helper.GetCommand())
            {
                Cmd.Connection = Cnxn.Item;
                Cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Determines whether  device information exists for the specified id.
        /// </summary>
        public override bool Exists(int id)
        {
            QueryHelperReader queryHelper = new QueryHelperReader(Source, TableName);
            queryHelper.AddWhereParam(Id, id);
            // The column value itself is unused; only whether a row comes back matters.
            queryHelper.AddParam(DeviceId); // Need a valid field or -> SELECT FROM table 

            using (var Cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = queryHelper.GetCommand())
            {
                Cmd.Connection = Cnxn.Item; // Set the connection on the command
                using (var Dr = Cmd.ExecuteReader()) // Create a reader that reads rows
                {
                    // Returning inside the using blocks still disposes the reader, the command and
                    // the connection.
                    if (Dr.Read()) // Move to the first record
                        return true;
                }
            }
            return false;
        }



        /// <summary>
        /// returns a EAS device information
        /// </summary>
        public override EasDeviceInformation GetItem(int id)
        {
            // Fills a fresh object through the overload below, so a missing record surfaces as
            // that overload's IndexOutOfRangeException.
            EasDeviceInformation deviceInfo = new EasDeviceInformation();
            GetItem(id, deviceInfo);
            return deviceInfo;
        }

        /// <summary>
        /// retrieve a EAS device information
        /// </summary>
        public override void GetItem(int id, EasDeviceInformation deviceInfo)
        {
            // Id is a condition but is not selected, because it is copied from the argument. The
            // selected columns start with DeviceId at ordinal 0.
            QueryHelperReader queryHelper = new QueryHelperReader(Source, TableName);
            queryHelper.AddWhereParam(Id, id);
            queryHelper.AddParam(DeviceId);
            queryHelper.AddParam(Notes);
            queryHelper.AddParam(OwnerId); 
            queryHelper.AddParam(EasProvisionPolicyId);
            queryHelper.AddParam(RemoteWipeRequested);
            queryHelper.AddParam(RemoteWipeCompleted);
            queryHelper.AddParam(Model);
            queryHelper.AddParam(IMEI);
            queryHelper.AddParam(FriendlyName);
            queryHelper.AddParam(OS);
            queryHelper.AddParam(OSLanguage);
            queryHelper.AddParam(PhoneNumber);
            queryHelper.AddParam(MobileOperator);
            queryHelper.AddParam(UserAgent);
            queryHelper.AddParam(DevicePassword);

        

            using (var cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = queryHelper.GetCommand())
            {
                Cmd.Connection = cnxn.Item;
                using (var Dr = Cmd.ExecuteReader())
                {
                    // Only the first row is read; any further matches are ignored.
                    if (!Dr.Read())
                        throw new IndexOutOfRangeException("Device with Id " + id + " not found");

                    // count walks the ordinals in the same order as the AddParam calls above, so
                    // adding or moving a column needs the same change in both places.
                    int count = 0;
                    deviceInfo.Id = id;
                    // DeviceId, Notes and OwnerId use the plain getters, while the later text
                    // columns go through GetStringWithDBNullAsNull.
                    deviceInfo.DeviceId = Dr.GetString(count++);
                    deviceInfo.Notes = Dr.GetString(count++);
                    deviceInfo.OwnerId = Dr.GetInt32(count++);
                    deviceInfo.EasProvisionPolicyId = Dr.GetNullableUInt32(count++);
                    deviceInfo.RemoteWipeRequested = Dr.GetNullableBoolean(count++);
                    deviceInfo.RemoteWipeCompleted = Dr.GetNullableBoolean(count++);
                    deviceInfo.Model = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.IMEI = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.FriendlyName = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.OS = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.OSLanguage = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.PhoneNumber = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.MobileOperator = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.UserAgent = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.DevicePassword = Dr.GetStringWithDBNullAsNull(count++);
                }
            }
        }

        /// <summary>
        /// returnd a EAS device information
        /// </summary>
        public override EasDeviceInformation GetItem(string deviceId, int owner)
        {
            // Looks up a record by the same DeviceId and OwnerId pair that Update and Delete use.
            QueryHelperReader queryHelper = new QueryHelperReader(Source, TableName);
            queryHelper.AddWhereParam(DeviceId, deviceId);
            queryHelper.AddWhereParam(OwnerId, owner);

            // Id is selected here at ordinal 0, so every later column sits one ordinal higher than
            // in GetItem(int, ...): DeviceId is at 1 and DevicePassword at 15.
            queryHelper.AddParam(Id);
            queryHelper.AddParam(DeviceId);
            queryHelper.AddParam(Notes);
            queryHelper.AddParam(OwnerId);
            queryHelper.AddParam(EasProvisionPolicyId);
            queryHelper.AddParam(RemoteWipeRequested);
            queryHelper.AddParam(RemoteWipeCompleted);
            queryHelper.AddParam(Model);
            queryHelper.AddParam(IMEI);
            queryHelper.AddParam(FriendlyName);
            queryHelper.AddParam(OS);
            queryHelper.AddParam(OSLanguage);
            queryHelper.AddParam(PhoneNumber);
            queryHelper.AddParam(MobileOperator);
            queryHelper.AddParam(UserAgent);
            queryHelper.AddParam(DevicePassword);


            EasDeviceInformation deviceInfo = new EasDeviceInformation();
            using (var cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = queryHelper.GetCommand())
            {
                Cmd.Connection = cnxn.Item;
                using (var Dr = Cmd.ExecuteReader())
                {
                    // Throws the same exception type as the Id lookup when no row matches.
                    if (!Dr.Read())
                        throw new IndexOutOfRangeException("Device with deviceId '" + deviceId + "' and Owner with id " + owner + " not found");

                    int count = 0;
                    deviceInfo.Id = Dr.GetInt32(count++);
                    deviceInfo.DeviceId = Dr.GetString(count++);
                    deviceInfo.Notes = Dr.GetString(count++);
                    deviceInfo.OwnerId = Dr.GetInt32(count++);
                    deviceInfo.EasProvisionPolicyId = Dr.GetNullableUInt32(count++);
                    deviceInfo.RemoteWipeRequested = Dr.GetNullableBoolean(count++);
                    deviceInfo.RemoteWipeCompleted = Dr.GetNullableBoolean(count++);
                    deviceInfo.Model = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.IMEI = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.FriendlyName = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.OS = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.OSLanguage = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.PhoneNumber = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.MobileOperator = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.UserAgent = Dr.GetStringWithDBNullAsNull(count++);
                    deviceInfo.DevicePassword = Dr.GetStringWithDBNullAsNull(count++);
                }
            }

            return deviceInfo;
        }

        /// <summary>
        /// Returns the Ids of all rows for owner in reader order, or an empty list when there are
        /// none.
        /// </summary>
        private List<int> getIdsForOwner(int owner)
        {
            List<int> retval = new List<int>();
            QueryHelperReader queryHelper = new QueryHelperReader(Source, TableName);
            queryHelper.AddWhereParam(OwnerId, owner);
            queryHelper.AddParam(Id);


            using (var cnxn = Source.Connections.AcquireDisposable())
            using (var Cmd = queryHelper.GetCommand())
            {
                Cmd.Connection = cnxn.Item;
                using (var Dr = Cmd.ExecuteReader())
                {
                    // The reader is fully consumed and closed before GetItems queries each Id.
                    while (Dr.Read())
                    {
                        retval.Add(Dr.GetInt32(0));
                    }
                }
            }

            return retval;


        }

        /// <summary>
        /// List all the device information items of the owner
        /// </summary>
        public override List<EasDeviceInformation> GetItems(int owner)
        {
            List<EasDeviceInformation> devices = new List<EasDeviceInformation>();
            // Runs one query for the Ids, then one GetItem per Id, each on its own connection; 3
            // devices therefore take 4 queries. If a row is removed between the two steps, GetItem
            // throws IndexOutOfRangeException.
            List<int> Ids = getIdsForOwner(owner);

            foreach (int id in Ids)
            {
                devices.Add(GetItem(id));   // Slow implementation!
            }
            return devices;
        }
    }
}
