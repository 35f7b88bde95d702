/*
 * Reads and writes item sync records for a device and folder in one ODBC table, using query helper
 * objects. Each operation builds a select, insert, update or delete from the static field
 * descriptors at the bottom of the class. It then leases a connection from the source, attaches it
 * to the generated command and executes it, disposing the command and the lease afterward.
 * Timestamps are written as UTC DateTime values and read back with a zero offset. The id-based
 * members inherited from the base class throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    public class EasSqlItemSyncProvider : EasItemSyncProvider
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EasSqlItemSyncProvider"/> class.
        /// </summary>
        /// <param name="Source">The source.</param>
        public EasSqlItemSyncProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }
        #endregion

        #region Default
        /// <summary>
        /// Every query helper and connection lease in this class comes from this source, so
        /// replacing it affects every later call.
        /// </summary>
        public WgsSqlProviderSource Source { get; set; }
        public override List<EasItemSync> GetItems(int deviceId, Guid folderId)
		{
			// Stays empty, never null, when no rows match the device and folder.
			List<EasItemSync> items = new List<EasItemSync>();

			QueryHelperReader query = new QueryHelperReader(Source, TableName);

            // Where
            query.AddWhereParam(DeviceId, deviceId);
            query.AddWhereParam(FolderId, folderId);

			// Select
			query.AddParam(ItemId);
			query.AddParam(Timestamp);
			query.AddParam(EmailFlags);
			query.AddParam(SyncKey);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    // The helper's command carries no connection, so the leased one must be
                    // attached before executing; the lease is released when its using block ends.
                    command.Connection = lease.Item;

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Reset for each row and incremented per read, giving ItemId 0,
                            // Timestamp 1, EmailFlags 2 and SyncKey 3, the same order as the
                            // AddParam calls above.
                            int n = 0;

                            // DeviceId and FolderId are copied from the arguments rather than read
                            // from the row. The stored DateTime is given a zero offset, which
                            // treats it as UTC.
                            items.Add(new EasItemSync
                            {
                                DeviceId = deviceId,
                                FolderId = folderId,
                                ItemId = reader.GetGuid(n++),
                                TimeStamp = new DateTimeOffset(reader.GetDateTime(n++), TimeSpan.Zero),
                                EmailFlags = reader.GetInt32(n++),
                                SyncKey = reader.GetInt64(n++),
                            });
                        }
                    }
                }
            }

			return items;
		}
        public override void Add(EasItemSync item)
        {
            QueryHelperInsert query = new QueryHelperInsert(Source, TableName);

            query.AddParam(DeviceId, item.DeviceId);
            query.AddParam(ItemId, item.ItemId);
            query.AddParam(FolderId, item.FolderId);
            // Converted to UTC so that reading it back with a zero offset gives the same instant,
            // e.g. 10:00 at +02:00 is stored as 08:00.
            query.AddParam(Timestamp, item.TimeStamp.UtcDateTime);
            query.AddParam(EmailFlags, item.EmailFlags);
            query.AddParam(SyncKey, item.SyncKey);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Matches on device, item and folder together; the affected row count is ignored, so no
        /// error is raised here when nothing matches.
        /// </summary>
        public override void Delete(EasItemSync item)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemId, item.ItemId);
            query.AddWhereParam(FolderId, item.FolderId);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// The three ids only select the row; just the timestamp, email flags and sync key are
        /// overwritten.
        /// </summary>
        public override void Update(EasItemSync item)
        {
            QueryHelperUpdate query = new QueryHelperUpdate(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemId, item.ItemId);
            query.AddWhereParam(FolderId, item.FolderId);

            query.AddParam(Timestamp, item.TimeStamp.UtcDateTime);
            query.AddParam(EmailFlags, item.EmailFlags);
            query.AddParam(SyncKey, item.SyncKey);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Matches on device only, so records for every folder of that device are removed.
        /// </summary>
        public override void DeleteFolderSyncInfo(int deviceId)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, deviceId);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Removes all records for one folder of the device, whatever their sync key.
        /// </summary>
        public override void DeleteFolderSyncInfo(int deviceId, Guid folderId)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, deviceId);
            query.AddWhereParam(FolderId, folderId);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Removes records whose sync key is strictly greater than the given one; with syncKey 5,
        /// rows with keys 6 and 7 are deleted and 5 is kept.
        /// </summary>
        public override void DeleteFolderSyncInfoAfterSyncKey(int deviceId, Guid folderId, long syncKey)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, deviceId);
            query.AddWhereParam(FolderId, folderId);
            query.AddWhereParam(SyncKey, syncKey, ">");

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Deprecated
        /// <summary>
        /// Records here are looked up by device, folder and item id, so these integer-id members
        /// throw NotSupportedException.
        /// </summary>
        public override void Delete(int id)
        {
            throw new NotSupportedException();
        }
        public override bool Exists(int id)
        {
            throw new NotSupportedException();
        }
        public override EasItemSync GetItem(int id)
        {
            throw new NotSupportedException();
        }
        public override void GetItem(int id, EasItemSync item)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Shared column descriptors; the helpers take the column name and ODBC parameter type from
        /// each one when they build parameters and conditions.
        /// </summary>
        private static QueryHelperField DeviceId = new QueryHelperField
        {
            Name = "DeviceId",
            OdbcType = OdbcType.Int
        };
        private static QueryHelperField ItemId = new QueryHelperField
        {
            Name = "ItemId",
            OdbcType = OdbcType.UniqueIdentifier
        };
        private static QueryHelperField FolderId = new QueryHelperField
        {
            Name = "FolderId",
            OdbcType = OdbcType.UniqueIdentifier
        };
        /// <summary>
        /// The DateTime type matches the UTC DateTime written in Add and Update and read with
        /// GetDateTime.
        /// </summary>
        private static QueryHelperField Timestamp = new QueryHelperField
        {
            Name = "Timestamp",
            OdbcType = OdbcType.DateTime
        };
        private static QueryHelperField EmailFlags = new QueryHelperField
        {
            Name = "EmailFlags",
            OdbcType = OdbcType.Int
        };
        /// <summary>
        /// BigInt matches the long SyncKey, read with GetInt64 and compared with "&gt;" in
        /// DeleteFolderSyncInfoAfterSyncKey.
        /// </summary>
        private static QueryHelperField SyncKey = new QueryHelperField
        {
            Name = "SyncKey",
            OdbcType = OdbcType.BigInt
        };

        /// <summary>
        /// Every query in this class targets this single table.
        /// </summary>
        private static string TableName = "EasItemSync";

        #endregion
    }
}
