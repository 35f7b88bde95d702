/*
 * Stores the folders known to each device as rows of the EasFolderSync table over ODBC, each keyed
 * by device id and folder ItemUid. Reads and writes follow one pattern: a QueryHelper built from
 * the static field descriptors, a connection leased from Source.Connections for one command, and
 * execution on that connection. The members inherited with a plain int id are not supported and
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// ODBC SQL based folder sync provider implementation.
    /// </summary>
    public class EasSqlFolderSyncProvider : EasFolderSyncProvider
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EasSqlFolderSyncProvider"/> class.
        /// </summary>
        /// <param name="Source">The source.</param>
        public EasSqlFolderSyncProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }
        #endregion

        #region Default
        public WgsSqlProviderSource Source { get; set; }

        /// <summary>
        /// Lists the folders known to the specified device.
        /// </summary>
        public override List<EasFolderSync> GetItems(int deviceId)
        {
            List<EasFolderSync> items = new List<EasFolderSync>();

            // Select fields are added in the order ItemUid, ParentUid, FolderName, which the
            // reader counter below relies on.
            QueryHelperReader query = new QueryHelperReader(Source, TableName);

            // Where
            query.AddWhereParam(DeviceId, deviceId);

            // Select
            query.AddParam(ItemUid);
            query.AddParam(ParentUid);
            query.AddParam(FolderName);

            using (var lease = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = query.GetCommand())
                {
                    command.Connection = lease.Item;

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The counter walks the select order; DeviceId is copied from the
                            // argument since it is only used in the where clause.
                            int n = 0;

                            // ItemUid and ParentUid are read with GetGuid without a null check, so
                            // a database null there makes the read throw, while a null FolderName
                            // becomes null.
                            items.Add(new EasFolderSync
                            {
                                DeviceId = deviceId,
                                ItemUid = reader.GetGuid(n++),
                                ParentUid = reader.GetGuid(n++),
                                FolderName = reader.GetStringWithDBNullAsNull(n++),
                            });
                        }
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// The row is inserted without checking for an existing row with the same device and
        /// ItemUid.
        /// </summary>
        public override void Add(EasFolderSync item)
        {
            QueryHelperInsert query = new QueryHelperInsert(Source, TableName);

            query.AddParam(DeviceId, item.DeviceId);
            query.AddParam(ItemUid, item.ItemUid);
            query.AddParam(ParentUid, item.ParentUid);
            query.AddParam(FolderName, item.FolderName);

            execute(query);
        }
        /// <summary>
        /// Rows are matched by device and ItemUid only, so parent and name play no part in which
        /// rows are removed.
        /// </summary>
        public override void Delete(EasFolderSync item)
        {
            QueryHelperDelete query = new QueryHelperDelete(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemUid, item.ItemUid);

            execute(query);
        }
        /// <summary>
        /// ParentUid and FolderName are both overwritten, so a move and a rename are written by the
        /// same call.
        /// </summary>
        public override void Update(EasFolderSync item)
        {
            QueryHelperUpdate query = new QueryHelperUpdate(Source, TableName);

            query.AddWhereParam(DeviceId, item.DeviceId);
            query.AddWhereParam(ItemUid, item.ItemUid);

            query.AddParam(ParentUid, item.ParentUid);
            query.AddParam(FolderName, item.FolderName);

            execute(query);
        }

        /// <summary>
        /// Runs a non-query statement on a leased connection for Add, Delete and Update.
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

        #region Deprecated
        /// <summary>
        /// These id-based members each throw NotSupportedException; rows here are addressed by
        /// device id and ItemUid instead.
        /// </summary>
        public override void Delete(int id)
        {
            throw new NotSupportedException();
        }
        public override bool Exists(int id)
        {
            throw new NotSupportedException();
        }
        public override EasFolderSync GetItem(int id)
        {
            throw new NotSupportedException();
        }
        public override void GetItem(int id, EasFolderSync item)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Column descriptors shared by all instances, giving each column's name and the ODBC type
        /// used to bind it.
        /// </summary>
        private static QueryHelperField DeviceId = new QueryHelperField
        {
            Name = "DeviceId",
            OdbcType = OdbcType.Int
        };
        private static QueryHelperField ItemUid = new QueryHelperField
        {
            Name = "ItemUid",
            OdbcType = OdbcType.UniqueIdentifier
        };
        private static QueryHelperField ParentUid = new QueryHelperField
        {
            Name = "ParentUid",
            OdbcType = OdbcType.UniqueIdentifier
        };
        private static QueryHelperField FolderName = new QueryHelperField
        {
            Name = "FolderName",
            OdbcType = OdbcType.NVarChar
        };

        private static string TableName = "EasFolderSync";

        #endregion
    }
}
