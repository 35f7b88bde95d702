using System;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// Reads and writes rows of the Recipients table over ODBC. Every operation builds its own
    /// command and acquires a connection from Source.Connections for that call alone. Source must
    /// be set before any member is used, because every operation dereferences it.
    /// </summary>
    internal class WgsSqlRecipientProvider : WgsRecipientProvider
    {
        /// <summary>
        /// Gets/sets the <see cref="WgsSqlProviderSource"/> corresponding to this provider.
        /// </summary>
        public WgsSqlProviderSource Source { get; set; }

        #region Constructors

        /// <summary>
        /// Create a new WgsSqlRecipientProvider using the specified WgsSqlProviderSource.
        /// </summary>
        /// <param name="source">The WgsSqlProviderSource to use.</param>
        public WgsSqlRecipientProvider(WgsSqlProviderSource source)
        {
            Source = source;
        }

        /// <summary>
        /// Create a new WgsSqlRecipientProvider.
        /// </summary>
        public WgsSqlRecipientProvider()
        { }

        #endregion

        #region WgsRecipientProvider Members

        /// <summary>
        /// Gets all the recipients for a particular owner.
        /// </summary>
        /// <param name="ownerId">ID of the owner.</param>
        /// <param name="ownerTable">Owner table: e.g., Owner, DistributionList.</param>
        /// <returns>A WgsRecipientCollection containing all of the recipients for the specified owner.</returns>
        public override WgsRecipientCollection GetItems(int ownerId, string ownerTable)
        {
            var recipients = new WgsRecipientCollection();
            GetItems(ownerId, ownerTable, recipients);

            return recipients;
        }

        /// <summary>
        /// Gets all the recipients for a particular owner and puts them into a pre-existing collection.
        /// </summary>
        /// <param name="ownerId">ID of the owner.</param>
        /// <param name="ownerTable">Owner table: Owner or DistributionList.</param>
        /// <param name="recipients">WgsRecipientCollection to fill with the WgsRecipients fetched from the database.</param>
        public override void GetItems(int ownerId, string ownerTable, WgsRecipientCollection recipients)
        {
            // The command and the acquired connection are both disposed when their using blocks
            // end, including when the query throws.
            using (OdbcCommand getRecipientsCommand = createGetRecipientsCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    getRecipientsCommand.Connection = connection.Item;

                    // Parameters are bound by position, so each enum value must match the order of
                    // the ? markers in createGetRecipientsCommand: OwnerID first, then OwnerTable.
                    Source.SetRequiredParameter(
                        getRecipientsCommand,
                        (int) GetRecipientsParameters.OwnerId, ownerId);
                    Source.SetRequiredParameter(
                        getRecipientsCommand,
                        (int) GetRecipientsParameters.OwnerTable, ownerTable);

                    using (OdbcDataReader reader = getRecipientsCommand.ExecuteReader())
                    {
                        // Rows are appended, so items already in the collection stay. If no rows
                        // match, the collection is left unchanged.
                        while (reader.Read())
                        {
                            var recipient = new WgsRecipient();
                            readRecipient(reader, recipient);
                            recipients.Add(recipient);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all the records for a particular owner.
        /// </summary>
        /// <param name="ownerId">ID of the owner.</param>
        /// <param name="ownerTable">Owner table: Owner or DistributionList.</param>
        public override void DeleteAll(int ownerId, string ownerTable)
        {
            using (OdbcCommand deleteAllCommand = createDeleteAllCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    deleteAllCommand.Connection = connection.Item;

                    Source.SetRequiredParameter(deleteAllCommand, (int) DeleteAllParameters.Id, ownerId);
                    Source.SetRequiredParameter(deleteAllCommand, (int) DeleteAllParameters.OwnerTable, ownerTable);

                    deleteAllCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the recipient to the database, updating its ID.
        /// </summary>
        /// <param name="recipient">The <see cref="WgsRecipient"/> to add to the database.</param>
        public override void Add(WgsRecipient recipient)
        {
            // The timestamp is taken once, before any database work, so Created and Modified
            // receive the same value.
            DateTime utcTime = DateTime.Now;
            if (utcTime.IsDaylightSavingTime())
                utcTime = utcTime.ToUniversalTime().AddHours(1);
            else
                utcTime = utcTime.ToUniversalTime();
            using (OdbcCommand addCommand = createAddCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    addCommand.Connection = connection.Item;

                    // The order of these calls need not match the SQL, because each index comes
                    // from AddParameters. That enum must follow the column list in
                    // createAddCommand.
                    Source.SetOptionalParameter(addCommand, (int) AddParameters.Name, recipient.Name);
                    Source.SetOptionalParameter(addCommand, (int) AddParameters.OwnerTable, recipient.OwnerTable);
                    Source.SetOptionalParameter(addCommand, (int) AddParameters.OwnerId, recipient.OwnerId);
                    Source.SetOptionalParameter(addCommand, (int) AddParameters.Address, recipient.Address);
                    // The recipient object is updated before the insert runs, so if the insert
                    // fails it keeps the new timestamps.
                    recipient.Created = recipient.Modified = utcTime;
                    Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, recipient.Created);
                    Source.SetOptionalParameter(addCommand, (int) AddParameters.Modified, recipient.Modified);

                    addCommand.ExecuteNonQuery();
                }
            }

            // The ID is read back on a second command and connection as the highest ID for this
            // OwnerTable and OwnerId pair. It is the new row's ID only if no row with a higher ID
            // for the same owner exists by then.
            using (OdbcCommand getLastIdCommand = createGetIdCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    getLastIdCommand.Connection = connection.Item;

                    Source.SetOptionalParameter(getLastIdCommand, (int) GetIdParameters.OwnerTable, recipient.OwnerTable);
                    Source.SetOptionalParameter(getLastIdCommand, (int) GetIdParameters.OwnerId, recipient.OwnerId);

                    // The unboxing cast needs the scalar to be a boxed Int32. If no row matches,
                    // max returns NULL, and the cast throws instead of assigning.
                    recipient.Id = (int) getLastIdCommand.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Deletes the specified recipient from the database.
        /// </summary>
        /// <param name="recipient">The <see cref="WgsRecipient"/> to delete from the database</param>
        public override void Delete(WgsRecipient recipient)
        {
            // Only the Id is used, and the recipient object is not modified.
            Delete(recipient.Id);
        }

        /// <summary>
        /// Deletes the recipient at the specified ID from the database.
        /// </summary>
        /// <param name="id">The ID of the recipient to delete from the database.</param>
        public override void Delete(int id)
        {
            using (OdbcCommand deleteCommand = createDeleteCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    deleteCommand.Connection = connection.Item;

                    Source.SetRequiredParameter(deleteCommand, (int) DeleteParameters.Id, id);
                    // An ID with no matching row deletes nothing and raises no error, because the
                    // affected-row count is ignored.
                    deleteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Determines whether a recipient exists at the specified ID.
        /// </summary>
        /// <param name="id">ID of the recipient to look for.</param>
        /// <returns>True if the specified recipient exists; False otherwise.</returns>
        public override bool Exists(int id)
        {
            using (OdbcCommand existsCommand = createExistsCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    existsCommand.Connection = connection.Item;

                    Source.SetRequiredParameter(existsCommand, (int) ExistsParameters.Id, id);
                    // ExecuteScalar returns null when no row matches, which gives false. A
                    // matching row gives a boxed int, which gives true.
                    var result = (int?) existsCommand.ExecuteScalar();

                    return result.HasValue;
                }
            }
        }

        /// <summary>
        /// Gets the recipient at the specified ID from the database.
        /// </summary>
        /// <param name="id">ID of the recipient to fetch from the database.</param>
        /// <returns>A <see cref="WgsRecipient"/> object corresponding to the record at the specified ID in the database.</returns>
        public override WgsRecipient GetItem(int id)
        {
            // A missing ID still returns a new recipient with default values, not null.
            var recipient = new WgsRecipient();

            GetItem(id, recipient);

            return recipient;
        }

        /// <summary>
        /// Gets the recipient at the specified ID from the database and loads it into an existing WgsRecipients object.
        /// </summary>
        /// <param name="id">ID of the recipient to fetch from the database.</param>
        /// <param name="recipient">Existing WgsRecipient object to load/populate.</param>
        public override void GetItem(int id, WgsRecipient recipient)
        {
            using (OdbcCommand getRecipientCommand = createGetRecipientCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    getRecipientCommand.Connection = connection.Item;

                    Source.SetRequiredParameter(getRecipientCommand, (int) GetRecipientParameters.Id, id);

                    using (OdbcDataReader reader = getRecipientCommand.ExecuteReader())
                    {
                        // Only the first row is read. If there is none, the supplied recipient is
                        // left untouched.
                        if (reader.Read())
                        {
                            // Required fields have no corresponding checks for null.
                            readRecipient(reader, recipient);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the specified recipients in the database.
        /// </summary>
        /// <param name="recipient">The <see cref="WgsRecipient"/> to update in the database.</param>
        public override void Update(WgsRecipient recipient)
        {
            // An Id of 0 means the recipient has not been stored yet. Add inserts it and assigns
            // its Id and Created.
            if (recipient.Id == 0)
            {
                Add(recipient);
                return;
            }

            DateTime utcTime = DateTime.Now;
            if (utcTime.IsDaylightSavingTime())
                utcTime = utcTime.ToUniversalTime().AddHours(1);
            else
                utcTime = utcTime.ToUniversalTime();
            using (OdbcCommand updateCommand = createUpdateCommand())
            {
                using (var connection = Source.Connections.AcquireDisposable())
                {
                    updateCommand.Connection = connection.Item;

                    Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Name, recipient.Name);
                    Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.OwnerTable, recipient.OwnerTable);
                    Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.OwnerId, recipient.OwnerId);
                    Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Address, recipient.Address);

                    // Set the primary key.
                    Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.Id, recipient.Id);
                    // Created is not written by the update, and only Modified is refreshed. The
                    // object is changed before the statement executes.
                    recipient.Modified = utcTime;
                    Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.Modified, recipient.Modified);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Commands

        private OdbcCommand createAddCommand()
        {
            // ODBC binds ? markers by position, so the names given to AddParameter are labels
            // only. The order of the calls must match the markers.
            var command = new OdbcCommand(
                "insert into Recipients " +
                "(Name, OwnerTable, OwnerId, Address, Created, Modified) " +
                "values (?, ?, ?, ?, ?, ?)");

            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "Address", OdbcType.NVarChar);
            Source.AddParameter(command, "Created", OdbcType.DateTime);
            Source.AddParameter(command, "Modified", OdbcType.DateTime);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            var command = new OdbcCommand("delete from Recipients where (ID = ?)");

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteAllCommand()
        {
            var command = new OdbcCommand("delete from Recipients where (OwnerID = ? and OwnerTable = ?)");

            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            var command = new OdbcCommand("select [ID] from Recipients where ([ID] = ?)");

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            // The highest ID for the owner is used as the ID of the row just inserted. See Add.
            var command =
                new OdbcCommand(
                    "select max([ID]) from Recipients where (OwnerTable = ? and OwnerId = ?)");

            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            var command = new OdbcCommand(
                "update Recipients set Name = ?, OwnerTable = ?, OwnerId = ?, Address = ?, Modified = ? where ([ID] = ? )");

            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "Address", OdbcType.NVarChar);
            Source.AddParameter(command, "Modified", OdbcType.DateTime);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetRecipientCommand()
        {
            var command =
                new OdbcCommand(
                    "select ID, Name, Address, OwnerTable, OwnerID, Created, Modified from Recipients where ([ID] = ?)");

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetRecipientsCommand()
        {
            var command =
                new OdbcCommand(
                    "select ID, Name, Address, OwnerTable, OwnerID, Created, Modified from Recipients where (OwnerID = ? and OwnerTable = ?)");

            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);

            return command;
        }

        #endregion

        #region Utility Functions

        // Required fields have no corresponding checks for null.
        private void readRecipient(OdbcDataReader reader, WgsRecipient recipient)
        {
            // ID is read without a null check, so GetInt32 throws if the column is NULL.
            recipient.Id = reader.GetInt32((int) RecipientField.Id);

            // A NULL Name, OwnerTable or Address leaves the existing value on a reused object. A
            // NULL OwnerId, Created or Modified clears it instead.
            if (!reader.IsDBNull((int) RecipientField.Name))
                recipient.Name = reader.GetString((int) RecipientField.Name);

            if (!reader.IsDBNull((int) RecipientField.OwnerTable))
                recipient.OwnerTable = reader.GetString((int) RecipientField.OwnerTable);

            if (!reader.IsDBNull((int) RecipientField.OwnerId))
                recipient.OwnerId = reader.GetInt32((int) RecipientField.OwnerId);
            else
                recipient.OwnerId = null;

            if (!reader.IsDBNull((int) RecipientField.Address))
                recipient.Address = reader.GetString((int) RecipientField.Address);

            if (!reader.IsDBNull((int) RecipientField.Created))
                recipient.Created = reader.GetDateTime((int) RecipientField.Created);
            else
                recipient.Created = null;

            if (!reader.IsDBNull((int) RecipientField.Modified))
                recipient.Modified = reader.GetDateTime((int) RecipientField.Modified);
            else
                recipient.Modified = null;
        }

        #endregion

        // Field order comes from the SELECT command in the getRecipient method.
        private enum RecipientField
        {
            /// <summary>
            /// These values are column ordinals shared by the select commands for one recipient and
            /// for an owner's recipients.
            /// </summary>
            Id,
            Name,
            Address,
            OwnerTable,
            OwnerId,
            Created,
            Modified
        }

        // Parameter order comes from the INSERT command in the add method.
        private enum AddParameters
        {
            Name,
            OwnerTable,
            OwnerId,
            Address,
            Created,
            Modified
        }

        // Parameter order comes from the DELETE command in the delete method.
        private enum DeleteParameters
        {
            Id
        }

        // Parameter order comes from the DELETE command in the deleteAll method.
        private enum DeleteAllParameters
        {
            /// <summary>
            /// Id binds the OwnerID marker, which comes first in the where clause.
            /// </summary>
            Id,
            OwnerTable
        }

        // Parameter order comes from the SELECT command in the exists method.
        private enum ExistsParameters
        {
            Id
        }

        // Parameter order comes from the SELECT command in the getId method.
        private enum GetIdParameters
        {
            /// <summary>
            /// OwnerTable comes before OwnerId here, which is the reverse of
            /// GetRecipientsParameters and DeleteAllParameters.
            /// </summary>
            OwnerTable,
            OwnerId
        }

        // Parameter order comes from the SELECT command in the getRecipient method.
        private enum GetRecipientParameters
        {
            Id,
            OwnerTable
        }

        // Parameter order comes from the SELECT command in the getRecipients method.
        private enum GetRecipientsParameters
        {
            /// <summary>
            /// OwnerId comes first, matching OwnerID in the where clause of
            /// createGetRecipientsCommand.
            /// </summary>
            OwnerId,
            OwnerTable
        }

        // Parameter order comes from the UPDATE command in the update method.
        private enum UpdateParameters
        {
            Name,
            OwnerTable,
            OwnerId,
            Address,        
            Modified,
            /// <summary>
            /// Id is last because the where clause follows the set list in createUpdateCommand.
            /// </summary>
            Id
        }
    }
}
