/*
 * Stores and reads address rows in an Addresses table over ODBC, keyed either by row ID or by an
 * owner pair of OwnerID and OwnerTable. Each public method locks on Source.Connection, builds its
 * OdbcCommand on first use and keeps it in a field for reuse, fills the positional parameters
 * through Source, attaches the shared connection and runs the statement. Add inserts a row and
 * then reads back the new ID with a second query, and Update falls back to Add when the address
 * has no ID yet. Rows read back pass through readAddress, which maps columns by position onto a
 * WgsAddress.
 */
using System.Data.Odbc;
namespace Priveren.Messaging.WorkgroupShare.Providers.Access {
    public class WgsAccessAddressProvider : WgsAddressProvider {
        /// <summary>
        /// Each value is the position of a '?' placeholder in the insert text and of the matching
        /// AddParameter call in createAddCommand, so reordering one without the others binds values
        /// to the wrong columns.
        /// </summary>
        private enum AddParameters : int {
            Name,
            OwnerTable,
            OwnerId,
            Address1,
            Address2,
            Address3,
            Address4,
            Town,
            County,
            Country,
            Postcode
        };

        /// <summary>
        /// Shared by Delete and DeleteAll: position 0 carries the row ID for Delete but the owner
        /// ID for DeleteAll, whose second placeholder is the owner table.
        /// </summary>
        private enum DeleteParameters : int {
            Id,
            OwnerTable
        };

        private enum ExistsParameters : int {
            Id
        };

        /// <summary>
        /// Positions in the ID lookup query, where Name and OwnerID each appear twice, once for an
        /// equality test and once for an 'is null' test, so both slots receive the same value.
        /// </summary>
        private enum GetIdParameters : int {
            Name,
            NameIsNull,
            OwnerTable,
            OwnerId,
            OwnerIdIsNull
        };

        /// <summary>
        /// Used by GetItem for the row ID and also by GetItems, where position 0 carries the owner
        /// ID and position 1 the owner table.
        /// </summary>
        private enum GetAddressParameters : int {
            Id,
            OwnerTable
        };

        /// <summary>
        /// Same order as the insert columns, with the row ID appended last to match the where
        /// clause at the end of the update text.
        /// </summary>
        private enum UpdateParameters : int {
            Name,
            OwnerTable,
            OwnerId,
            Address1,
            Address2,
            Address3,
            Address4,
            Town,
            County,
            Country,
            Postcode,
            Id
        };

        /// <summary>
        /// Column ordinals of the select list shared by both read queries; readAddress reads by
        /// these positions, so the select lists must keep this order.
        /// </summary>
        private enum AddressField : int {
            Id,
            Name,
            OwnerTable,
            OwnerId,
            Address1,
            Address2,
            Address3,
            Address4,
            Town,
            County,
            Country,
            Postcode
        };

        /// <summary>
        /// Commands are created lazily by the create methods and then reused; they hold parameter
        /// definitions but no connection, which each call attaches before executing.
        /// </summary>
        private OdbcCommand addCommand;
        private OdbcCommand deleteCommand;
        private OdbcCommand deleteAllCommand;
        private OdbcCommand existsCommand;
        private OdbcCommand getIdCommand;
        private OdbcCommand getAddressCommand;
        private OdbcCommand getAddressesCommand;

        private OdbcCommand updateCommand;

        private WgsAccessProviderSource accessSource;

        /// <summary>
        /// Leaves Source null, so Source must be set before any data method runs, since each one
        /// locks on and reads Source.Connection.
        /// </summary>
        public WgsAccessAddressProvider() { }

        public WgsAccessAddressProvider(WgsAccessProviderSource accessSource) {
            Source = accessSource;
        }

        public WgsAccessProviderSource Source {
            get { return accessSource; }
            set { accessSource = value; }
        }

        /// <summary>
        /// Inserts the address, then queries the highest ID among rows matching its name, owner
        /// table and owner ID, and writes that value back to address.Id. Both steps run inside the
        /// same lock scope on the connection. If an identical row already existed, max picks the
        /// larger of the two IDs.
        /// </summary>
        public override void Add(WgsAddress address) {
            using(TimedLock.Lock(Source.Connection)) {
                if(addCommand == null) {
                    createAddCommand();
                }

                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Name, address.Name);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.OwnerTable, address.OwnerTable);
                Source.SetOptionalParameter<int?>(addCommand, (int)AddParameters.OwnerId, address.OwnerId);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Address1, address.Address1);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Address2, address.Address2);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Address3, address.Address3);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Address4, address.Address4);
                // WgsAddress City, State and PostalCode are stored in the Town, County and
                // Postcode columns; Update and readAddress use the same mapping.
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Town, address.City);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.County, address.State);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Country, address.Country);
                Source.SetOptionalParameter<string>(addCommand, (int)AddParameters.Postcode, address.PostalCode);

                addCommand.Connection = Source.Connection;

                Source.IncrementUsedTables(1);
                addCommand.ExecuteNonQuery();

                if(getIdCommand == null) {
                    createGetIdCommand();
                }

                getIdCommand.Connection = Source.Connection;

                // Name and NameIsNull both get address.Name. With a Name of "Head office" the
                // first slot matches Name = 'Head office' and the second makes the null branch
                // false. With a null Name both slots are null, so '? is null and Name is null'
                // matches rows with no name, which a plain equality test would not.
                Source.SetOptionalParameter<string>(getIdCommand, (int)GetIdParameters.Name, address.Name);
                Source.SetOptionalParameter<string>(getIdCommand, (int)GetIdParameters.NameIsNull, address.Name);
                Source.SetOptionalParameter<string>(getIdCommand, (int)GetIdParameters.OwnerTable, address.OwnerTable);
                Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.OwnerId, address.OwnerId);
                Source.SetOptionalParameter<int?>(getIdCommand, (int)GetIdParameters.OwnerIdIsNull, address.OwnerId);

                Source.IncrementUsedTables(1);
                address.Id = (int)getIdCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes by the address's stored ID alone; its other fields are ignored.
        /// </summary>
        public override void Delete(WgsAddress address) {
            Delete(address.Id);
        }

        /// <summary>
        /// Removes the single row whose ID matches; an ID with no row simply affects nothing.
        /// </summary>
        public override void Delete(int id) {
            using(TimedLock.Lock(Source.Connection)) {
                if(deleteCommand == null) {
                    createDeleteCommand();
                }

                Source.SetRequiredParameter<int>(deleteCommand, (int)DeleteParameters.Id, id);
                deleteCommand.Connection = Source.Connection;

                Source.IncrementUsedTables(1);
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every address belonging to one owner; both ownerId and ownerTable must match, so
        /// the same ownerId under a different table is kept.
        /// </summary>
        public override void DeleteAll(int ownerId, string ownerTable) {
            using(TimedLock.Lock(Source.Connection)) {
                if(deleteAllCommand == null) {
                    createDeleteAllCommand();
                }

                Source.SetRequiredParameter<int>(deleteAllCommand, (int)DeleteParameters.Id, ownerId);
                Source.SetRequiredParameter<string>(deleteAllCommand, (int)DeleteParameters.OwnerTable, ownerTable);
                deleteAllCommand.Connection = Source.Connection;

                Source.IncrementUsedTables(1);
                deleteAllCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// ExecuteScalar returns null when the select finds no row, and the cast turns that into an
        /// empty int?, giving false; a found row yields its ID and true.
        /// </summary>
        public override bool Exists(int id) {
            using(TimedLock.Lock(Source.Connection)) {
                if(existsCommand == null) {
                    createExistsCommand();
                }

                existsCommand.Connection = Source.Connection;

                Source.SetRequiredParameter<int>(existsCommand, (int)ExistsParameters.Id, id);

                Source.IncrementUsedTables(1);
                int? _id = (int?)existsCommand.ExecuteScalar();

                return _id.HasValue;
            }
        }

        /// <summary>
        /// An Id of 0, the default from WgsObject, means the address was never stored, so it is
        /// inserted instead and receives its ID from Add.
        /// </summary>
        public override void Update(WgsAddress address) {
            using(TimedLock.Lock(Source.Connection)) {
                if(address.Id == 0) {
                    Add(address);
                    return;
                }

                if(updateCommand == null) {
                    createUpdateCommand();
                }

                updateCommand.Connection = Source.Connection;

                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Name, address.Name);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.OwnerTable, address.OwnerTable);
                Source.SetOptionalParameter<int?>(updateCommand, (int)UpdateParameters.OwnerId, address.OwnerId);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Address1, address.Address1);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Address2, address.Address2);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Address3, address.Address3);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Address4, address.Address4);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Town, address.City);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.County, address.State);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Country, address.Country);
                Source.SetOptionalParameter<string>(updateCommand, (int)UpdateParameters.Postcode, address.PostalCode);

                // The ID goes last because it fills the where clause placeholder that follows the
                // eleven set values.
                Source.SetRequiredParameter<int>(updateCommand, (int)UpdateParameters.Id, address.Id);

                Source.IncrementUsedTables(1);
                updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns a fresh address; when no row has this ID it comes back as newly constructed,
        /// with nothing filled in.
        /// </summary>
        public override WgsAddress GetItem(int id) {
            WgsAddress address = new WgsAddress();
            GetItem(id, address);
            return address;
        }

        /// <summary>
        /// Fills the caller's object from the first matching row; when none matches, the object is
        /// left as it was.
        /// </summary>
        public override void GetItem(int id, WgsAddress address) {
            using(TimedLock.Lock(Source.Connection)) {
                if(getAddressCommand == null) {
                    createGetAddressCommand();
                }

                getAddressCommand.Connection = Source.Connection;

                Source.SetRequiredParameter<int>(getAddressCommand, (int)GetAddressParameters.Id, id);

                Source.IncrementUsedTables(1);
                using(OdbcDataReader reader = getAddressCommand.ExecuteReader()) {
                    if(reader.Read()) {
                        readAddress(reader, address);
                    }
                }
            }
        }

        public override WgsAddressCollection GetItems(int ownerId, string ownerTable) {
            WgsAddressCollection addresses = new WgsAddressCollection();

            GetItems(ownerId, ownerTable, addresses);

            return addresses;
        }

        /// <summary>
        /// Appends one new WgsAddress per row to the caller's collection without clearing it, so
        /// items already in it stay.
        /// </summary>
        public override void GetItems(int ownerId, string ownerTable, WgsAddressCollection addresses) {
            using(TimedLock.Lock(Source.Connection)) {
                if(getAddressesCommand == null) {
                    createGetAddressesCommand();
                }

                getAddressesCommand.Connection = Source.Connection;

                Source.SetRequiredParameter<int>(getAddressesCommand, (int)GetAddressParameters.Id, ownerId);
                Source.SetRequiredParameter<string>(getAddressesCommand, (int)GetAddressParameters.OwnerTable, ownerTable);

                Source.IncrementUsedTables(1);
                using(OdbcDataReader reader = getAddressesCommand.ExecuteReader()) {
                    while(reader.Read()) {
                        WgsAddress address = new WgsAddress();
                        readAddress(reader, address);
                        addresses.Add(address);
                    }
                }
            }
        }

        /// <summary>
        /// Parameters are added in the order of the '?' placeholders because ODBC binds them by
        /// position, not by name; the names serve only as labels.
        /// </summary>
        private void createAddCommand() {
            addCommand = new OdbcCommand("insert into Addresses ([Name], OwnerTable, OwnerID, Address1, Address2, Address3, Address4, Town, County, Country, Postcode) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
            Source.AddParameter(addCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(addCommand, "Address1", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Address2", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Address3", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Address4", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Town", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "County", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Country", OdbcType.NVarChar);
            Source.AddParameter(addCommand, "Postcode", OdbcType.NVarChar);
        }

        private void createDeleteCommand() {
            deleteCommand = new OdbcCommand("delete from Addresses where (ID = ?)");
            Source.AddParameter(deleteCommand, "ID", OdbcType.Int);
        }

        private void createDeleteAllCommand() {
            deleteAllCommand = new OdbcCommand("delete from Addresses where (OwnerID = ? and OwnerTable = ?)");
            Source.AddParameter(deleteAllCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(deleteAllCommand, "OwnerTable", OdbcType.NVarChar);
        }

        private void createExistsCommand() {
            existsCommand = new OdbcCommand("select [ID] from Addresses where ([ID] = ?)");
            Source.AddParameter(existsCommand, "ID", OdbcType.Int);
        }

        /// <summary>
        /// Each nullable field is tested as 'value = ? or (? is null and column is null)' because
        /// an equality test against null never matches; the five parameters follow the placeholders
        /// from left to right.
        /// </summary>
        private void createGetIdCommand() {
            getIdCommand = new OdbcCommand("select max([ID]) from Addresses where ((Name = ? or (? is null and Name is null)) and OwnerTable = ? and (OwnerID = ? or (? is null and OwnerID is null)))");
            Source.AddParameter(getIdCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "NameIsNull", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(getIdCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(getIdCommand, "OwnerIDIsNull", OdbcType.Int);
        }

        private void createUpdateCommand() {
            updateCommand = new OdbcCommand("update Addresses set Name = ?, OwnerTable = ?, OwnerId = ?, Address1 = ?, Address2 = ?, Address3 = ?, Address4 = ?, Town = ?, County = ?, Country = ?, Postcode = ? where ([ID] = ? )");
            Source.AddParameter(updateCommand, "Name", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "OwnerId", OdbcType.Int);
            Source.AddParameter(updateCommand, "Address1", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Address2", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Address3", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Address4", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Town", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "County", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Country", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "Postcode", OdbcType.NVarChar);
            Source.AddParameter(updateCommand, "ID", OdbcType.Int);
        }

        private void createGetAddressCommand() {
            getAddressCommand = new OdbcCommand(@"select Id, Name, OwnerTable, OwnerId, Address1, Address2, Address3, Address4, Town, County, Country, Postcode
					from Addresses where ([ID] = ?)");
            Source.AddParameter(getAddressCommand, "ID", OdbcType.Int);
        }

        private void createGetAddressesCommand() {
            getAddressesCommand = new OdbcCommand(@"select Id, Name, OwnerTable, OwnerId, Address1, Address2, Address3, Address4, Town, County, Country, Postcode
					from Addresses where (OwnerID = ? and OwnerTable = ?)");
            Source.AddParameter(getAddressesCommand, "OwnerID", OdbcType.Int);
            Source.AddParameter(getAddressesCommand, "OwnerTable", OdbcType.NVarChar);
        }

        /// <summary>
        /// Copies one row into the given address by column position. Id is read without a null
        /// check, so the row must have one. Null text columns leave the existing property
        /// unchanged, while a null OwnerID explicitly clears OwnerId. When GetItem fills a reused
        /// object, old text values can therefore survive, but the owner ID is always overwritten.
        /// </summary>
        private void readAddress(OdbcDataReader reader, WgsAddress address) {
            address.Id = reader.GetInt32((int)AddressField.Id);

            if(!reader.IsDBNull((int)AddressField.Name)) {
                address.Name = reader.GetString((int)AddressField.Name);
            }

            if(!reader.IsDBNull((int)AddressField.OwnerTable)) {
                address.OwnerTable = reader.GetString((int)AddressField.OwnerTable);
            }

            if(!reader.IsDBNull((int)AddressField.OwnerId)) {
                address.OwnerId = reader.GetInt32((int)AddressField.OwnerId);
            } else {
                address.OwnerId = null;
            }

            if(!reader.IsDBNull((int)AddressField.Address1)) {
                address.Address1 = reader.GetString((int)AddressField.Address1);
            }

            if(!reader.IsDBNull((int)AddressField.Address2)) {
                address.Address2 = reader.GetString((int)AddressField.Address2);
            }

            if(!reader.IsDBNull((int)AddressField.Address3)) {
                address.Address3 = reader.GetString((int)AddressField.Address3);
            }

            if(!reader.IsDBNull((int)AddressField.Address4)) {
                address.Address4 = reader.GetString((int)AddressField.Address4);
            }

            if(!reader.IsDBNull((int)AddressField.Town)) {
                address.City = reader.GetString((int)AddressField.Town);
            }

            if(!reader.IsDBNull((int)AddressField.County)) {
                address.State = reader.GetString((int)AddressField.County);
            }

            if(!reader.IsDBNull((int)AddressField.Country)) {
                address.Country = reader.GetString((int)AddressField.Country);
            }

            if(!reader.IsDBNull((int)AddressField.Postcode)) {
                address.PostalCode = reader.GetString((int)AddressField.Postcode);
            }
        }
    }
}
