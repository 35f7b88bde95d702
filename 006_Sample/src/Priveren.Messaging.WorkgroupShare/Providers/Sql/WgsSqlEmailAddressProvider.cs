using System;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// Provides email addresses stored in a SQL database.
    /// </summary>
    public class WgsSqlEmailAddressProvider : WgsEmailAddressProvider
    {
        /// <summary>
        /// The source for database connections and information.
        /// </summary>
        private WgsSqlProviderSource source;

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlEmailAddressProvider"/> class.
        /// </summary>
        public WgsSqlEmailAddressProvider()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlEmailAddressProvider"/> class.
        /// </summary>
        /// <param name="accessSource">
        /// The source for database connections and information.
        /// </param>
        public WgsSqlEmailAddressProvider(WgsSqlProviderSource accessSource)
        {
            // A provider built with the parameterless constructor has no source, and every
            // operation dereferences Source, so it must be assigned before the first call.
            this.Source = accessSource;
        }

        /// <summary>
        /// Gets or sets the source for database connections and information.
        /// </summary>
        public WgsSqlProviderSource Source
        {
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Adds an email address to the database. Note that the passed email address
        /// instance will be set to the new identifier assigned to it.
        /// </summary>
        /// <param name="emailAddress">The email address to add.</param>
        public override void Add(WgsEmailAddress emailAddress)
        {
            // The command is built without a connection, and one is attached only inside the inner
            // block. That keeps a pooled connection held just while the statement runs.
            using (OdbcCommand emailAddressAdder = this.createAddCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressAdder.Connection = connection.Item;
                    // The enum value cast to int is the position of the ? marker in the insert
                    // text. The AddParameters order must therefore stay the same as the VALUES
                    // list.
                    this.Source.SetOptionalParameter<String>(emailAddressAdder, (int)AddParameters.Name, emailAddress.Name);
                    this.Source.SetOptionalParameter<String>(emailAddressAdder, (int)AddParameters.OwnerTable, emailAddress.OwnerTable);
                    this.Source.SetOptionalParameter<int?>(emailAddressAdder, (int)AddParameters.OwnerId, emailAddress.OwnerId);
                    this.Source.SetOptionalParameter<String>(emailAddressAdder, (int)AddParameters.Address, emailAddress.Address);
                    emailAddressAdder.ExecuteNonQuery();
                }
            }

            // The new identifier is read back in a second statement on a separately acquired
            // connection, so the insert has to finish first. The lookup matches on name, owner
            // table and owner id, but not on address. When several rows share those values, the
            // largest ID is the one assigned.
            using (OdbcCommand idGetter = this.createGetIdCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    idGetter.Connection = connection.Item;
                    this.Source.SetOptionalParameter<String>(idGetter, (int)GetIdParameters.Name, emailAddress.Name);
                    // The same name is bound a second time because ODBC markers are positional and
                    // the "? is null" test needs its own copy. With a null Name, "Name = ?"
                    // matches nothing in SQL, so the second copy is what lets a row with a null
                    // Name be found.
                    this.Source.SetOptionalParameter<String>(idGetter, (int)GetIdParameters.NameIsNull, emailAddress.Name);
                    // OwnerTable is compared with plain equality, so a null OwnerTable matches no
                    // row. MAX over no rows yields NULL, and the cast to int below then throws.
                    this.Source.SetOptionalParameter<String>(idGetter, (int)GetIdParameters.OwnerTable, emailAddress.OwnerTable);
                    this.Source.SetOptionalParameter<int?>(idGetter, (int)GetIdParameters.OwnerId, emailAddress.OwnerId);
                    // Bound twice for the same reason as the name. A null OwnerId is matched
                    // through the "? is null and OwnerId is null" branch.
                    this.Source.SetOptionalParameter<int?>(idGetter, (int)GetIdParameters.OwnerIdIsNull, emailAddress.OwnerId);
                    emailAddress.Id = (int)idGetter.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Deletes an email address from the database.
        /// </summary>
        /// <param name="emailAddress">The email address to delete.</param>
        public override void Delete(WgsEmailAddress emailAddress)
        {
            // Only the identifier is used; the other fields of the passed object play no part in
            // the delete.
            this.Delete(emailAddress.Id);
        }

        /// <summary>
        /// Deletes the object with the specified identifier from the database.
        /// </summary>
        /// <param name="id">The identifier of the object to delete.</param>
        public override void Delete(int id)
        {
            using (OdbcCommand emailAddressDeleter = this.createDeleteCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressDeleter.Connection = connection.Item;
                    this.Source.SetRequiredParameter<int>(emailAddressDeleter, (int)DeleteParameters.Id, id);
                    emailAddressDeleter.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the items with the specified owner.
        /// </summary>
        /// <param name="ownerId">The associated message identifier.</param>
        /// <param name="ownerTable">The associated table name.</param>
        public override void DeleteAll(int ownerId, String ownerTable)
        {
            using (OdbcCommand emailAddressDeleter = this.createDeleteAllCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressDeleter.Connection = connection.Item;
                    // DeleteParameters.Id is used here only for its position (0), and it carries
                    // the owner id into the first marker. The owner table goes into the second.
                    this.Source.SetRequiredParameter<int>(emailAddressDeleter, (int)DeleteParameters.Id, ownerId);
                    this.Source.SetRequiredParameter<String>(emailAddressDeleter, (int)DeleteParameters.OwnerTable, ownerTable);
                    emailAddressDeleter.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets the existance of the object with the specified identifier.
        /// </summary>
        /// <param name="id">The identifier of the object to check for.</param>
        /// <returns>True if the object exists in the database; false otherwise.</returns>
        public override bool Exists(int id)
        {
            using (OdbcCommand emailAddressExistenceChecker = this.createExistsCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressExistenceChecker.Connection = connection.Item;
                    this.Source.SetRequiredParameter<int>(emailAddressExistenceChecker, (int)ExistsParameters.Id, id);
                    // With no matching row ExecuteScalar returns null, which the nullable cast
                    // keeps, so HasValue reports false.
                    int? result = (int?)emailAddressExistenceChecker.ExecuteScalar();
                    return result.HasValue;
                }
            }
        }

        /// <summary>
        /// Updates the fields of an existing email address object in the database
        /// for the object with the identifier specified in the passed object.
        /// </summary>
        /// <param name="emailAddress">
        /// The item with values that should be persisted in the database.
        /// </param>
        public override void Update(WgsEmailAddress emailAddress)
        {
            // An identifier of 0 is taken to mean the item has never been stored. It is inserted
            // instead, and Add writes the new identifier back into the object.
            if (emailAddress.Id == 0)
            {
                this.Add(emailAddress);
                return;
            }

            using (OdbcCommand emailAddressUpdater = this.createUpdateCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressUpdater.Connection = connection.Item;
                    this.Source.SetOptionalParameter<String>(emailAddressUpdater, (int)UpdateParameters.Name, emailAddress.Name);
                    this.Source.SetOptionalParameter<String>(emailAddressUpdater, (int)UpdateParameters.OwnerTable, emailAddress.OwnerTable);
                    this.Source.SetOptionalParameter<int?>(emailAddressUpdater, (int)UpdateParameters.OwnerId, emailAddress.OwnerId);
                    this.Source.SetOptionalParameter<String>(emailAddressUpdater, (int)UpdateParameters.Address, emailAddress.Address);
                    // The identifier is bound last because its marker comes after the four SET
                    // markers; the positions are Name 0, OwnerTable 1, OwnerId 2, Address 3, Id 4.
                    this.Source.SetRequiredParameter<int>(emailAddressUpdater, (int)UpdateParameters.Id, emailAddress.Id);
                    emailAddressUpdater.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets the contents of the object with the specified identifier.
        /// </summary>
        /// <param name="id">The identifier of the object to retrieve.</param>
        /// <returns>The item holding the data for the requested object.</returns>
        public override WgsEmailAddress GetItem(int id)
        {
            WgsEmailAddress result = new WgsEmailAddress();
            this.GetItem(id, result);
            return result;
        }

        /// <summary>
        /// Gets the contents of the object with the specified identifier. The object is
        /// not created, but loaded into the object that is passed into the method.
        /// </summary>
        /// <param name="id">The identifier of the object to retrieve.</param>
        /// <param name="emailAddress">
        /// The object to receive the data of the requested object.
        /// </param>
        public override void GetItem(int id, WgsEmailAddress emailAddress)
        {
            // If no row has the identifier, the passed object is left exactly as it was, with no
            // exception and no reset of its fields.
            using (OdbcCommand emailAddressGetter = this.createGetEmailAddressCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressGetter.Connection = connection.Item;
                    this.Source.SetRequiredParameter<int>(emailAddressGetter, (int)GetEmailAddressParameters.Id, id);
                    using (OdbcDataReader reader = emailAddressGetter.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            this.readEmailAddress(reader, emailAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the contents object associated with an identifier.
        /// </summary>
        /// <param name="ownerId">The identifier of the owner of the the email address.</param>
        /// <param name="ownerTable">The table name of the owner of the email address.</param>
        /// <returns>
        /// The items holding the data for the requested objects.
        /// </returns>
        public override WgsEmailAddressCollection GetItems(int ownerId, String ownerTable)
        {
            WgsEmailAddressCollection result = new WgsEmailAddressCollection();
            this.GetItems(ownerId, ownerTable, result);
            return result;
        }

        /// <summary>
        /// Gets all of the email addresses with the associated ownerId and ownerType.
        /// </summary>
        /// <param name="ownerId">The identifier of the owner of the the email address.</param>
        /// <param name="ownerTable">The table name of the owner of the email address.</param>
        /// <param name="emailAddresses">The collection to load email addresses into.</param>
        public override void GetItems(int ownerId, String ownerTable, WgsEmailAddressCollection emailAddresses)
        {
            using (OdbcCommand emailAddressesGetter = this.createGetEmailAddressesCommand())
            {
                using (var connection = this.Source.Connections.AcquireDisposable())
                {
                    emailAddressesGetter.Connection = connection.Item;
                    // GetEmailAddressParameters.Id supplies position 0, which here holds the owner
                    // id. Items are appended to the passed collection, and existing entries are
                    // kept.
                    this.Source.SetRequiredParameter<int>(emailAddressesGetter, (int)GetEmailAddressParameters.Id, ownerId);
                    this.Source.SetRequiredParameter<String>(emailAddressesGetter, (int)GetEmailAddressParameters.OwnerTable, ownerTable);
                    using (OdbcDataReader reader = emailAddressesGetter.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A fresh object per row, because readEmailAddress leaves null string
                            // columns untouched and would otherwise carry values over from the
                            // previous row.
                            WgsEmailAddress emailAddress = new WgsEmailAddress();
                            this.readEmailAddress(reader, emailAddress);
                            emailAddresses.Add(emailAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates an ODBC command used for adding new email addresses to the database.
        /// </summary>
        /// <returns>An ODBC command used for adding new email addresses to the database.</returns>
        private OdbcCommand createAddCommand()
        {
            // Parameters must be added in the same order as the ? markers, because ODBC binds them
            // by position and not by name.
            OdbcCommand result = new OdbcCommand("insert into " +
                "EmailAddresses ([Name], OwnerTable, OwnerId, Address) " +
                "values (?, ?, ?, ?)");

            // [Name], OwnerTable, OwnerId, Address
            this.Source.AddParameter(result, "Name", OdbcType.NVarChar);
            this.Source.AddParameter(result, "OwnerTable", OdbcType.NVarChar);
            this.Source.AddParameter(result, "OwnerId", OdbcType.Int);
            this.Source.AddParameter(result, "Address", OdbcType.NVarChar);
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for deleteing email addresses to the database.
        /// </summary>
        /// <returns>An ODBC command used for deleteing email addresses to the database.</returns>
        private OdbcCommand createDeleteCommand()
        {
            // One marker, bound at position 0 by Delete(int).
            OdbcCommand result = new OdbcCommand("delete from EmailAddresses where (ID = ?)");

            // [ID]
            this.Source.AddParameter(result, "ID", OdbcType.Int);
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for deleting multiple email addresses.
        /// </summary>
        /// <returns>
        /// An ODBC command used for deleting multiple email addresses.
        /// </returns>
        private OdbcCommand createDeleteAllCommand()
        {
            // Both conditions must hold, so only addresses of that exact owner id and table are
            // removed; a null owner table removes nothing.
            var result = new OdbcCommand("delete from EmailAddresses " +
                "where (OwnerID = ? and OwnerTable = ?)");

            // OwnerID, OwnerTable
            this.Source.AddParameter(result, "OwnerID", OdbcType.Int); // 1, AND
            this.Source.AddParameter(result, "OwnerTable", OdbcType.NVarChar); // 2, AND
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for checking the existance of contents.
        /// </summary>
        /// <returns>An ODBC command used for checking the existance of contents.</returns>
        private OdbcCommand createExistsCommand()
        {
            // The selected value itself is not used; only whether a row comes back matters.
            OdbcCommand result = new OdbcCommand("select [ID] from EmailAddresses where ([ID] = ?)");

            // [ID]
            this.Source.AddParameter(result, "ID", OdbcType.Int);
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for getting the identity of the newly added item.
        /// </summary>
        /// <returns>
        /// An ODBC command used for getting the identity of the newly added item.
        /// </returns>
        private OdbcCommand createGetIdCommand()
        {
            // Each "? is null" marker needs its own parameter, so the five markers take Name,
            // Name, OwnerTable, OwnerId, OwnerId in that order. GetIdParameters lists them the
            // same way.
            OdbcCommand result = new OdbcCommand("select max([ID]) from EmailAddresses " +
                "where ((Name = ? or (? is null and Name is null)) and OwnerTable = ? and (OwnerId = ? or (? is null and OwnerId is null)))");

            // Name, OwnerTable, OwnerId
            this.Source.AddParameter(result, "Name", OdbcType.NVarChar); // 1, AND where
            this.Source.AddParameter(result, "NameIsNull", OdbcType.NVarChar); // 2, OR where
            this.Source.AddParameter(result, "OwnerTable", OdbcType.NVarChar); // 3, AND where
            this.Source.AddParameter(result, "OwnerId", OdbcType.Int); // 4, AND where
            this.Source.AddParameter(result, "OwnerIdIsNull", OdbcType.Int); // 5, OR where
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for updating email addresses in the database.
        /// </summary>
        /// <returns>An ODBC command used for updating email addresses in the database.</returns>
        private OdbcCommand createUpdateCommand()
        {
            // The Id marker sits in the WHERE clause after all SET markers, which is why
            // UpdateParameters puts Id last.
            OdbcCommand result = new OdbcCommand("update EmailAddresses " +
                "set Name = ?, OwnerTable = ?, OwnerId = ?, Address = ? " +
                "where ([ID] = ? )");

            // Name, OwnerTable, OwnerId, Address, ID
            this.Source.AddParameter(result, "Name", OdbcType.NVarChar); // 1, SET
            this.Source.AddParameter(result, "OwnerTable", OdbcType.NVarChar); // 2, SET
            this.Source.AddParameter(result, "OwnerId", OdbcType.Int); // 3, SET
            this.Source.AddParameter(result, "Address", OdbcType.NVarChar); // 4, SET
            this.Source.AddParameter(result, "ID", OdbcType.Int); // 5, WHERE
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for getting the email address from the database.
        /// </summary>
        /// <returns>
        /// An ODBC command used for getting the email address from the database.
        /// </returns>
        private OdbcCommand createGetEmailAddressCommand()
        {
            // The column order here is what EmailAddressField indexes into. Reordering the select
            // list means reordering that enum too.
            OdbcCommand result = new OdbcCommand("select Id, Name, OwnerTable, OwnerId, Address from " +
                "EmailAddresses where ([ID] = ?)");

            // [ID]
            this.Source.AddParameter(result, "ID", OdbcType.Int);
            return result;
        }

        /// <summary>
        /// Creates an ODBC command used for getting the email addresses of an owner from the database.
        /// </summary>
        /// <returns>
        /// An ODBC command used for getting the email addresses of an owner from the database.
        /// </returns>
        private OdbcCommand createGetEmailAddressesCommand()
        {
            // Same column list and order as the single-item query, so readEmailAddress serves
            // both.
            OdbcCommand result = new OdbcCommand("select Id, Name, OwnerTable, OwnerId, Address from " +
                "EmailAddresses where (OwnerID = ? and OwnerTable = ?)");

            // OwnerID, OwnerTable
            this.Source.AddParameter(result, "OwnerID", OdbcType.Int); // 1, AND
            this.Source.AddParameter(result, "OwnerTable", OdbcType.NVarChar); // 2, AND
            return result;
        }

        /// <summary>
        /// Reads an email address item from the passed data reader.
        /// </summary>
        /// <param name="reader">The data reader to read from.</param>
        /// <param name="emailAddress">The item to receive the read data.</param>
        private void readEmailAddress(OdbcDataReader reader, WgsEmailAddress emailAddress)
        {
            // Id is read without a null check, so the column is expected never to be NULL.
            emailAddress.Id = reader.GetInt32((int)EmailAddressField.Id);

            // A NULL Name leaves the existing value in place rather than clearing it. The same
            // holds for OwnerTable and Address below.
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
                // Unlike the string fields, a NULL OwnerId is written back explicitly, so a reused
                // object never keeps an old owner id.
                emailAddress.OwnerId = null;
            }

            if (!reader.IsDBNull((int)EmailAddressField.Address))
            {
                emailAddress.Address = reader.GetString((int)EmailAddressField.Address);
            }
        }

        /// <summary>
        /// Enumeration of the SQL fields used in the email address select queries.
        /// </summary>
        private enum EmailAddressField
        {
            /// <summary>
            /// The [Id] field.
            /// </summary>
            Id,

            /// <summary>
            /// The [Name] field.
            /// </summary>
            Name,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable,

            /// <summary>
            /// The [OwnerId] field.
            /// </summary>
            OwnerId,

            /// <summary>
            /// The [Address] field.
            /// </summary>
            Address
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the add email address queries,
        /// in the order in which they appear in the VALUES clause.
        /// </summary>
        private enum AddParameters
        {
            /// <summary>
            /// The [Name] field.
            /// </summary>
            Name,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable,

            /// <summary>
            /// The [OwnerId] field.
            /// </summary>
            OwnerId,

            /// <summary>
            /// The [Address] field.
            /// </summary>
            Address
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the get id query, in the
        /// order in which they appear in the WHERE clause.
        /// </summary>
        private enum GetIdParameters
        {
            /// <summary>
            /// The [Name] field.
            /// </summary>
            Name,

            /// <summary>
            /// The [Name] field again, to match a null name.
            /// </summary>
            NameIsNull,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable,

            /// <summary>
            /// The [OwnerId] field.
            /// </summary>
            OwnerId,

            /// <summary>
            /// The [OwnerId] field again, to match a null owner id.
            /// </summary>
            OwnerIdIsNull,

            /// <summary>
            /// The [Address] field.
            /// </summary>
            Address
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the update email address queries,
        /// in the order in which they appear in the query.
        /// </summary>
        private enum UpdateParameters
        {
            /// <summary>
            /// The [Name] field.
            /// </summary>
            Name,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable,

            /// <summary>
            /// The [OwnerId] field.
            /// </summary>
            OwnerId,

            /// <summary>
            /// The [Address] field.
            /// </summary>
            Address,

            /// <summary>
            /// The [Id] field.
            /// </summary>
            Id
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the get email address query, in the
        /// order in which they appear in the WHERE clause.
        /// </summary>
        private enum GetEmailAddressParameters
        {
            /// <summary>
            /// The [Id] field.
            /// </summary>
            Id,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the delete command, in the
        /// order in which they appear in the WHERE clause.
        /// </summary>
        private enum DeleteParameters
        {
            /// <summary>
            /// The [Id] field.
            /// </summary>
            Id,

            /// <summary>
            /// The [OwnerTable] field.
            /// </summary>
            OwnerTable
        }

        /// <summary>
        /// Enumeration of the SQL parameters used in the exists command, in the
        /// order in which they appear in the WHERE clause.
        /// </summary>
        private enum ExistsParameters
        {
            /// <summary>
            /// The [Id] field.
            /// </summary>
            Id
        }
    }
}
