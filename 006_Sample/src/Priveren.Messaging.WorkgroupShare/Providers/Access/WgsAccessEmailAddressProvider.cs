/*
 * Stores and loads email address records in an Access EmailAddresses table over ODBC, implementing
 * the email address provider contract. Every public operation follows the same steps. It locks the
 * source's shared connection, builds its parameterized command on first use and caches it in a
 * field, then binds the command to the current connection. It fills the positional ? parameters by
 * index and executes the command. Parameter and column positions come from the private enums, so
 * they must stay in the same order as the placeholders and select lists in the create methods.
 * Source must be set, by constructor or property, before any data call, and Update falls back to
 * Add for records whose Id is 0.
 */
using System.Text;
using System.Data.Odbc;
using Priveren.Messaging.WorkgroupShare.Providers.Access;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
    /// <summary>
    /// An Access 2000 data provider for instances of <see cref="WgsEmailAddress"/>.
    /// </summary>
    public class WgsAccessEmailAddressProvider : WgsEmailAddressProvider
    {
        #region Private enums
        /// <summary>
        /// Zero-based column ordinals for readEmailAddress; they mirror the select list Id, Name,
        /// OwnerTable, OwnerId, Address used by both read commands, so reordering either side
        /// breaks the mapping.
        /// </summary>
        enum EmailAddressField
        {
            Id = 0,
            Name = 1,
            OwnerTable = 2,
            OwnerId = 3,
            Address = 4
        }

        /// <summary>
        /// Positions of the four ? placeholders in the insert statement, in the order the
        /// parameters are added in createAddCommand.
        /// </summary>
        enum AddParameters
        {
            Name = 0,
            OwnerTable = 1,
            OwnerId = 2,
            Address = 3
        }

        /// <summary>
        /// Shared by Delete and DeleteAll: for DeleteAll, position 0 carries the owner ID rather
        /// than a row ID, matching the first placeholder of its where clause.
        /// </summary>
        enum DeleteParameters
        {
            Id = 0,
            OwnerTable = 1
        }

        enum ExistsParameters
        {
            Id = 0
        }

        /// <summary>
        /// Covers only the first four positions of the six-parameter ID lookup; Add reaches the
        /// repeated check parameters at positions 3 to 5 by adding 3 to Name, OwnerTable and
        /// OwnerId. The Address member is not used there.
        /// </summary>
        enum GetIdParameters
        {
            Name = 0,
            OwnerTable = 1,
            OwnerId = 2,
            Address = 3
        }

        /// <summary>
        /// Id comes last because the update statement's where clause follows the four set
        /// assignments.
        /// </summary>
        enum UpdateParameters
        {
            Name = 0,
            OwnerTable = 1,
            OwnerId = 2,
            Address = 3,
            Id = 4
        }

        /// <summary>
        /// Also used by GetItems, where Id at position 0 carries the owner ID and OwnerTable at
        /// position 1 carries the owner table.
        /// </summary>
        enum GetEmailAddressParameters
        {
            Id = 0,
            OwnerTable = 1
        }
        #endregion

        /// <summary>
        /// Each command stays null until its create method runs on first use; after that, the same
        /// instance and its parameter collection are reused, and only values and connection change
        /// per call.
        /// </summary>
        OdbcCommand addCommand;
        OdbcCommand deleteCommand;
        OdbcCommand deleteAllCommand;
        OdbcCommand existsCommand;
        OdbcCommand getIdCommand;
        OdbcCommand getEmailAddressCommand;
        OdbcCommand getEmailAddressesCommand;
        OdbcCommand updateCommand;
        /// <summary>
        /// Supplies the connection, parameter helpers and usage count for every operation; the
        /// parameterless constructor leaves it null.
        /// </summary>
        WgsAccessProviderSource source;

        /// <summary>
        /// Constructs a new instance of <see cref="WgsAccessEmailAddressProvider"/>.
        /// </summary>
        public WgsAccessEmailAddressProvider()
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="WgsAccessEmailAddressProvider"/> with the specified Access provider source.
        /// </summary>
        public WgsAccessEmailAddressProvider(WgsAccessProviderSource accessSource)
        {
            Source = accessSource;
        }

        /// <summary>
        /// Gets or sets the Access provider source.
        /// </summary>
        public WgsAccessProviderSource Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Adds the specified email address to the data source.
        /// </summary>
        /// <param name="emailAddress">The email address to add.</param>
        public override void Add(WgsEmailAddress emailAddress)
        {
            // Holding the connection lock across the insert and the following ID lookup keeps
            // another caller from changing the cached commands or their values in between.
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (addCommand == null)
                {
                    createAddCommand();
                }

                addCommand.Connection = Source.Connection;

                // Positions follow AddParameters; all four properties go through the optional
                // setter because any of them may be unset.
                Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, emailAddress.Name);
                Source.SetOptionalParameter(addCommand, (int)AddParameters.OwnerTable, emailAddress.OwnerTable);
                Source.SetOptionalParameter(addCommand, (int)AddParameters.OwnerId, emailAddress.OwnerId);
                Source.SetOptionalParameter(addCommand, (int)AddParameters.Address, emailAddress.Address);
                Source.IncrementUsedTables(1);
                // The insert returns no key, so the new row's Id is read back with a second query.
                addCommand.ExecuteNonQuery();

                if (getIdCommand == null)
                {
                    createGetIdCommand();
                }

                getIdCommand.Connection = Source.Connection;

                // The lookup needs Name, OwnerTable and OwnerId twice each: once for the equality
                // test and once, at index + 3, for the null check. Address is not part of the
                // match.
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Name, emailAddress.Name);
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerTable, emailAddress.OwnerTable);
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerId, emailAddress.OwnerId);
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.Name + 3, emailAddress.Name);
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerTable + 3, emailAddress.OwnerTable);
                Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerId + 3, emailAddress.OwnerId);
                Source.IncrementUsedTables(1);
                // Example: if rows 7 and 12 both have Name "Work", OwnerTable "Contacts" and
                // OwnerId 5, max([ID]) yields 12, which is written back to the caller's object.
                emailAddress.Id = (int)getIdCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes the specified email address from the data source.
        /// </summary>
        /// <param name="emailAddress">The email address to delete.</param>
        public override void Delete(WgsEmailAddress emailAddress)
        {
            // Only the Id of the object is used; its other properties play no part.
            Delete(emailAddress.Id);
        }

        /// <summary>
        /// Deletes the email address with the specified ID from the data source.
        /// </summary>
        /// <param name="id">The ID of the email address to delete.</param>
        public override void Delete(int id)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (deleteCommand == null)
                {
                    createDeleteCommand();
                }

                deleteCommand.Connection = Source.Connection;

                // Only the ID is set because the single-row delete has just that one placeholder.
                Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, id);
                Source.IncrementUsedTables(1);
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all email addresses owned by the specified object from the data source.
        /// </summary>
        /// <param name="ownerId">The ID of the object that owns the email addresses to delete.</param>
        /// <param name="ownerTable">The name of the database table that contains the object that owns the email addresses to delete.</param>
        public override void DeleteAll(int ownerId, string ownerTable)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (deleteAllCommand == null)
                {
                    createDeleteAllCommand();
                }

                deleteAllCommand.Connection = Source.Connection;

                // Both values fill the OwnerID and OwnerTable placeholders in that order, and
                // every row matching both is removed.
                Source.SetRequiredParameter(deleteAllCommand, (int)DeleteParameters.Id, ownerId);
                Source.SetRequiredParameter(deleteAllCommand, (int)DeleteParameters.OwnerTable, ownerTable);
                Source.IncrementUsedTables(1);
                deleteAllCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Determines if an email address with the specified ID exists.
        /// </summary>
        /// <param name="id">The ID to look for.</param>
        /// <returns><b>true</b> if the email address exists; otherwise, <b>false</b></returns>
        public override bool Exists(int id)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (existsCommand == null)
                {
                    createExistsCommand();
                }

                existsCommand.Connection = Source.Connection;

                Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);
                Source.IncrementUsedTables(1);
                // ExecuteScalar returns null when the select finds no row, so the nullable cast
                // has no value and the method returns false; any found ID gives true.
                int? result = (int?)existsCommand.ExecuteScalar();
                return result.HasValue;
            }
        }

        /// <summary>
        /// Updates the properties of an email address in the data source.
        /// </summary>
        /// <param name="emailAddress">The email address to update.</param>
        public override void Update(WgsEmailAddress emailAddress)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                // An Id of 0 marks a record not yet stored, so it is inserted instead and Add
                // assigns its new Id; Add takes the same connection lock again inside this one.
                if (emailAddress.Id == 0)
                {
                    Add(emailAddress);
                    return;
                }

                if (updateCommand == null)
                {
                    createUpdateCommand();
                }

                updateCommand.Connection = Source.Connection;

                Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, emailAddress.Name);
                Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OwnerTable, emailAddress.OwnerTable);
                Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OwnerId, emailAddress.OwnerId);
                Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Address, emailAddress.Address);
                // The Id is set last to match the where placeholder; every data column is written,
                // so the caller's object should hold the full record.
                Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, emailAddress.Id);
                Source.IncrementUsedTables(1);
                updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the email address with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the desired email address.</param>
        /// <returns>The requested email address; its properties stay unset if no match is found.</returns>
        public override WgsEmailAddress GetItem(int id)
        {
            // A fresh object is filled; if no row has this id, the caller gets back an object
            // whose properties were never assigned here.
            WgsEmailAddress emailAddress = new WgsEmailAddress();
            GetItem(id, emailAddress);
            return emailAddress;
        }

        /// <summary>
        /// Fills an existing object in place; when no row matches, the object is left exactly as
        /// passed in.
        /// </summary>
        public override void GetItem(int id, WgsEmailAddress emailAddress)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (getEmailAddressCommand == null)
                {
                    createGetEmailAddressCommand();
                }

                getEmailAddressCommand.Connection = Source.Connection;

                Source.SetRequiredParameter(getEmailAddressCommand, (int)GetEmailAddressParameters.Id, id);
                Source.IncrementUsedTables(1);

                using (OdbcDataReader reader = getEmailAddressCommand.ExecuteReader())
                {
                    // Only the first row, if any, is read.
                    if (reader.Read())
                    {
                        readEmailAddress(reader, emailAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Gets collection of all emails addresses with the specified OwnerTable and OwnerId.
        /// </summary>
        /// <param name="ownerTable">The OwnerTable of the desired email addresses.</param>
        /// <param name="ownerId">The OwnerId of the desired email addresses.</param>
        /// <returns>The requested email addresss.</returns>
        public override WgsEmailAddressCollection GetItems(int ownerId, string ownerTable)
        {
            // Wraps the filling overload with a new, empty collection.
            WgsEmailAddressCollection emailAddresses = new WgsEmailAddressCollection();
            GetItems(ownerId, ownerTable, emailAddresses);
            return emailAddresses;
        }

        /// <summary>
        /// Results are appended to the given collection; it is not cleared here, so existing
        /// entries are kept.
        /// </summary>
        public override void GetItems(int ownerId, string ownerTable, WgsEmailAddressCollection emailAddresses)
        {
            using (TimedLock timedLock = TimedLock.Lock(Source.Connection))
            {
                if (getEmailAddressesCommand == null)
                {
                    createGetEmailAddressesCommand();
                }

                getEmailAddressesCommand.Connection = Source.Connection;

                Source.SetRequiredParameter(getEmailAddressesCommand, (int)GetEmailAddressParameters.Id, ownerId);
                Source.SetRequiredParameter(getEmailAddressesCommand, (int)GetEmailAddressParameters.OwnerTable, ownerTable);
                Source.IncrementUsedTables(1);

                using (OdbcDataReader reader = getEmailAddressesCommand.ExecuteReader())
                {
                    // Each row gets its own new object, so entries in the collection do not share
                    // state.
                    while (reader.Read())
                    {
                        WgsEmailAddress emailAddress = new WgsEmailAddress();
                        readEmailAddress(reader, emailAddress);
                        emailAddresses.Add(emailAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Parameters must be added in placeholder order, since ODBC binds ? markers by position,
        /// not by the names given here.
        /// </summary>
        private void createAddCommand()
        {
            addCommand = new OdbcCommand("insert into EmailAddresses ([Name], OwnerTable, OwnerId, Address) values (?, ?, ?, ?)");
            Source.AddParameter(addCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "OwnerId", OdbcType.Int);
            Source.AddParameter(addCommand, "Address", OdbcType.NVarChar);
        }

        private void createDeleteCommand()
        {
            deleteCommand = new OdbcCommand("delete from EmailAddresses where (ID = ?)");
            Source.AddParameter(deleteCommand, "ID", OdbcType.Int);
        }

        private void createDeleteAllCommand()
        {
            deleteAllCommand = new OdbcCommand("delete from EmailAddresses where (OwnerID = ? and OwnerTable = ?)");
            Source.AddParameter(deleteAllCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(deleteAllCommand, "OwnerTable", OdbcType.NVarChar);
        }
        private void createExistsCommand()
        {
            // Selecting the ID alone is enough for Exists, which only checks whether a value comes
            // back.
            existsCommand = new OdbcCommand("select [ID] from EmailAddresses where ([ID] = ?)");
            Source.AddParameter(existsCommand, "ID", OdbcType.Int);
        }

        private void createGetIdCommand()
        {
            // Each column has a pair of conditions that together act as a null-aware equality. For
            // a Name parameter of "Home", the first clause allows Name = "Home" or null and the
            // second excludes null, which leaves only "Home". For a null parameter, Name = null is
            // never true, so only rows whose Name is null pass. max([ID]) then picks the largest
            // matching ID.
            getIdCommand = new OdbcCommand("select max([ID]) from EmailAddresses where ((Name = ? or Name is null) and (OwnerTable = ? or OwnerTable is null) and (OwnerId = ? or OwnerId is null) " +
                "and (Name is not null or ? is null) and (OwnerTable is not null or ? is null) and (OwnerId is not null or ? is null))");
            Source.AddParameter(getIdCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerId", OdbcType.Int);
            // The three check parameters repeat the types of the first three because they receive
            // the same values.
            Source.AddParameter(getIdCommand, "NameCheck", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerTableCheck", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerIdCheck", OdbcType.Int);
        }

        private void createUpdateCommand()
        {
            updateCommand = new OdbcCommand("update EmailAddresses set Name = ?, OwnerTable = ?, OwnerId = ?, Address = ? where ([ID] = ? )");
            Source.AddParameter(updateCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "OwnerId", OdbcType.Int);
            Source.AddParameter(updateCommand, "Address", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "ID", OdbcType.Int);
        }

        private void createGetEmailAddressCommand()
        {
            // The column order here defines the EmailAddressField ordinals used by
            // readEmailAddress; the list-reading command uses the same order.
            getEmailAddressCommand = new OdbcCommand("select " +
                "Id, Name, OwnerTable, OwnerId, Address " +
                "from EmailAddresses where ([ID] = ?)");
            Source.AddParameter(getEmailAddressCommand, "ID", OdbcType.Int);
        }
        private void createGetEmailAddressesCommand()
        {
            getEmailAddressesCommand = new OdbcCommand("select " +
                "Id, Name, OwnerTable, OwnerId, Address " +
                "from EmailAddresses where (OwnerID = ? and OwnerTable = ?)");
            Source.AddParameter(getEmailAddressesCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(getEmailAddressesCommand, "OwnerTable", OdbcType.NVarChar);
        }

        /// <summary>
        /// Id is read without a null check. A null Name, OwnerTable or Address leaves the object's
        /// current value in place, while a null OwnerId explicitly clears that property. An object
        /// passed to GetItem therefore keeps its earlier strings wherever the columns are null.
        /// </summary>
        private void readEmailAddress(OdbcDataReader reader, WgsEmailAddress emailAddress)
        {
            emailAddress.Id = reader.GetInt32((int)EmailAddressField.Id);

            if (!reader.IsDBNull((int)EmailAddressField.Name))
            {
                emailAddress.Name = reader.GetString((int)EmailAddressField.Name);
            }

            if (!reader.IsDBNull((int)EmailAddressField.OwnerTable))
            {
                emailAddress.OwnerTable = reader.GetString((int)EmailAddressField.OwnerTable);
            }

            if (!reader.IsDBNull((int)EmailAddressField.OwnerId))
            {
                emailAddress.OwnerId = reader.GetInt32((int)EmailAddressField.OwnerId);
            }
            else
            {
                // OwnerId is nullable, so a database null maps straight to null.
                emailAddress.OwnerId = null;
            }

            if (!reader.IsDBNull((int)EmailAddressField.Address))
            {
                emailAddress.Address = reader.GetString((int)EmailAddressField.Address);
            }
        }
    }
}
