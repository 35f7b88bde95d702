/*
 * Stores, updates, deletes and loads address records in an Addresses table through ODBC, mapping
 * each column to a WgsAddress property. Each public operation builds a fresh command from one of
 * the private create methods, fills its positional parameters through the shared Source, borrows a
 * pooled connection from Source.Connections for just that call, and executes it. Add runs an
 * insert and then a separate select to learn the new row's ID. Update falls back to Add when the
 * address has no ID yet. Reads go through readAddress, which depends on the column order of the
 * select statements.
 */
using System.Data;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
	/// <summary>
	/// Address provider backed by ODBC. The Source must be set, by constructor or property, before
	/// any operation is called.
	/// </summary>
	public class WgsSqlAddressProvider : WgsAddressProvider
	{
		// SQL Source
		private WgsSqlProviderSource sqlSource;
		/// <summary>
		/// Supplies parameter helpers and the connection pool for every command; the default
		/// constructor leaves it null.
		/// </summary>
		public WgsSqlProviderSource Source
		{
			get { return this.sqlSource; }
			set { this.sqlSource = value; }
		}

		#region WgsAddressProvider overrides
		/// <summary>
		/// Inserts the address and then writes the ID of the stored row back into address.Id, so
		/// the caller's object can be used for later Update or Delete calls.
		/// </summary>
		public override void Add(WgsAddress address)
		{
			using (OdbcCommand add = this.createAddCommand())
			{
				// The enum values give each parameter's index, which must match the order of the ?
				// markers in createAddCommand because ODBC binds parameters by position.
				this.Source.SetOptionalParameter(add, (int)AddParameters.Name, address.Name);
				this.Source.SetOptionalParameter(add, (int)AddParameters.OwnerTable, address.OwnerTable);
				this.Source.SetOptionalParameter(add, (int)AddParameters.OwnerId, address.OwnerId);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Address1, address.Address1);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Address2, address.Address2);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Address3, address.Address3);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Address4, address.Address4);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Town, address.City);
				this.Source.SetOptionalParameter(add, (int)AddParameters.County, address.State);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Country, address.Country);
				this.Source.SetOptionalParameter(add, (int)AddParameters.Postcode, address.PostalCode);

				// The acquisition is disposed when this block ends, so the connection is held only
				// while the insert runs.
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					add.Connection = acquisition.Item;
					add.ExecuteNonQuery();
				}
			}
			// If the command succeeds - as odbc we cant just 
			// have executeScalar and match rows changed...
			using (OdbcCommand id = this.createGetIdCommand())
			{
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					id.Connection = acquisition.Item;
					// Name is passed twice: once for the equality test and once for the "? is
					// null" test, so a null Name matches rows whose Name is null.
					this.Source.SetOptionalParameter(id, (int)GetIdParameters.Name, address.Name);
					this.Source.SetOptionalParameter(id, (int)GetIdParameters.NameIsNull, address.Name);
					this.Source.SetOptionalParameter(id, (int)GetIdParameters.OwnerTable, address.OwnerTable);
					this.Source.SetOptionalParameter(id, (int)GetIdParameters.OwnerId, address.OwnerId);
					// OwnerId is likewise doubled; for example, OwnerId null makes "OwnerID =
					// null" false but "null is null and OwnerID is null" true.
					this.Source.SetOptionalParameter(id, (int)GetIdParameters.OwnerIdIsNull, address.OwnerId);
					// The query returns the largest ID among rows that match Name, OwnerTable and
					// OwnerId.
					address.Id = (int)id.ExecuteScalar();
				}
			}
		}
		public override void Delete(WgsAddress address)
		{
			this.Delete(address.Id);
		}
		/// <summary>
		/// Deletes the row with this ID; a missing ID just affects no rows.
		/// </summary>
		public override void Delete(int id)
		{
			using (OdbcCommand delete = this.createDeleteCommand())
			{
				this.Source.SetRequiredParameter(delete, (int)DeleteParameters.Id, id);

				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					delete.Connection = acquisition.Item;
					delete.ExecuteNonQuery();
				}
			}
		}
		public override void DeleteAll(int ownerId, string ownerTable)
		{
			using (OdbcCommand deleteAll = this.createDeleteAllCommand())
			{
				// DeleteParameters.Id is index 0 and OwnerTable index 1, which matches the
				// OwnerID, OwnerTable order of the delete-all command, so the owner ID goes
				// through the Id slot.
				this.Source.SetRequiredParameter(deleteAll, (int)DeleteParameters.Id, ownerId);
				this.Source.SetRequiredParameter(deleteAll, (int)DeleteParameters.OwnerTable, ownerTable);

				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					deleteAll.Connection = acquisition.Item;
					deleteAll.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Returns true when a row with this ID is found.
		/// </summary>
		public override bool Exists(int id)
		{
			using (OdbcCommand exists = this.createExistsCommand())
			{
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					exists.Connection = acquisition.Item;
					this.Source.SetRequiredParameter(exists, (int)ExistsParameters.Id, id);

					// ExecuteScalar yields null when the select returns no rows, and the boxed ID
					// when it does.
					int? count = (int?)exists.ExecuteScalar();
					return count != null;
				}
			}
		}
		/// <summary>
		/// Treats Id 0 as an address that has not been stored yet.
		/// </summary>
		public override void Update(WgsAddress address)
		{
			//If it doesn't exist, add
			if (address.Id == 0)
			{
				// Add assigns the new ID, so after this call the address behaves as if it had been
				// updated.
				this.Add(address);
				return;
			}
			using (OdbcCommand update = this.createUpdateCommand())
			{
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					update.Connection = acquisition.Item;

					// The update procedure should check that the primary key does not exist
					// and then perform an insert but due to strange behaviour in the fake
					// db providers of Microsoft not being able to run multiple statements
					// in one command I can't do this.

					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Name, address.Name);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.OwnerTable, address.OwnerTable);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.OwnerId, address.OwnerId);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Address1, address.Address1);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Address2, address.Address2);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Address3, address.Address3);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Address4, address.Address4);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Town, address.City);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.County, address.State);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Country, address.Country);
					this.Source.SetOptionalParameter(update, (int)UpdateParameters.Postcode, address.PostalCode);
					// The where clause
					this.Source.SetRequiredParameter(update, (int)UpdateParameters.Id, address.Id);

					update.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Returns a new WgsAddress; if no row has this ID, the result keeps its default property
		/// values.
		/// </summary>
		public override WgsAddress GetItem(int id)
		{
			WgsAddress address = new WgsAddress();
			this.GetItem(id, address);
			return address;
		}
		/// <summary>
		/// Fills the given object instead of creating one. If no row matches, the object is left
		/// unchanged.
		/// </summary>
		public override void GetItem(int id, WgsAddress address)
		{
			using (OdbcCommand getAddress = this.createGetAddressCommand())
			{
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					getAddress.Connection = acquisition.Item;

					this.Source.SetRequiredParameter(getAddress, (int)GetAddressParameters.Id, id);
					using (OdbcDataReader reader = getAddress.ExecuteReader())
					{
						// Only the first row is read; the select filters on the ID column, so at
						// most one row is expected.
						if (reader.Read())
						{
							this.readAddress(reader, address);
						}
					}
				}
			}
		}
		public override WgsAddressCollection GetItems(int ownerId, string ownerTable)
		{
			WgsAddressCollection collection = new WgsAddressCollection();
			this.GetItems(ownerId, ownerTable, collection);
			return collection;
		}
		/// <summary>
		/// Appends every address owned by the given owner ID and table to the supplied collection.
		/// Existing entries are kept and no rows adds nothing.
		/// </summary>
		public override void GetItems(int ownerId, string ownerTable, WgsAddressCollection addresses)
		{
			using (OdbcCommand getAddresses = this.createGetAddressesCommand())
			{
				using (PoolAcquisition<OdbcConnection> acquisition = this.Source.Connections.AcquireDisposable())
				{
					getAddresses.Connection = acquisition.Item;
					// GetAddressParameters.Id (index 0) carries the owner ID here, matching the
					// OwnerID marker that comes first in createGetAddressesCommand.
					this.Source.SetRequiredParameter(getAddresses, (int)GetAddressParameters.Id, ownerId);
					this.Source.SetRequiredParameter(getAddresses, (int)GetAddressParameters.OwnerTable, ownerTable);
					using (OdbcDataReader reader = getAddresses.ExecuteReader())
					{
						while (reader.Read())
						{
							WgsAddress address = new WgsAddress();
							this.readAddress(reader, address);
							addresses.Add(address);
						}
					}
				}
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// Each create method returns an unconnected command whose parameter list is already in ?
		/// order; callers set values by index and attach a connection.
		/// </summary>
		private OdbcCommand createAddCommand()
		{
			OdbcCommand command = new OdbcCommand("insert into Addresses ([Name], OwnerTable, OwnerID, Address1, Address2, Address3, Address4, Town, County, Country, Postcode)" 
				+ " values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"); 															
			// The names passed here only label the parameters; position is what binds them to the
			// ? markers.
			this.Source.AddParameter(command, "Name",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerTable",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerID",		OdbcType.Int);
			this.Source.AddParameter(command, "Address1",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address2",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address3",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address4",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "Town",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "County",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Country",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "Postcode",		OdbcType.NVarChar);
			return command;
		}
		private OdbcCommand createDeleteCommand()
		{
			OdbcCommand command = new OdbcCommand("delete from Addresses where (ID = ?)");																
			this.Source.AddParameter(command, "ID",					OdbcType.Int);
			return command;
		}
		private OdbcCommand createDeleteAllCommand()
		{
			OdbcCommand command = new OdbcCommand("delete from Addresses where (OwnerID = ? and OwnerTable = ?)");																
			this.Source.AddParameter(command, "OwnerID",			OdbcType.Int);
			this.Source.AddParameter(command, "OwnerTable",			OdbcType.NVarChar);
			return command;
		}
		private OdbcCommand createExistsCommand()
		{
			OdbcCommand command = new OdbcCommand("select [ID] from Addresses where ([ID] = ?)");
			this.Source.AddParameter(command, "ID",						OdbcType.Int);
			return command;
		}
		private OdbcCommand createGetIdCommand()
		{
			// The first two markers carry Name and the last two carry OwnerId, so each nullable
			// value is compared either by equality or by both sides being null.
			OdbcCommand command = new OdbcCommand("select max([ID]) from Addresses where ((Name = ? or (? is null and Name is null)) and OwnerTable = ? and (OwnerID = ? or (? is null and OwnerID is null)))");
			this.Source.AddParameter(command, "Name",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "NameIsNull",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerTable",		OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerID",		OdbcType.Int);
			this.Source.AddParameter(command, "OwnerIDIsNull",	OdbcType.Int);
			return command;
		}
		private OdbcCommand createUpdateCommand()
		{
			// Sets every column including OwnerTable and OwnerId, so an update can move an address
			// to another owner.
			OdbcCommand command = new OdbcCommand("update Addresses set Name = ?, OwnerTable = ?, OwnerId = ?, Address1 = ?, Address2 = ?, Address3 = ?, Address4 = ?, Town = ?, County = ?, Country = ?, Postcode = ? where ([ID] = ? )");
			this.Source.AddParameter(command, "Name",				OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerTable",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "OwnerId",			OdbcType.Int);
			this.Source.AddParameter(command, "Address1",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address2",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address3",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Address4",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Town",				OdbcType.NVarChar);
			this.Source.AddParameter(command, "County",				OdbcType.NVarChar);
			this.Source.AddParameter(command, "Country",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "Postcode",			OdbcType.NVarChar);
			this.Source.AddParameter(command, "ID",					OdbcType.Int);
			return command;
		}
		private OdbcCommand createGetAddressCommand()
		{
			// The column order here must stay in step with the AddressField enum, because
			// readAddress reads by ordinal.
			OdbcCommand command = new OdbcCommand(@"select Id, Name, OwnerTable, OwnerId, Address1, Address2, Address3, Address4, Town, County, Country, Postcode
					from Addresses where ([ID] = ?)");
			this.Source.AddParameter(command, "ID",					OdbcType.Int);
			return command;
		}
		private OdbcCommand createGetAddressesCommand()
		{
			// Uses the same column list and order as the single-address select so both can share
			// readAddress.
			OdbcCommand command = new OdbcCommand(@"select  Id, Name, OwnerTable, OwnerId, Address1, Address2, Address3, Address4, Town, County, Country, Postcode
				from Addresses where (OwnerID = ? and OwnerTable = ?)");
			this.Source.AddParameter(command, "OwnerID",			OdbcType.Int);
			this.Source.AddParameter(command, "OwnerTable",			OdbcType.NVarChar);
			return command;
		}
		#endregion

		#region Reading
		/// <summary>
		/// Copies one row into the address by column ordinal. A string column that is DBNull leaves
		/// the existing property value in place, which matters when GetItem reuses an object.
		/// </summary>
		private void readAddress(OdbcDataReader reader, WgsAddress address)
		{
			// Id is read without a null check because it is the filter key of every select that
			// reaches this method.
			address.Id = reader.GetInt32((int)AddressField.Id);
			if (!reader.IsDBNull((int)AddressField.Name))
				address.Name = reader.GetString((int)AddressField.Name);
			if (!reader.IsDBNull((int)AddressField.OwnerTable))
				address.OwnerTable = reader.GetString((int)AddressField.OwnerTable);
			// Unlike the string columns, a null OwnerId is written through as null, so an earlier
			// value is cleared.
			if (!reader.IsDBNull((int)AddressField.OwnerId))
				address.OwnerId = reader.GetInt32((int)AddressField.OwnerId);
			else
				address.OwnerId = null;
			if (!reader.IsDBNull((int)AddressField.Address1))
				address.Address1 = reader.GetString((int)AddressField.Address1);
			if (!reader.IsDBNull((int)AddressField.Address2))
				address.Address2 = reader.GetString((int)AddressField.Address2);
			if (!reader.IsDBNull((int)AddressField.Address3))
				address.Address3 = reader.GetString((int)AddressField.Address3);
			if (!reader.IsDBNull((int)AddressField.Address4))
				address.Address4 = reader.GetString((int)AddressField.Address4);
			if (!reader.IsDBNull((int)AddressField.Town))
				address.City = reader.GetString((int)AddressField.Town);
			if (!reader.IsDBNull((int)AddressField.County))
				address.State = reader.GetString((int)AddressField.County);
			if (!reader.IsDBNull((int)AddressField.Country))
				address.Country = reader.GetString((int)AddressField.Country);
			if (!reader.IsDBNull((int)AddressField.Postcode))
				address.PostalCode = reader.GetString((int)AddressField.Postcode);
		}
		#endregion

		#region Constructors
		public WgsSqlAddressProvider()
		{
		}
		/// <summary>
		/// Sets the source at construction, so the provider is ready to use at once.
		/// </summary>
		public WgsSqlAddressProvider(WgsSqlProviderSource sqlSource)
		{
			this.Source = sqlSource;
		}
		#endregion

		#region Procedure column/parameter enums
		/// <summary>
		/// The enum values (0, 1, 2 and so on) are the parameter indices for the matching command,
		/// in the order of its ? markers.
		/// </summary>
		private enum AddParameters
		{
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
		}
		/// <summary>
		/// Shared by Delete and DeleteAll: Delete uses only index 0 for the row ID, and DeleteAll
		/// uses index 0 for the owner ID and index 1 for the owner table.
		/// </summary>
		private enum DeleteParameters
		{
			Id,
			OwnerTable,
		}
		private enum ExistsParameters
		{
			Id,
		}
		/// <summary>
		/// Five entries because Name and OwnerId each fill two markers in the get-ID query.
		/// </summary>
		private enum GetIdParameters
		{
			Name,
			NameIsNull,
			OwnerTable,
			OwnerId,
			OwnerIdIsNull,
		}
		/// <summary>
		/// Shared by GetItem and GetItems. Index 0 carries the row ID or the owner ID, depending on
		/// the command.
		/// </summary>
		private enum GetAddressParameters
		{
			Id,
			OwnerTable,
		}
		private enum UpdateParameters
		{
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
			Id,
		}
		/// <summary>
		/// Column ordinals of the two address select statements, from Id at 0 to Postcode at 11.
		/// </summary>
		private enum AddressField
		{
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
			Postcode,
		}
		#endregion
	}
}
