using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// Provides methods to add, update, delete and retrieve collections of <see cref="WgsPhoneNumber"/>.
    /// </summary>
    /// <remarks>
    /// Use this provider through the <see cref="WgsDataAccess.GetProvider{T}()"/> method.
    /// </remarks>
    public class WgsSqlPhoneNumberProvider : WgsPhoneNumberProvider
    {
        private OdbcCommand updateCommand;

        /// <summary>
        /// Every operation reads Source.Connections, so Source must be assigned before any call
        /// when the parameterless constructor is used.
        /// </summary>
        private WgsSqlProviderSource source;

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlPhoneNumberProvider"/> class.
        /// </summary>
        public WgsSqlPhoneNumberProvider()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlPhoneNumberProvider"/> class with a reference to an open <see cref="WgsSqlProviderSource"/>
        /// </summary>
        public WgsSqlPhoneNumberProvider(WgsSqlProviderSource accessSource)
        {
            Source = accessSource;
        }

        /// <summary>
        /// Gets or sets the SQL source to be used by the provider.
        /// </summary>
        public WgsSqlProviderSource Source
        {
            get { return source; }
            set { source = value; }
        }
        
        /// <summary>
        /// Adds the phone number row to the source table and fills the Id property with its key.
        /// </summary>
         public override void Add(WgsPhoneNumber phoneNumber)
        {
            // insert the phone number
            using (OdbcCommand command = createAddCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                // The command runs on the pooled connection held by this acquisition. Both are
                // disposed when the block ends, even on an exception.
                command.Connection = acquire.Item;

                // set all parameters except id
                Source.SetOptionalParameter(command, (int)AddParameters.Name, phoneNumber.Name);
                Source.SetOptionalParameter(command, (int)AddParameters.OwnerTable, phoneNumber.OwnerTable);
                Source.SetOptionalParameter(command, (int)AddParameters.OwnerId, phoneNumber.OwnerId);
                Source.SetOptionalParameter(command, (int)AddParameters.Number, phoneNumber.Number);

                // The insert returns no key, so the next block looks it up.
                command.ExecuteNonQuery();
            }

            // select the id of the inserted phone number
            using (OdbcCommand command = createGetIdCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                // The lookup gets its own command and acquisition. Its scalar is cast to int, so a
                // database null from max (no matching row) throws.
                command.Connection = acquire.Item;

                // set Name, OwnerTable, OwnerId parameters
                Source.SetOptionalParameter(command, (int)GetIdParameters.Name, phoneNumber.Name);
                // Name, OwnerTable and OwnerId are each bound twice, once for '=' and once for the
                // 'is null' test. Number is not part of the match, so two rows with the same Name
                // and owner resolve to the higher ID.
                Source.SetOptionalParameter(command, (int)GetIdParameters.NameNull, phoneNumber.Name);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerTable, phoneNumber.OwnerTable);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerTableNull, phoneNumber.OwnerTable);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerId, phoneNumber.OwnerId);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerIdNull, phoneNumber.OwnerId);

                // set the id field of the phone number row
                phoneNumber.Id = (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes the specified <see cref="WgsPhoneNumber"/> from the source.
        /// </summary>
        /// <param name="phoneNumber"></param>
        public override void Delete(WgsPhoneNumber phoneNumber)
        {
            Delete(phoneNumber.Id);
        }

        /// <summary>
        /// Deletes the specified <see cref="WgsPhoneNumber"/> from the source.
        /// </summary>
        /// <param name="id"></param>
        public override void Delete(int id)
        {
            // delete the phone number
            using (OdbcCommand command = createDeleteCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;

                // set the Id for the parameter
                Source.SetRequiredParameter(command, (int)DeleteParameters.Id, id);
                command.ExecuteNonQuery();
            }
        }

        public override void DeleteAll(int ownerId, string ownerTable)
        {
            // delete the phone numbers of the owner
            using (OdbcCommand command = createDeleteAllCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                // DeleteParameters.Id is index 0, which in the delete-all command is the OwnerId
                // placeholder. Index 1 is OwnerTable.
                Source.SetRequiredParameter(command, (int)DeleteParameters.Id, ownerId);
                Source.SetRequiredParameter(command, (int)DeleteParameters.OwnerTable, ownerTable);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns whether a row corresponding to the specified id exists in the source.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override bool Exists(int id)
        {
            int? result = null;
            using (OdbcCommand command = createExistsCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                Source.SetRequiredParameter(command, (int)ExistsParameters.Id, id);

                // use nullable int to get around ExecuteScalar not returning null on database null
                result = (int?)command.ExecuteScalar();
            }
            // With no matching row ExecuteScalar returns null, so Exists is false.
            return result != null;
        }

        /// <summary>
        /// Updates the specified phone number in the source. If the phone number id is 0, the phone number is added instead.
        /// </summary>
        /// <param name="phoneNumber"></param>
        public override void Update(WgsPhoneNumber phoneNumber)
        {
            // if this is a new phone number, just add it
            if (phoneNumber.Id == 0)
            {
                // Add inserts the row and writes the new Id back onto the same object.
                Add(phoneNumber);
                return;
            }

            // update the phone number
            using (OdbcCommand command = createUpdateCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;

                // set the optional parameters and the phone number id
                Source.SetOptionalParameter(command, (int)UpdateParameters.Name, phoneNumber.Name);
                Source.SetOptionalParameter(command, (int)UpdateParameters.OwnerTable, phoneNumber.OwnerTable);
                Source.SetOptionalParameter(command, (int)UpdateParameters.OwnerId, phoneNumber.OwnerId);
                Source.SetOptionalParameter(command, (int)UpdateParameters.Number, phoneNumber.Number);
                // Id is bound last because its placeholder is in the where clause, after the four
                // set columns.
                Source.SetRequiredParameter(command, (int)UpdateParameters.Id, phoneNumber.Id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the phone number identified by the specified id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override WgsPhoneNumber GetItem(int id)
        {
            // If no row has this id, the returned object keeps its default values and no exception
            // is raised.
            WgsPhoneNumber email = new WgsPhoneNumber();
            GetItem(id, email);
            return email;
        }

        /// <summary>
        /// Fills the specified <see cref="WgsPhoneNumber"/> from the phone number identified by the specified id.
        /// </summary>
        /// <param name="id">id of the phone number</param>
        /// <param name="phoneNumber">the phone number to fill by reference</param>
        public override void GetItem(int id, WgsPhoneNumber phoneNumber)
        {
            using (OdbcCommand command = createGetPhoneNumberCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                Source.SetRequiredParameter(command, (int)GetPhoneNumberParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read. When none comes back, the object is left as the
                    // caller passed it.
                    if (reader.Read())
                    {
                        readPhoneNumber(reader, phoneNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of phone numbers belonging to the specified owner.
        /// </summary>
        /// <param name="ownerId">id of the phone number's owner</param>
        /// <param name="ownerTable">name of the phone number's owner table</param>
        /// <returns></returns>
        public override WgsPhoneNumberCollection GetItems(int ownerId, string ownerTable)
        {
            WgsPhoneNumberCollection phoneNumbers = new WgsPhoneNumberCollection();
            GetItems(ownerId, ownerTable, phoneNumbers);
            return phoneNumbers;
        }

        /// <summary>
        /// Fills the specified collection of phone numbers belonging to the specified owner.
        /// </summary>
        /// <param name="ownerId">id of the phone number's owner</param>
        /// <param name="ownerTable">name of the phone number's owner table</param>
        /// <param name="phoneNumbers">the collection of phone numbers</param>
        public override void GetItems(int ownerId, string ownerTable, WgsPhoneNumberCollection phoneNumbers)
        {
            using (OdbcCommand command = createGetPhoneNumbersCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                // Index 0 of GetPhoneNumberParameters binds the OwnerId placeholder here, and
                // index 1 binds OwnerTable.
                Source.SetRequiredParameter(command, (int)GetPhoneNumberParameters.Id, ownerId);
                Source.SetRequiredParameter(command, (int)GetPhoneNumberParameters.OwnerTable, ownerTable);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Rows are appended to the caller's collection, and entries already in it are
                    // kept.
                    while (reader.Read())
                    {
                        WgsPhoneNumber phoneNumber = new WgsPhoneNumber();
                        readPhoneNumber(reader, phoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                }
            }
        }

        private OdbcCommand createAddCommand()
        {
            // ODBC binds '?' placeholders by position, so these AddParameter calls and
            // AddParameters must follow the insert's column order.
            OdbcCommand command = new OdbcCommand("insert into PhoneNumbers ([Name], OwnerTable, " +
                "OwnerId, [Number]) " +
                "values (?, ?, ?, ?)");
            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "Number", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand command = new OdbcCommand("delete from PhoneNumbers where (ID = ?)");
            Source.AddParameter(command, "Id", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteAllCommand()
        {
            // A null OwnerId or OwnerTable never satisfies '=', so rows without an owner are never
            // deleted here.
            OdbcCommand command = new OdbcCommand("delete from PhoneNumbers where (OwnerId = ? and OwnerTable = ?)");
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            OdbcCommand command = new OdbcCommand("select [ID] from PhoneNumbers where ([ID] = ?)");
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            // The row just inserted is taken to be the highest ID with the same Name and owner. '?
            // is null and x is null' lets a null argument match a null column.
            OdbcCommand command = new OdbcCommand("select max([ID]) from PhoneNumbers where ((Name = ? or (? is null and Name is null)) and " +
                "(OwnerTable = ? or (? is null and OwnerTable is null)) and (OwnerId = ? or (? is null and OwnerId is null)))");
            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "NameNull", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTableNull", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "OwnerIdNull", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand command = new OdbcCommand("update PhoneNumbers set Name = ?, OwnerTable = ?, " +
                "OwnerId = ?, [Number] = ? " +
                "where ([ID] = ? )");
            Source.AddParameter(command, "Name", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "Number", OdbcType.NVarChar);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetPhoneNumberCommand()
        {
            // The column order here defines PhoneNumberField, and reordering it requires
            // reordering the enum.
            OdbcCommand command = new OdbcCommand("select Id, Name, OwnerTable, " +
                "OwnerId, Number from PhoneNumbers where ([ID] = ?)");
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetPhoneNumbersCommand()
        {
            OdbcCommand command = new OdbcCommand("select Id, Name, OwnerTable, " +
                "OwnerId, Number from PhoneNumbers where (OwnerId = ? and OwnerTable = ?)");
            Source.AddParameter(command, "OwnerId", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);

            return command;
        }

        /// <summary>
        /// Name, OwnerTable and Number are assigned only when the column is not null, so earlier
        /// values survive a null column. OwnerId is reset to null instead.
        /// </summary>
        private void readPhoneNumber(OdbcDataReader reader, WgsPhoneNumber phoneNumber)
        {
            // set the id property
            phoneNumber.Id = reader.GetInt32((int)PhoneNumberField.Id);

            // set the name property
            if (!reader.IsDBNull((int)PhoneNumberField.Name))
            {
                phoneNumber.Name = reader.GetString((int)PhoneNumberField.Name);
            }

            // set the ownertable property
            if (!reader.IsDBNull((int)PhoneNumberField.OwnerTable))
            {
                phoneNumber.OwnerTable = reader.GetString((int)PhoneNumberField.OwnerTable);
            }

            // set the ownerid property
            if (!reader.IsDBNull((int)PhoneNumberField.OwnerId))
            {
                phoneNumber.OwnerId = reader.GetInt32((int)PhoneNumberField.OwnerId);
            }
            else
            {
                phoneNumber.OwnerId = null;
            }

            // set the number property
            if (!reader.IsDBNull((int)PhoneNumberField.Number))
            {
                phoneNumber.Number = reader.GetString((int)PhoneNumberField.Number);
            }
        }

        /// <summary>
        /// Parameter indexes for createAddCommand, in the insert's column order.
        /// </summary>
        private enum AddParameters
        {
            Name,
            OwnerTable,
            OwnerId,
            Number
        }

        /// <summary>
        /// Shared by Delete and DeleteAll. Index 0 is ID in one command and OwnerId in the other.
        /// </summary>
        private enum DeleteParameters
        {
            Id,
            OwnerTable
        }

        private enum ExistsParameters
        {
            Id
        }

        /// <summary>
        /// Indexes into createGetIdCommand. Each matched value has a second slot for its 'is null'
        /// test.
        /// </summary>
        private enum GetIdParameters
        {
            Name,
            NameNull,
            OwnerTable,
            OwnerTableNull,
            OwnerId,
            OwnerIdNull,
            Number
        }

        /// <summary>
        /// Used by GetItem and GetItems. In the get-phone-numbers command, Id (index 0) binds
        /// OwnerId.
        /// </summary>
        private enum GetPhoneNumberParameters
        {
            Id,
            OwnerTable
        }

        /// <summary>
        /// Ordinals of the select lists in createGetPhoneNumberCommand and
        /// createGetPhoneNumbersCommand.
        /// </summary>
        private enum PhoneNumberField
        {
            Id,
            Name,
            OwnerTable,
            OwnerId,
            Number
        }

        private enum UpdateParameters
        {
            Name,
            OwnerTable,
            OwnerId,
            Number,
            Id     // id parameter comes last, in the where clause
        }
    }
}
