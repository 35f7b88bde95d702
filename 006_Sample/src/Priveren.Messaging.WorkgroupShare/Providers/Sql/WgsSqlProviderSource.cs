using System;
using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// Represents an object that provides a source of data which requires an open according to ADO.
    /// </summary>
    public class WgsSqlProviderSource : WgsProviderSource
    {
        private string connectionString;

        /// <summary>
        /// New pooled connections are opened at once, so an unreachable data source fails here
        /// rather than at first use.
        /// </summary>
        private void OnCreate(ref OdbcConnection connection)
        {
            connection.ConnectionString = connectionString;
            connection.Open();
        }

        /// <summary>
        /// Close runs before Dispose so the connection is shut down even if disposal alone leaves
        /// it open.
        /// </summary>
        private void OnCleanup(ref OdbcConnection connection)
        {
            connection.Close();
            connection.Dispose();
        }

        /// <summary>
        /// Runs on each hand-out from the pool, so a caller always receives an open connection even
        /// if it was closed while pooled.
        /// </summary>
        private void OnAcquire(ref OdbcConnection connection)
        {
            // A pooled connection can come back with an empty connection string, and Open would
            // fail without it, so the stored one is reapplied first.
            if (String.IsNullOrEmpty(connection.ConnectionString))
            {
                connection.ConnectionString = connectionString; 
            }
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlProviderSource"/> class.
        /// </summary>
        /// <param name="connection"></param>
        public WgsSqlProviderSource(OdbcConnection connection)
        {
            // Only the connection string is kept; the passed connection is closed and the pool
            // opens its own connections from that string.
            connectionString = connection.ConnectionString;
            connection.Close();
            Connections = new ObjectPool<OdbcConnection>(5, 32000, 5, OnCreate, OnCleanup, OnAcquire);
        }

        internal ObjectPool<OdbcConnection> Connections { get; private set; }

        /// <summary>
        /// Gets the specified SQL provider.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T GetProvider<T>()
        {
            // Matching is on the exact type, so a subclass of a listed provider type falls through
            // to the exception below.
            if (typeof(T) == typeof(WgsAddressProvider))
            {
                return new WgsSqlAddressProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsAppointmentProvider))
            {
                return new WgsSqlAppointmentProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsContactProvider))
            {
                return new WgsSqlContactProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsEmailAddressProvider))
            {
                return new WgsSqlEmailAddressProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsRecipientProvider))
            {
                return new WgsSqlRecipientProvider(this) as T;
            }           
            if (typeof(T) == typeof(WgsFolderProvider))
            {
                return new WgsSqlFolderProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsJournalEntryProvider))
            {
                return new WgsSqlJournalEntryProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsNoteItemProvider))
            {
                return new WgsSqlNoteItemProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsNoteProvider))
            {
                return new WgsSqlNoteProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsPhoneNumberProvider))
            {
                return new WgsSqlPhoneNumberProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsRecurrenceExceptionProvider))
            {
                return new WgsSqlRecurrenceExceptionProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsRecurrenceProvider))
            {
                return new WgsSqlRecurrenceProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsTaskProvider))
            {
                return new WgsSqlTaskProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsUserProvider))
            {
                return new WgsSqlUserProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsGroupProvider))
            {
                return new WgsSqlGroupProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsGroupLinkProvider))
            {
                return new WgsSqlGroupLinkProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsAccessControlItemProvider))
            {
                return new WgsSqlAccessControlItemProvider(this) as T;
            }
            if (typeof(T) == typeof(WgsHostProvider))
            {
                return new WgsSqlHostProvider(this) as T;
            }
            if (typeof(T) == typeof(EasDeviceInformationProvider))
            {
                return new EasSqlDeviceInformationProvider(this) as T;
            }
            if (typeof(T) == typeof(EasProvisionPolicyProvider))
            {
                return new EasSqlProvisionPolicyProvider(this) as T;
            }
            if (typeof(T) == typeof(EasFolderSyncProvider))
            {
                return new EasSqlFolderSyncProvider(this) as T;
            }
            if (typeof(T) == typeof(EasSyncKeyProvider))
            {
                return new EasSqlSyncKeyProvider(this) as T;
            }
            if (typeof(T) == typeof(EasItemSyncProvider))
            {
                return new EasSqlItemSyncProvider(this) as T;
            }
            if (typeof(T) == typeof(EasCacheItemProvider))
            {
                return new EasSqlCacheItemProvider(this) as T;
            }
            // Any provider type not listed above is rejected rather than returned as null.
            throw new ArgumentException("Unknown WGS SQL provider type");
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Not implemented since the source already open at all creation times.
        /// </summary>
        public override void Open()
        {
        }

        /// <summary>
        /// Not implemented since the source cannot be meaningfully closed after creation in this version.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Sets the value of an optional SQL parameter in the specified command.
        /// </summary>
        public override void SetOptionalParameter<T>(OdbcCommand command, Int32 index, T value)
        {
            // if an object is null, it corresponds to null value in the DB, so set to DBNull.Value.
            if (value == null)
            {
                // The index must refer to a parameter already added, for example through
                // AddParameter, or the indexer throws.
                command.Parameters[index].Value = DBNull.Value;
                return;
            }

            // set the value of the parameter
            command.Parameters[index].Value = value;
        }

        /// <summary>
        /// Sets the value of a required SQL parameter in the specified command.
        /// </summary>
        public override void SetRequiredParameter<T>(OdbcCommand command, Int32 index, T value)
        {
            // The check runs before the parameter is touched, so on null the parameter keeps its
            // previous value. For a non-nullable value type T this branch is never taken.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // set the value of the parameter
            command.Parameters[index].Value = value;
        }

        /// <summary>
        /// Adds a SQL parameter to the specified command.
        /// </summary>
        public override void AddParameter(OdbcCommand command, String name, OdbcType type)
        {
            OdbcParameter p = new OdbcParameter(name, type);
            if (type == OdbcType.DateTime)
            {
                // Three fractional digits keep the milliseconds, for example 10:15:30.123 is sent
                // as is rather than truncated to 10:15:30. Other types keep the default scale.
                p.Scale = 3; // milliseconds
            }
            command.Parameters.Add(p);
        }

        /// <summary>
        /// Gets the WGS SQL Connection.
        /// </summary>
        /// <remarks>
        /// WGSx: This property is not supported.
        /// </remarks>
        /// <value></value>
        public override OdbcConnection Connection
        {
            get
            {
                // Both accessors always throw; connections are obtained through the Connections
                // pool instead.
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
}
