/*
 * Stores and reads phone numbers in the PhoneNumbers table through ODBC, each tied to an owner row
 * by OwnerTable and OwnerId. Every operation locks Source.Connection with TimedLock, builds its
 * command once and caches it, rebinds parameters by position through Source, calls
 * IncrementUsedTables(1) and executes. Add inserts a row and then finds the new ID with a max(ID)
 * lookup over name and owner. Update inserts instead when Id is 0, and readPhoneNumber turns
 * reader rows into WgsPhoneNumber objects for GetItem and GetItems.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	using System.Data;
	using System.Data.Odbc;
	using Priveren.Messaging.WorkgroupShare;

	public class WgsAccessPhoneNumberProvider : WgsPhoneNumberProvider
	{
		/// <summary>
		/// Null after the parameterless constructor, so Source must be assigned before any
		/// operation, or the first access to Source.Connection throws NullReferenceException.
		/// </summary>
		private WgsAccessProviderSource source;

		/// <summary>
		/// Each command is created on first use and then reused; its parameters are rebound on
		/// every call.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getPhoneNumberCommand;
		private OdbcCommand getPhoneNumbersCommand;
		private OdbcCommand updateCommand;

		/// <summary>
		/// Placeholder positions of the insert; ODBC binds '?' by position, so this order must
		/// match the column list in createAddCommand.
		/// </summary>
		private enum AddParameters
		{
			Name,
			OwnerTable,
			OwnerId,
			Number,
		}

		/// <summary>
		/// Delete binds position 0 with the row ID; DeleteAll binds position 0 with the owner ID
		/// and position 1 with the owner table.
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
		/// Name, OwnerTable and OwnerId give the positions of the ID lookup's three markers, in the
		/// order they appear in its where clause.
		/// </summary>
		private enum GetIdParameters
		{
			Name,
			OwnerTable,
			OwnerId,
			Number,
		}

		/// <summary>
		/// GetItems reuses these positions, with the owner ID at 0 and the owner table at 1.
		/// </summary>
		private enum GetPhoneNumberParameters
		{
			Id,
			OwnerTable,
		}

		/// <summary>
		/// Ordinals of the select lists in both get commands; readPhoneNumber reads by these
		/// numbers, so the two must stay in the same order.
		/// </summary>
		private enum PhoneNumberField
		{
			Id,
			Name,
			OwnerTable,
			OwnerId,
			Number,
		}

		/// <summary>
		/// The four set columns come first, then the ID from the where clause, as in the update
		/// statement.
		/// </summary>
		private enum UpdateParameters
		{
			Name,
			OwnerTable,
			OwnerId,
			Number,
			Id,
		}

		public WgsAccessPhoneNumberProvider()
		{
		}

		public WgsAccessPhoneNumberProvider(WgsAccessProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		public WgsAccessProviderSource Source
		{
			get { return this.source; }
			set { this.source = value; }
		}

		/// <summary>
		/// The insert and the ID lookup run inside one TimedLock.Lock scope on the shared
		/// connection. Unlike notes, no field is given a default value before the insert.
		/// </summary>
		public override void Add(WgsPhoneNumber phoneNumber)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.addCommand == null)
				{
					this.createAddCommand();
				}

				// Reassigned each call so the cached command follows the connection Source holds
				// now.
				this.addCommand.Connection = this.Source.Connection;

				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Name, phoneNumber.Name);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.OwnerTable, phoneNumber.OwnerTable);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.OwnerId, phoneNumber.OwnerId);
				this.Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Number, phoneNumber.Number);

				this.Source.IncrementUsedTables(1);

				this.addCommand.ExecuteNonQuery();

				// Get ID

				if (this.getIdCommand == null)
				{
					this.createGetIdCommand();
				}

				this.getIdCommand.Connection = this.Source.Connection;

				// The new ID is the largest ID among rows with this owner table and owner ID whose
				// Name equals the given name or is null. Example: adding Name "Work" for owner
				// ("Contacts", 7) returns the highest ID among rows for owner 7 in Contacts that
				// are named "Work" or unnamed.
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.Name, phoneNumber.Name);
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerTable, phoneNumber.OwnerTable);
				this.Source.SetOptionalParameter(this.getIdCommand, (int)GetIdParameters.OwnerId, phoneNumber.OwnerId);

				this.Source.IncrementUsedTables(1);

				// The boxed max(ID) is cast to int and written back into the caller's object.
				phoneNumber.Id = (int)this.getIdCommand.ExecuteScalar();
			}
		}

		public override void Delete(WgsPhoneNumber phoneNumber)
		{
			this.Delete(phoneNumber.Id);
		}

		/// <summary>
		/// Deletes the single row with this ID; an unknown ID deletes nothing.
		/// </summary>
		public override void Delete(int id)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.deleteCommand == null)
				{
					this.createDeleteCommand();
				}

				this.deleteCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.deleteCommand, (int)DeleteParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				this.deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes every phone number whose owner ID and owner table both match.
		/// </summary>
		public override void DeleteAll(int ownerId, string ownerTable)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.deleteAllCommand == null)
				{
					this.createDeleteAllCommand();
				}

				this.deleteAllCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.deleteAllCommand, (int)DeleteParameters.Id, ownerId);
				this.Source.SetRequiredParameter(this.deleteAllCommand, (int)DeleteParameters.OwnerTable, ownerTable);

				this.Source.IncrementUsedTables(1);

				this.deleteAllCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// ExecuteScalar returns null when no row has this ID, so the result is true only when a
		/// row is found.
		/// </summary>
		public override bool Exists(int id)
		{
			int? index = null;

			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.existsCommand == null)
				{
					this.createExistsCommand();
				}

				this.existsCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.existsCommand, (int)ExistsParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				index = (int?)this.existsCommand.ExecuteScalar();
			}

			return index != null;
		}

		/// <summary>
		/// Id 0 means the phone number was never stored, so it is inserted through Add, which sets
		/// its Id. Add runs while this lock scope is still open.
		/// </summary>
		public override void Update(WgsPhoneNumber phoneNumber)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (phoneNumber.Id == 0)
				{
					this.Add(phoneNumber);
					return;
				}

				if (this.updateCommand == null)
				{
					this.createUpdateCommand();
				}

				this.updateCommand.Connection = this.Source.Connection;

				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Name, phoneNumber.Name);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.OwnerTable, phoneNumber.OwnerTable);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.OwnerId, phoneNumber.OwnerId);
				this.Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Number, phoneNumber.Number);
				// Every column in the set list is overwritten from the object's current values;
				// only the ID is bound as required.
				this.Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.Id, phoneNumber.Id);

				this.Source.IncrementUsedTables(1);

				this.updateCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// When no row matches, the new object comes back with its default values.
		/// </summary>
		public override WgsPhoneNumber GetItem(int id)
		{
			var phoneNumber = new WgsPhoneNumber();
			this.GetItem(id, phoneNumber);
			return phoneNumber;
		}

		public override void GetItem(int id, WgsPhoneNumber phoneNumber)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.getPhoneNumberCommand == null)
				{
					this.createGetPhoneNumberCommand();
				}

				this.getPhoneNumberCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.getPhoneNumberCommand, (int)GetPhoneNumberParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = this.getPhoneNumberCommand.ExecuteReader())
				{
					// Reads at most the first row; with none, the supplied object is not touched.
					if (reader.Read())
					{
						this.readPhoneNumber(reader, phoneNumber);
					}
				}
			}
		}

		public override WgsPhoneNumberCollection GetItems(int ownerId, string ownerTable)
		{
			WgsPhoneNumberCollection phoneNumbers = new WgsPhoneNumberCollection();
			this.GetItems(ownerId, ownerTable, phoneNumbers);
			return phoneNumbers;
		}

		/// <summary>
		/// Adds to the caller's collection without clearing it first, so earlier contents remain.
		/// </summary>
		public override void GetItems(int ownerId, string ownerTable, WgsPhoneNumberCollection phoneNumbers)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.getPhoneNumbersCommand == null)
				{
					this.createGetPhoneNumbersCommand();
				}

				this.getPhoneNumbersCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(this.getPhoneNumbersCommand, (int)GetPhoneNumberParameters.Id, ownerId);
				this.Source.SetRequiredParameter(this.getPhoneNumbersCommand, (int)GetPhoneNumberParameters.OwnerTable, ownerTable);

				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = this.getPhoneNumbersCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						var phoneNumber = new WgsPhoneNumber();
						this.readPhoneNumber(reader, phoneNumber);
						phoneNumbers.Add(phoneNumber);
					}
				}
			}
		}

		private void createAddCommand()
		{
			this.addCommand = new OdbcCommand("insert into PhoneNumbers ([Name], OwnerTable, OwnerId, [Number]) values (?, ?, ?, ?)");

			this.Source.AddParameter(this.addCommand, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.addCommand, "Number", OdbcType.NVarChar);
		}

		private void createDeleteCommand()
		{
			this.deleteCommand = new OdbcCommand("delete from PhoneNumbers where (ID = ?)");

			this.Source.AddParameter(this.deleteCommand, "Id", OdbcType.Int);
		}

		private void createDeleteAllCommand()
		{
			this.deleteAllCommand = new OdbcCommand("delete from PhoneNumbers where (OwnerId = ? and OwnerTable = ?)");

			this.Source.AddParameter(this.deleteAllCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.deleteAllCommand, "OwnerTable", OdbcType.NVarChar);
		}

		private void createExistsCommand()
		{
			this.existsCommand = new OdbcCommand("select [ID] from PhoneNumbers where ([ID] = ?)");

			this.Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
		}

		private void createGetIdCommand()
		{
			// 'Name = ? or Name is null' also admits unnamed rows, while the owner table and owner
			// ID use plain equality.
			this.getIdCommand = new OdbcCommand("select max([ID]) from PhoneNumbers where ((Name = ? or Name is null) and OwnerTable = ? and OwnerId = ?)");

			this.Source.AddParameter(this.getIdCommand, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(this.getIdCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.getIdCommand, "OwnerId", OdbcType.Int);
		}

		private void createUpdateCommand()
		{
			this.updateCommand = new OdbcCommand("update PhoneNumbers set Name = ?, OwnerTable = ?, OwnerId = ?, [Number] = ? where ([ID] = ? )");

			this.Source.AddParameter(this.updateCommand, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.updateCommand, "Number", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "ID", OdbcType.Int);
		}

		private void createGetPhoneNumberCommand()
		{
			this.getPhoneNumberCommand = new OdbcCommand("select Id, Name, OwnerTable, OwnerId, Number from PhoneNumbers where ([ID] = ?)");

			this.Source.AddParameter(this.getPhoneNumberCommand, "ID", OdbcType.Int);
		}

		private void createGetPhoneNumbersCommand()
		{
			this.getPhoneNumbersCommand = new OdbcCommand("select Id, Name, OwnerTable, OwnerId, Number from PhoneNumbers where (OwnerId = ? and OwnerTable = ?)");

			this.Source.AddParameter(this.getPhoneNumbersCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.getPhoneNumbersCommand, "OwnerTable", OdbcType.NVarChar);
		}

		/// <summary>
		/// Name, OwnerTable and Number are assigned only when their columns are not null, so a
		/// reused object keeps its old strings for null columns. OwnerId, by contrast, is reset to
		/// null explicitly.
		/// </summary>
		private void readPhoneNumber(OdbcDataReader reader, WgsPhoneNumber phoneNumber)
		{
			phoneNumber.Id = reader.GetInt32((int)PhoneNumberField.Id);

			if (!reader.IsDBNull((int)PhoneNumberField.Name))
			{
				phoneNumber.Name = reader.GetString((int)PhoneNumberField.Name);
			}

			if (!reader.IsDBNull((int)PhoneNumberField.OwnerTable))
			{
				phoneNumber.OwnerTable = reader.GetString((int)PhoneNumberField.OwnerTable);
			}

			if (!reader.IsDBNull((int)PhoneNumberField.OwnerId))
			{
				phoneNumber.OwnerId = reader.GetInt32((int)PhoneNumberField.OwnerId);
			}
			else
			{
				phoneNumber.OwnerId = null;
			}

			if (!reader.IsDBNull((int)PhoneNumberField.Number))
			{
				phoneNumber.Number = reader.GetString((int)PhoneNumberField.Number);
			}
		}
	}
}
