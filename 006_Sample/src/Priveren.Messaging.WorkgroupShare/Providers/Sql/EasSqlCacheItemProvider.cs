/*
 * Stores cache item rows in the EasCacheItem table over ODBC, each row keyed by device id, item
 * type and folder id. Every operation describes its statement with a QueryHelper built from the
 * static field descriptors, leases a connection from Source.Connections for the length of one
 * command, binds it to the command and runs it. GetItem throws ArgumentException when no row
 * matches, and Exists turns exactly that exception into false, so the two must keep agreeing on
 * the exception type.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// ODBC SQL based cache item provider implementation.
    /// </summary>
    public class EasSqlCacheItemProvider : EasCacheItemProvider
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EasSqlCacheItemProvider"/> class.
        /// </summary>
        /// <param name="Source">The source.</param>
        public EasSqlCacheItemProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }
        #endregion

        #region Default
        public WgsSqlProviderSource Source { get; set; }

        /// <summary>
        /// Retrieves the cache item of the specified device, type and folder.
        /// </summary>
        public override EasCacheItem GetItem(int deviceId, EasCacheItemType type, Guid folderId)
        {
            // The where fields filter the rows; the select fields are added in the order Id,
            // Value, which fixes reader ordinals 0 and 1 below.
            QueryHelperReader query = new QueryHelperReader(Source, TableName);

            // Where
            query.AddWhereParam(DeviceId, deviceId);
            query.AddWhereParam(ItemType, (int)type);
            query.AddWhereParam(FolderId, folderId);

            // Select
            query.AddParam(Id);
            query.AddParam(Value);

            // The lease is disposed when the block ends, after the reader and the command have
            // been disposed.
            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read; when several rows share the three keys, the
                        // rest are ignored.
                        if (!reader.Read())
                            throw new ArgumentException("Cache item " + type + " for Device '" + deviceId + "' and FolderId '" + folderId + "' was not found");

                        // The key values are copied from the arguments rather than read back,
                        // since the where clause already matched them.
                        return new EasCacheItem
                        {
                            Id = reader.GetInt32(0),
                            DeviceId = deviceId,
                            ItemType = type,
                            FolderId = folderId,
                            Value = reader.GetStringWithDBNullAsNull(1),
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Lists all cache items of the specified device.
        /// </summary>
        public override List<EasCacheItem> GetAll(int deviceId)
        {
            List<EasCacheItem> items = new List<EasCacheItem>();

            QueryHelperReader query = new QueryHelperReader(Source, TableName);

            // Where
            query.AddWhereParam(DeviceId, deviceId);

            // Select
            query.AddParam(Id);
            query.AddParam(ItemType);
            query.AddParam(FolderId);
            query.AddParam(Value);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The counter follows the select order Id, ItemType, FolderId, Value,
                            // so adding or reordering a select field means changing these reads
                            // too.
                            int n = 0;

                            // ItemType is cast from the stored int without a range check, so a
                            // number outside EasCacheItemType stays as that number.
                            items.Add(new EasCacheItem
                            {
                                Id = reader.GetInt32(n++),
                                DeviceId = deviceId,
                                ItemType = (EasCacheItemType)reader.GetInt32(n++),
                                FolderId = reader.GetGuid(n++),
                                Value = reader.GetStringWithDBNullAsNull(n++),
                            });
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Determines whether the cache item of the specified device, type and folder is in the database.
        /// </summary>
        public override bool Exists(int deviceId, EasCacheItemType type, Guid folderId)
        {
            // Any other exception from the query, such as an ODBC error, is not caught and reaches
            // the caller.
            try
            {
                GetItem(deviceId, type, folderId);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
        /// <summary>
        /// The row is inserted without checking Exists first.
        /// </summary>
        public override void Add(EasCacheItem item)
        {
            QueryHelperInsert query = new QueryHelperInsert(Source, TableName);

            query.AddParam(DeviceId, item.DeviceId);
            query.AddParam(ItemType, (int)item.ItemType);
            query.AddParam(FolderId, item.FolderId);
            query.AddParam(Value, item.Value);

            execute(query);
        }
        /// <summary>
        /// Every row matching device, type and folder is deleted; Value plays no part in the match.
        /// </summary>
        public override void Delete(EasCacheItem item)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemType, (int)item.ItemType);
            query.AddWhereParam(FolderId, item.FolderId);

            execute(query);
        }
        /// <summary>
        /// Only Value is written; the three key fields select the rows to change.
        /// </summary>
        public override void Update(EasCacheItem item)
        {
            QueryHelperUpdate query = new QueryHelperUpdate(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemType, (int)item.ItemType);
            query.AddWhereParam(FolderId, item.FolderId);

            query.AddParam(Value, item.Value);

            execute(query);
        }

        /// <summary>
        /// Shared by Add, Delete and Update: runs a non-query statement on a leased connection.
        /// </summary>
        private void execute(QueryHelper query)
        {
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

        #region Fields
        /// <summary>
        /// Column descriptors shared by all instances: Name is the column name and OdbcType the
        /// type used when binding it.
        /// </summary>
        private static QueryHelperField Id = new QueryHelperField
        {
            Name = "Id",
            OdbcType = OdbcType.Int
        };
        private static QueryHelperField DeviceId = new QueryHelperField
        {
            Name = "DeviceId",
            OdbcType = OdbcType.Int
        };
        private static QueryHelperField ItemType = new QueryHelperField
        {
            Name = "ItemType",
            OdbcType = OdbcType.Int
        };
        /// <summary>
        /// UniqueIdentifier matches the Guid values passed for folder ids.
        /// </summary>
        private static QueryHelperField FolderId = new QueryHelperField
        {
            Name = "FolderId",
            OdbcType = OdbcType.UniqueIdentifier
        };
        private static QueryHelperField Value = new QueryHelperField
        {
            Name = "Value",
            OdbcType = OdbcType.NVarChar
        };

        private static string TableName = "EasCacheItem";

        #endregion
    }
}
