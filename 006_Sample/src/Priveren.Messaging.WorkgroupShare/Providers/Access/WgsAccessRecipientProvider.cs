/*
 * Stores and reads recipient rows in the Access Recipients table, each row tied to an owner by an
 * OwnerTable name and an OwnerId. Every public operation locks the source's connection, builds its
 * parameterized OdbcCommand on first use and caches it, and rebinds it to Source.Connection before
 * each execution. It fills parameters by enum index through the source, and counts each execution
 * with IncrementUsedTables. Rows are turned into WgsRecipient objects by readRecipient, which
 * relies on every select listing its columns in RecipientField order.
 */
using System;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	internal class WgsAccessRecipientProvider : WgsRecipientProvider
	{
		public WgsAccessRecipientProvider(WgsAccessProviderSource source)
			: base()
		{
			this.Source = source;
		}

		/// <summary>
		/// Leaves Source null, and every operation dereferences Source, so it must be assigned
		/// before any call.
		/// </summary>
		public WgsAccessRecipientProvider()
			: base()
		{
		}

		public WgsAccessProviderSource Source
		{
			get;
			set;
		}

		public override WgsRecipientCollection GetItems(int ownerId, string ownerTable)
		{
			WgsRecipientCollection recipients = new WgsRecipientCollection();

			this.GetItems(ownerId, ownerTable, recipients);

			return recipients;
		}

		/// <summary>
		/// Appends matching rows to the given collection without clearing it first; no matches
		/// leaves it unchanged.
		/// </summary>
		public override void GetItems(int ownerId, string ownerTable, WgsRecipientCollection recipients)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.getRecipientsCommand == null)
				{
					createGetRecipientsCommand();
				}

				// Rebinding on every call lets the cached command follow a connection that was
				// replaced through Source.Connection.
				getRecipientsCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(getRecipientsCommand, (int)GetRecipientsParameters.OwnerId, ownerId);
				this.Source.SetRequiredParameter(getRecipientsCommand, (int)GetRecipientsParameters.OwnerTable, ownerTable);

				// Counted before execution, so a reset triggered here closes and reopens the
				// connection before the reader is opened.
				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = getRecipientsCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						WgsRecipient recipient = new WgsRecipient();

						this.readRecipient(reader, recipient);

						recipients.Add(recipient);
					}
				}
			}
		}

		/// <summary>
		/// Deletes every recipient row for one owner; the enum's Id member fills the OwnerID
		/// marker.
		/// </summary>
		public override void DeleteAll(int ownerId, string ownerTable)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				if (this.deleteAllCommand == null)
				{
					createDeleteAllCommand();
				}

				this.deleteAllCommand.Connection = this.Source.Connection;

				this.Source.SetRequiredParameter(deleteAllCommand, (int)DeleteAllParameters.Id, ownerId);
				this.Source.SetRequiredParameter(deleteAllCommand, (int)DeleteAllParameters.OwnerTable, ownerTable);

				this.Source.IncrementUsedTables(1);

				this.deleteAllCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Stamps Created and Modified with the same instant on both the object and the row. It
		/// then reads the new ID back with a second query under the same lock, which counts as a
		/// second use of the connection.
		/// </summary>
		public override void Add(WgsRecipient recipient)
		{
			DateTime rightNow;

			using (TimedLock.Lock(this.Source.Connection))
			{
				// Prepare the add command
				if (addCommand == null)
				{
					createAddCommand();
				}

				rightNow = DateTime.Now;
				// During daylight saving time the UTC value is moved forward one hour; outside it
				// plain UTC is stored. For example, a local time that converts to 09:00 UTC is
				// stored as 10:00 in summer and 09:00 in winter.
				if (rightNow.IsDaylightSavingTime())
				{
					rightNow = rightNow.ToUniversalTime().AddHours(1);
				}
				else
				{
					rightNow = rightNow.ToUniversalTime();
				}

				this.addCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.Name, recipient.Name);
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.OwnerTable, recipient.OwnerTable);
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.OwnerId, recipient.OwnerId);
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.Address, recipient.Address);
				recipient.Created = rightNow;
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.Created, recipient.Created);
				recipient.Modified = rightNow;
				this.Source.SetOptionalParameter(addCommand, (int)AddParameters.Modified, recipient.Modified);

				this.Source.IncrementUsedTables(1);

				this.addCommand.ExecuteNonQuery();

				// Prepare the get id command
				if (getIdCommand == null)
				{
					createGetIdCommand();
				}

				getIdCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerTable, recipient.OwnerTable);
				this.Source.SetOptionalParameter(getIdCommand, (int)GetIdParameters.OwnerId, recipient.OwnerId);

				this.Source.IncrementUsedTables(1);

				// The ID is taken as the largest ID among rows with this recipient's OwnerTable
				// and OwnerId, as defined by getIdCommand.
				recipient.Id = (int)this.getIdCommand.ExecuteScalar();
			}
		}

		public override void Delete(WgsRecipient recipient)
		{
			this.Delete(recipient.Id);
		}

		public override void Delete(int id)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				// Prepare the delete command
				if (this.deleteCommand == null)
				{
					createDeleteCommand();
				}

				this.deleteCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetRequiredParameter(deleteCommand, (int)DeleteParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				this.deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// ExecuteScalar returns null when no row matches, so the nullable cast gives no value and
		/// the method returns false; any found ID gives true.
		/// </summary>
		public override bool Exists(int id)
		{
			Int32? result;

			using (TimedLock.Lock(this.Source.Connection))
			{
				// Prepare the count command
				if (existsCommand == null)
				{
					createExistsCommand();
				}

				this.existsCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetRequiredParameter(existsCommand, (int)ExistsParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				result = (Int32?)this.existsCommand.ExecuteScalar();
			}

			return (result.HasValue);
		}

		public override WgsRecipient GetItem(int id)
		{
			WgsRecipient recipient = new WgsRecipient();
			GetItem(id, recipient);
			return recipient;
		}

		/// <summary>
		/// If no row has this ID, the recipient is left exactly as passed in; GetItem(int) then
		/// returns a fresh, unfilled WgsRecipient.
		/// </summary>
		public override void GetItem(int id, WgsRecipient recipient)
		{
			using (TimedLock.Lock(this.Source.Connection))
			{
				// Prepare the fetch command
				if (getRecipientCommand == null)
				{
					createGetRecipientCommand();
				}

				getRecipientCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetRequiredParameter(getRecipientCommand, (int)GetRecipientParameters.Id, id);

				this.Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = getRecipientCommand.ExecuteReader())
				{
					if (reader.Read())
					{
						this.readRecipient(reader, recipient);
					}
				}
			}
		}

		/// <summary>
		/// An Id of 0 is taken to mean a row not yet stored, so the call becomes an Add and the
		/// object receives its Created, Modified and Id from there.
		/// </summary>
		public override void Update(WgsRecipient recipient)
		{
			if (recipient.Id == 0)
			{
				this.Add(recipient);
				return;
			}

			DateTime rightNow;

			using (TimedLock.Lock(this.Source.Connection))
			{
				// Prepare the update command
				if (updateCommand == null)
				{
					createUpdateCommand();
				}

				// Same daylight saving adjustment as Add; only Modified is refreshed, and Created
				// in the row is left as it was.
				rightNow = DateTime.Now;
				if (rightNow.IsDaylightSavingTime())
				{
					rightNow = rightNow.ToUniversalTime().AddHours(1);
				}
				else
				{
					rightNow = rightNow.ToUniversalTime();
				}

				this.updateCommand.Connection = this.Source.Connection;

				// Set the parameters
				this.Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Name, recipient.Name);
				this.Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OwnerTable, recipient.OwnerTable);
				this.Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.OwnerId, recipient.OwnerId);
				this.Source.SetOptionalParameter(updateCommand, (int)UpdateParameters.Address, recipient.Address);
				// Id and Modified are required, so a null Modified would throw, but here it has
				// just been set.
				this.Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Id, recipient.Id);
				recipient.Modified = rightNow;
				this.Source.SetRequiredParameter(updateCommand, (int)UpdateParameters.Modified, recipient.Modified);

				this.Source.IncrementUsedTables(1);

				this.updateCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Parameter order must match both the ? markers in the insert and the AddParameters enum,
		/// since values are set by index.
		/// </summary>
		void createAddCommand()
		{
			addCommand = new OdbcCommand(@"insert into Recipients (Name, OwnerTable, OwnerId, Address, Created, Modified) values (?, ?, ?, ?, ?, ?)");
			this.Source.AddParameter(this.addCommand, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.addCommand, "Address", OdbcType.NVarChar);
			this.Source.AddParameter(this.addCommand, "Created", OdbcType.DateTime);
			this.Source.AddParameter(this.addCommand, "Modified", OdbcType.DateTime);
		}

		void createDeleteCommand()
		{
			deleteCommand = new OdbcCommand(@"delete from Recipients where (ID = ?)");
			this.Source.AddParameter(this.deleteCommand, "ID", OdbcType.Int);
		}

		void createDeleteAllCommand()
		{
			deleteAllCommand = new OdbcCommand(@"delete from Recipients where (OwnerID = ? and OwnerTable = ?)");
			this.Source.AddParameter(this.deleteAllCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.deleteAllCommand, "OwnerTable", OdbcType.NVarChar);
		}

		void createExistsCommand()
		{
			existsCommand = new OdbcCommand(@"select [ID] from Recipients where ([ID] = ?)");
			this.Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
		}

		void createGetIdCommand()
		{
			getIdCommand = new OdbcCommand(@"select max([ID]) from Recipients where (OwnerTable = ? and OwnerId = ?)");
			this.Source.AddParameter(this.getIdCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.getIdCommand, "OwnerId", OdbcType.Int);
		}

		void createUpdateCommand()
		{
			// Modified comes before the ID marker in this SQL, which is why UpdateParameters puts
			// Id last.
			updateCommand = new OdbcCommand(@"update Recipients set Name = ?, OwnerTable = ?, OwnerId = ?, Address = ?, Modified = ? where ([ID] = ?)");
			this.Source.AddParameter(this.updateCommand, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerTable", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "OwnerId", OdbcType.Int);
			this.Source.AddParameter(this.updateCommand, "Address", OdbcType.NVarChar);
			this.Source.AddParameter(this.updateCommand, "Modified", OdbcType.DateTime);
			this.Source.AddParameter(this.updateCommand, "ID", OdbcType.Int);
		}

		void createGetRecipientCommand()
		{
			// The column list order must match RecipientField, because readRecipient reads by
			// ordinal.
			getRecipientCommand = new OdbcCommand(@"select ID, Name, Address, OwnerTable, OwnerID, Created, Modified from Recipients where ([ID] = ?)");
			this.Source.AddParameter(this.getRecipientCommand, "ID", OdbcType.Int);
		}

		void createGetRecipientsCommand()
		{
			getRecipientsCommand = new OdbcCommand(@"select ID, Name, Address, OwnerTable, OwnerID, Created, Modified from Recipients where (OwnerID = ? and OwnerTable = ?)");
			this.Source.AddParameter(this.getRecipientsCommand, "OwnerID", OdbcType.Int);
			this.Source.AddParameter(this.getRecipientsCommand, "OwnerTable", OdbcType.NVarChar);
		}

		/// <summary>
		/// Id is read without a null check. Name, OwnerTable and Address keep their previous values
		/// when the column is NULL, whereas OwnerId, Created and Modified are explicitly set to
		/// null. A reused object can therefore keep stale strings from earlier reads.
		/// </summary>
		void readRecipient(OdbcDataReader reader, WgsRecipient recipient)
		{
			recipient.Id = reader.GetInt32((int)RecipientField.Id);

			if (!reader.IsDBNull((int)RecipientField.Name))
			{
				recipient.Name = reader.GetString((int)RecipientField.Name);
			}
			if (!reader.IsDBNull((int)RecipientField.OwnerTable))
			{
				recipient.OwnerTable = reader.GetString((int)RecipientField.OwnerTable);
			}
			if (!reader.IsDBNull((int)RecipientField.OwnerId))
			{
				recipient.OwnerId = reader.GetInt32((int)RecipientField.OwnerId);
			}
			else
			{
				recipient.OwnerId = null;
			}
			if (!reader.IsDBNull((int)RecipientField.Address))
			{
				recipient.Address = reader.GetString((int)RecipientField.Address);
			}
			if (!reader.IsDBNull((int)RecipientField.Created))
			{
				recipient.Created = reader.GetDateTime((int)RecipientField.Created);
			}
			else
			{
				recipient.Created = null;
			}
			if (!reader.IsDBNull((int)RecipientField.Modified))
			{
				recipient.Modified = reader.GetDateTime((int)RecipientField.Modified);
			}
			else
			{
				recipient.Modified = null;
			}
		}

		/// <summary>
		/// Built lazily by the create methods and reused for the life of the provider, always under
		/// the connection lock.
		/// </summary>
		OdbcCommand addCommand;
		OdbcCommand deleteCommand;
		OdbcCommand deleteAllCommand;
		OdbcCommand existsCommand;
		OdbcCommand getIdCommand;
		OdbcCommand updateCommand;
		OdbcCommand getRecipientCommand;
		OdbcCommand getRecipientsCommand;

		#region << parameter numbers >>

		/// <summary>
		/// Each enum gives the positional index of a parameter in the matching create method,
		/// counted from 0.
		/// </summary>
		enum AddParameters
		{
			Name,
			OwnerTable,
			OwnerId,
			Address,
			Created,
			Modified,
		}

		enum DeleteParameters
		{
			Id = 0,
		}

		enum DeleteAllParameters
		{
			/// <summary>
			/// Index 0 holds the owner ID, matching OwnerID first in the delete-all SQL.
			/// </summary>
			Id = 0,
			OwnerTable = 1,
		}

		enum ExistsParameters
		{
			Id,
		}

		enum GetIdParameters
		{
			OwnerTable = 0,
			OwnerId = 1,
		}

		enum UpdateParameters
		{
			Name,
			OwnerTable,
			OwnerId,
			Address,
			Modified,
			Id,
		}

		enum GetRecipientParameters
		{
			Id = 0,
			OwnerTable = 1,
		}

		enum GetRecipientsParameters
		{
			OwnerId = 0,
			OwnerTable = 1,
		}
		#endregion

		#region << field numbers >>
		/// <summary>
		/// Ordinals of the columns in the two select statements, in their listed order.
		/// </summary>
		enum RecipientField
		{
			Id,
			Name,
			Address,
			OwnerTable,
			OwnerId,
			Created,
			Modified,
		}
		#endregion
	}
}
