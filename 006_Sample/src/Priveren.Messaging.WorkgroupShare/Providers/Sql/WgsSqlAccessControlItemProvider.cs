/*
 * Stores access control items as rows of an ACL table over ODBC. Each public operation builds a
 * new parameterized command, takes a pooled connection from Source for that one statement, and
 * binds the item's fields by the positions in the private enums. Add inserts the row and then
 * reads its ID back with a second query on another pooled connection. Update hands an item whose
 * Id is 0 to Add. Source must be set before any call, because every method reaches
 * Source.Connections and the parameterless constructor leaves it null.
 */
using System;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    public class WgsSqlAccessControlItemProvider : WgsAccessControlItemProvider
    {
        /// <summary>
        /// Column ordinals of the select list in createGetItemCommand; readAccessControlItem reads
        /// by these numbers, so they must follow that column order.
        /// </summary>
        private enum AccessControlItemField : int { Id = 0, Src, SrcType, Dst, DstType, AccessLevel };

        /// <summary>
        /// ODBC binds ? markers by position, not by name, so each of these enums must list its
        /// parameters in the order the matching create method adds them.
        /// </summary>
        private enum AddParameters : int { Src = 0, SrcType, Dst, DstType, AccessLevel };
        private enum UpdateParameters : int { Src = 0, SrcType, Dst, DstType, AccessLevel, Id };
        private enum DeleteParameters : int { Id = 0 };
        private enum ExistsParameters : int { Id = 0 };
        private enum GetItemParameters : int { Id = 0 };
        /// <summary>
        /// Every column appears twice because each ? marker in the lookup text takes its own
        /// parameter: one feeds the equality test and one feeds the is-null test.
        /// </summary>
        private enum GetIdParameters : int { Src = 0, SrcCheck, SrcType, SrcTypeCheck, Dst, DstCheck, DstType, DstTypeCheck };

        WgsSqlProviderSource source;

        /// <summary>
        /// Constructs a new instance of WgsSqlAccessControlItemProvider.
        /// </summary>
        public WgsSqlAccessControlItemProvider()
            : base()
        {
        }

        /// <summary>
        /// Constructs a new instance of WgsSqlAccessControlItemProvider using the given source.
        /// </summary>
        /// <param name="accessSource">
        /// The provider source to use.
        /// </param>
        public WgsSqlAccessControlItemProvider(WgsSqlProviderSource accessSource)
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
        public override void Add(WgsAccessControlItem item)
        {
            OdbcCommand command = createAddCommand();
            // Disposing the acquisition hands the connection back to the pool, and it does so even
            // when ExecuteNonQuery throws.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;

                // Every column goes through SetOptionalParameter because these fields may hold
                // null, as readAccessControlItem shows when it reads them with GetNullableInt32.
                Source.SetOptionalParameter(command, (Int32)AddParameters.Src, item.ShareRecipient);
                Source.SetOptionalParameter(command, (Int32)AddParameters.SrcType, item.ShareRecipientType);
                Source.SetOptionalParameter(command, (Int32)AddParameters.Dst, item.Share);
                Source.SetOptionalParameter(command, (Int32)AddParameters.DstType, item.ShareType);
                Source.SetOptionalParameter(command, (Int32)AddParameters.AccessLevel, item.AccessLevel);
                command.ExecuteNonQuery();
            }

            // Some (ODBC) drivers will not report the identifier correctly on execute, so we re-fetch
            OdbcCommand idCommand = createGetIdCommand();
            // The insert has already run at this point, so if the lookup fails the row stays
            // stored while item.Id keeps its old value.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                idCommand.Connection = connection.Item;

                // For example, ShareRecipient 5 with a null ShareRecipientType binds 5 to Src and
                // SrcCheck and null to SrcType and SrcTypeCheck, so the query matches rows with
                // Src 5 and a null SrcType.
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.Src, item.ShareRecipient);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.SrcCheck, item.ShareRecipient);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.SrcType, item.ShareRecipientType);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.SrcTypeCheck, item.ShareRecipientType);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.Dst, item.Share);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.DstCheck, item.Share);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.DstType, item.ShareType);
                Source.SetOptionalParameter(idCommand, (Int32)GetIdParameters.DstTypeCheck, item.ShareType);

                // The query takes the highest ID among rows with the same four values, so it
                // ignores AccessLevel. If no row matches, ExecuteScalar gives DBNull and this cast
                // throws.
                item.Id = (Int32)idCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void Update(WgsAccessControlItem item)
        {
            // An Id of 0 marks an item that is not stored yet, so it is inserted instead of
            // updated, and Add then fills in its Id.
            if (item.Id == 0)
            {
                Add(item);
                return;
            }

            OdbcCommand command = createUpdateCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.Src, item.ShareRecipient);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.SrcType, item.ShareRecipientType);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.Dst, item.Share);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.DstType, item.ShareType);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.AccessLevel, item.AccessLevel);
                // The Id is bound last because it fills the where clause at the end of the update
                // text.
                Source.SetRequiredParameter(command, (Int32)UpdateParameters.Id, item.Id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void Delete(WgsAccessControlItem item)
        {
            // Only the Id decides which row goes; the item's other fields play no part.
            Delete(item.Id);
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void Delete(Int32 id)
        {
            // An id with no row affects nothing; the row count from ExecuteNonQuery is not
            // checked, so no error follows.
            OdbcCommand command = createDeleteCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)DeleteParameters.Id, id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override bool Exists(Int32 id)
        {
            OdbcCommand command = createExistsCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)ExistsParameters.Id, id);

                // When no row matches, ExecuteScalar gives null and HasValue is false; a match
                // gives the boxed ID.
                return ((Int32?)command.ExecuteScalar()).HasValue;
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override WgsAccessControlItem GetItem(Int32 id)
        {
            // A new item comes back even when no row has this id; its fields then keep their
            // defaults, so the method never returns null.
            WgsAccessControlItem item = new WgsAccessControlItem();
            GetItem(id, item);
            return item;
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void GetItem(Int32 id, WgsAccessControlItem item)
        {
            OdbcCommand command = createGetItemCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)GetItemParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read. When there is no row, the item passed in is left
                    // as it was.
                    if (reader.Read())
                    {
                        readAccessControlItem(reader, item);
                    }
                }
            }
        }

        private OdbcCommand createGetItemCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // The order of the columns here fixes the ordinals in AccessControlItemField.
            command.CommandText = "select ID, Src, SrcType, Dst, DstType, AccessLevel from ACL where (ID = ?)";

            // The name is only a label, since ODBC binds by position.
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createAddCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "insert into ACL (Src, SrcType, Dst, DstType, AccessLevel) values (?, ?, ?, ?, ?)";

            Source.AddParameter(command, "Src", OdbcType.Int);
            Source.AddParameter(command, "SrcType", OdbcType.Int);
            Source.AddParameter(command, "Dst", OdbcType.Int);
            Source.AddParameter(command, "DstType", OdbcType.Int);
            Source.AddParameter(command, "AccessLevel", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "update ACL set Src = ?, SrcType = ?, Dst = ?, DstType = ?, AccessLevel = ? where ([ID] = ?)";

            Source.AddParameter(command, "Src", OdbcType.Int);
            Source.AddParameter(command, "SrcType", OdbcType.Int);
            Source.AddParameter(command, "Dst", OdbcType.Int);
            Source.AddParameter(command, "DstType", OdbcType.Int);
            Source.AddParameter(command, "AccessLevel", OdbcType.Int);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "select [ID] from ACL where ([ID] = ?)";

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "delete from ACL where (ID = ?)";

            Source.AddParameter(command, "Id", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Each pair of the form "X = ? or (X is null and ? is null)" lets a null parameter
            // match a null column, which "X = ?" alone never does in SQL.
            command.CommandText = "select max([ID]) from ACL where ((Src = ? or (Src is null and ? is null)) and (SrcType = ? or (SrcType is null and ? is null)) and (Dst = ? or (Dst is null and ? is null)) and (DstType = ? or (DstType is null and ? is null)))";

            Source.AddParameter(command, "Src", OdbcType.Int);
            Source.AddParameter(command, "SrcCheck", OdbcType.Int);
            Source.AddParameter(command, "SrcType", OdbcType.Int);
            Source.AddParameter(command, "SrcTypeCheck", OdbcType.Int);
            Source.AddParameter(command, "Dst", OdbcType.Int);
            Source.AddParameter(command, "DstCheck", OdbcType.Int);
            Source.AddParameter(command, "DstType", OdbcType.Int);
            Source.AddParameter(command, "DstTypeCheck", OdbcType.Int);

            return command;
        }

        private void readAccessControlItem(OdbcDataReader reader, WgsAccessControlItem item)
        {
            // ID is read as a plain Int32 and the other columns as nullable ints, so a null column
            // gives a null property.
            item.Id = reader.GetInt32((Int32)AccessControlItemField.Id);
            item.ShareRecipient = reader.GetNullableInt32((Int32)AccessControlItemField.Src);
            item.ShareRecipientType = reader.GetNullableInt32((Int32)AccessControlItemField.SrcType);
            item.Share = reader.GetNullableInt32((Int32)AccessControlItemField.Dst);
            item.ShareType = reader.GetNullableInt32((Int32)AccessControlItemField.DstType);
            item.AccessLevel = reader.GetNullableInt32((Int32)AccessControlItemField.AccessLevel);
        }
    }
}
