using System;
using System.Text;
using System.Data.Odbc;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
	public class WgsSqlNoteItemProvider : WgsNoteItemProvider
	{
		#region Member Variables
		private WgsSqlProviderSource source;
		#endregion // Member Variables

		/// <summary>
		/// These are created without a source; every method assigns Source before using them.
		/// </summary>
		WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();
		WgsSqlFolderProvider folderProvider = new WgsSqlFolderProvider();

		#region CoreManuscript Methods
		public WgsSqlNoteItemProvider()
		{
		}

		public WgsSqlNoteItemProvider(WgsSqlProviderSource accessSource)
		{
			this.Source = accessSource;
		}
		#endregion // CoreManuscript Methods

		#region Properties
		public WgsSqlProviderSource Source
		{
			get {return this.source;}
			set {this.source = value;}
		}
		#endregion // Properties

		#region Public Methods
		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will save a note to the database.
		/// </summary>
		/// <param name="note"></param>
		/// ------------------------------------------------------------------------
		public override void Add(WgsNoteItem note)
		{
			// The stamp is UTC, plus one hour when local time is in daylight saving. For example,
			// 14:00 local in summer at UTC+2 becomes 12:00 UTC and is stored as 13:00. Delete,
			// DeleteAll and Update compute the same value, and readNote passes stored values
			// through Utility.FixUTC_DST.
			DateTime now = DateTime.Now;
			if (now.IsDaylightSavingTime())
				now = now.ToUniversalTime().AddHours(1);
			else
				now = now.ToUniversalTime();

			using (OdbcCommand command = createAddCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					source.SetOptionalParameter(command, (int)AddParameters.Name, note.Name);
					// Created and Modified are written back to the caller's object, so it holds
					// the same timestamp that was stored.
					note.Created = now;
					source.SetOptionalParameter(command, (int)AddParameters.Created, note.Created);
					note.Modified = now;
					source.SetOptionalParameter(command, (int)AddParameters.Modified, note.Modified);
					source.SetOptionalParameter(command, (int)AddParameters.Owner, note.OwnerId);
					source.SetOptionalParameter(command, (int)AddParameters.Folder, note.Folder);
					source.SetRequiredParameter(command, (int)AddParameters.Private, note.Private);
					source.SetOptionalParameter(command, (int)AddParameters.Categories, note.Categories);
					source.SetOptionalParameter(command, (int)AddParameters.Color, note.Color);
					source.SetOptionalParameter(command, (int)AddParameters.Left, note.Left);
					source.SetOptionalParameter(command, (int)AddParameters.Top, note.Top);
					source.SetOptionalParameter(command, (int)AddParameters.Width, note.Width);
					source.SetOptionalParameter(command, (int)AddParameters.Height, note.Height);
					// Every add overwrites whatever message class the caller set, both in the row
					// and on the object. Update does the same.
					note.MessageClass = "IPM.StickyNote";
					source.SetOptionalParameter(command, (int)AddParameters.MessageClass, note.MessageClass);
					source.SetOptionalParameter(command, (int)AddParameters.Contacts, note.Contacts);
					command.ExecuteNonQuery();
				}
			}

			// The insert does not return the new key, so it is looked up afterwards as the highest
			// ID with the same owner, folder and name. If several notes share all three, the
			// newest one is taken.
			using (OdbcCommand command = createGetIdCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					source.SetOptionalParameter(command, (int)GetIdParameters.Owner, note.OwnerId);
					// The same owner value is bound twice, because "Owner = ?" is never true when
					// the value is null; the second marker feeds "? is null and Owner is null" so
					// a note without owner still finds its row. Folder works the same way on the
					// next two lines.
					source.SetOptionalParameter(command, (int)GetIdParameters.OwnerIsNull, note.OwnerId);
					source.SetOptionalParameter(command, (int)GetIdParameters.Folder, note.Folder);
					source.SetOptionalParameter(command, (int)GetIdParameters.FolderIsNull, note.Folder);
					source.SetRequiredParameter(command, (int)GetIdParameters.Name, note.Name);
					note.Id = (int)command.ExecuteScalar();
				}
			}

			// This must run after note.Id is assigned, because each child note is stamped with
			// this id as its OwnerId. Run earlier, a new item's children would be saved under the
			// id it had before the insert.
			updateNoteRelatedRecords(note);

			if (note.Folder != null)
			{
				// The folder's last-update time is only touched when the note belongs to a folder.
				this.folderProvider.Source = this.Source;
				this.folderProvider.SetLastItemUpdate((int)note.Folder, now);
			}
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will delete a note in the database.
		/// </summary>
		/// <param name="note"></param>
		/// ------------------------------------------------------------------------
		public override void Delete(WgsNoteItem note)
		{
			// Child notes are removed before the item row, while note.Id still identifies them.
			deleteNoteRelatedRecords(note);

			using (OdbcCommand command = createDeleteCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					source.SetRequiredParameter(command, (int)DeleteParameters.Id, note.Id);
					command.ExecuteNonQuery();
				}
			}

			if (note.Folder != null)
			{
				this.folderProvider.Source = this.Source;

				DateTime now = DateTime.Now;
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();

				this.folderProvider.SetLastItemUpdate((int)note.Folder, now);
			}
		}


		public override bool Exists(int id)
		{
			using (OdbcCommand command = createExistsCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					source.SetRequiredParameter(command, (int)ExistsParameters.Id, id);
					// ExecuteScalar returns null when no row matches, so a null result means the
					// id is absent.
					int? exists = (int?)command.ExecuteScalar();
					return (exists != null);
				}
			}
		}		
		
		public override void Delete(int id)
		{
			// GetItem returns a new object even when no row exists, and that object is passed to
			// Delete as is.
			WgsNoteItem note = GetItem(id);
			Delete(note);
		}
		

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will delete all notes within a given folder.
		/// </summary>
		/// <param name="folderId">The folderId to delete all items from</param>
		/// ------------------------------------------------------------------------
		public override void DeleteAll(int folderId)
		{
			// Each note is loaded only to remove its child notes; the rows themselves then go in
			// one delete by folder. Loading also fetches each note's children, which are
			// discarded.
			WgsNoteItemCollection notes = GetItems(folderId);
			foreach (WgsNoteItem note in notes)
				deleteNoteRelatedRecords(note);

			using (OdbcCommand command = createDeleteAllCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					// Index 0 is the only marker in createDeleteAllCommand, the folder id.
					source.SetRequiredParameter(command, 0, folderId);
					command.ExecuteNonQuery();
				}
			}

			// Unlike the per-note methods, the folder stamp is set here even when the folder held
			// no notes.
			this.folderProvider.Source = this.Source;
			DateTime now = DateTime.Now;
			if (now.IsDaylightSavingTime())
				now = now.ToUniversalTime().AddHours(1);
			else
				now = now.ToUniversalTime();
			this.folderProvider.SetLastItemUpdate(folderId, now);
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will update a note in the database.
		/// </summary>
		/// <param name="note"></param>
		/// ------------------------------------------------------------------------
		public override void Update(WgsNoteItem note)
		{
			// An id of 0 marks an item that was never saved, so it is inserted instead.
			if (note.Id == 0)
				this.Add(note);
			else
			{
				DateTime now = DateTime.Now;
				if (now.IsDaylightSavingTime())
					now = now.ToUniversalTime().AddHours(1);
				else
					now = now.ToUniversalTime();

				// Child notes are saved before the item row is updated, so a failure in the update
				// leaves the children already changed.
				updateNoteRelatedRecords(note);

				using (OdbcCommand command = createUpdateCommand())
				{
					using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
					{
						command.Connection = acq.Item;
						source.SetOptionalParameter(command, (int)UpdateParameters.Name, note.Name);
						note.Modified = now;
						source.SetOptionalParameter(command, (int)UpdateParameters.Modified, note.Modified);
						source.SetOptionalParameter(command, (int)UpdateParameters.Owner, note.OwnerId);
						source.SetOptionalParameter(command, (int)UpdateParameters.Folder, note.Folder);
						source.SetRequiredParameter(command, (int)UpdateParameters.Private, note.Private);
						source.SetOptionalParameter(command, (int)UpdateParameters.Categories, note.Categories);
						source.SetOptionalParameter(command, (int)UpdateParameters.Color, note.Color);
						source.SetOptionalParameter(command, (int)UpdateParameters.Left, note.Left);
						source.SetOptionalParameter(command, (int)UpdateParameters.Top, note.Top);
						source.SetOptionalParameter(command, (int)UpdateParameters.Width, note.Width);
						source.SetOptionalParameter(command, (int)UpdateParameters.Height, note.Height);
						note.MessageClass = "IPM.StickyNote";
						source.SetOptionalParameter(command, (int)UpdateParameters.MessageClass, note.MessageClass);
						source.SetOptionalParameter(command, (int)UpdateParameters.Contacts, note.Contacts);
						source.SetRequiredParameter(command, (int)UpdateParameters.Id, note.Id);
						command.ExecuteNonQuery();
					}
				}
				if (note.Folder != null)
				{
					this.folderProvider.Source = this.Source;
					this.folderProvider.SetLastItemUpdate((int)note.Folder, now);
				}
			}
		}
		#endregion // Public Methods

		#region Getters

		public override WgsNoteItem GetItem(int id)
		{
			WgsNoteItem note = new WgsNoteItem();
			GetItem(id, note);
			return note;
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will get a single note based on an id.
		/// </summary>
		/// <param name="id">The primary key of the note.</param>
		/// <param name="note">The note object that is being filled.</param>
		/// ------------------------------------------------------------------------
		public override void GetItem(int id, WgsNoteItem note)
		{
			using (OdbcCommand command = createGetNoteCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					command.Parameters[0].Value = id;
					using (OdbcDataReader reader = command.ExecuteReader())
					{
						// When no row matches, the passed note keeps its previous values. Child
						// notes are still loaded using whatever Id it holds.
						if (reader.Read())
							readNote(reader, note);
					}
				}
			}
			noteProvider.Source = this.Source;
			noteProvider.GetItems(note.Id, "NoteItems", note.Notes);
		}

		public override WgsNoteItemCollection GetItems(int folderId)
		{
			WgsNoteItemCollection notes = new WgsNoteItemCollection();
			GetItems(folderId, notes);
			return notes;
		}

		public override WgsNoteItemCollection GetModifiedItems(int folderId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		public override WgsNoteItemCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void GetItems(int folderId, WgsNoteItemCollection notes)
		{
			using (OdbcCommand command = createGetNotesCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					command.Parameters[0].Value = folderId;
					using (OdbcDataReader reader = command.ExecuteReader())
					{
						if (reader.HasRows)
						{
							while (reader.Read())
							{
								WgsNoteItem note = new WgsNoteItem();
								readNote(reader, note);
								notes.Add(note);
							}
						}
					}
				}
			}

			// Child notes are fetched only after this command's connection has been released. Each
			// note costs one more query.
			foreach (WgsNoteItem note in notes)
			{
				noteProvider.Source = this.Source;
				noteProvider.GetItems(note.Id, "NoteItems", note.Notes);
			}
		}


		public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsNoteItemCollection notes)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsNoteItemCollection notes)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override int GetItemCount(int folderId)
		{
			using (OdbcCommand command = createGetItemCountCommand())
			{
				using (PoolAcquisition<OdbcConnection> acq = source.Connections.AcquireDisposable())
				{
					command.Connection = acq.Item;
					source.SetRequiredParameter(command, (int)GetItemCountParameter.Folder, folderId);
					return (int)command.ExecuteScalar();
				}
			}
		}

		public override int GetItemCount(int folderId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region Private Enumerations
		/// <summary>
		/// These are the order of the returned columns.
		/// This list only represents the order the columns
		/// will appear in as a result of an action such
		/// as a SELECT.
		/// </summary>
		private enum NoteField
		{
			Id = 0,
			Name = 1,
			Created = 2,
			Modified = 3,
			Owner = 4,
			Folder = 5,
			Private = 6,
			Categories = 7,
			Color = 8,
			Left = 9,
			Top = 10,
			Width = 11,
			Height = 12,
			Contacts = 13,
			MessageClass = 14
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum GetNoteParameters
		{
			Id = 0
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum AddParameters
		{
			Name = 0,
			Created = 1,
			Modified = 2,
			Owner = 3,
			Folder = 4,
			Private = 5,
			Categories = 6,
			Color = 7,
			Left = 8,
			Top = 9,
			Width = 10,
			Height = 11,
			MessageClass = 12,
			Contacts = 13,
		}
		
		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum DeleteParameters
		{
			Id = 0
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum ExistsParameters
		{
			Id = 0
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum UpdateParameters
		{
			Name = 0,
			Modified = 1,
			Owner = 2,
			Folder = 3,
			Private = 4,
			Categories = 5,
			Color = 6,
			Left = 7,
			Top = 8,
			Width = 9,
			Height = 10,
			MessageClass = 11,
			Contacts = 12,
			Id = 13,
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum GetIdParameters
		{
			Owner = 0,
			OwnerIsNull = 1,
			Folder = 2,
			FolderIsNull = 3,
			Name = 4
		}

		/// <summary>
		/// This list represents the parameters in the order
		/// they will be executed to the underlying data
		/// source.
		/// </summary>
		private enum GetItemCountParameter
		{
			Folder = 0,
			Create = 1
		}
		#endregion // Private Enumerations

		#region Private Helper Methods

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create an add command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommand object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createAddCommand()
		{
			// The column order here must match AddParameters; the types must match the values
			// bound in Add.
			return new OdbcCommand("insert into NoteItems ([Name], [Created], [Modified], [Owner], [Folder], [Private], [Categories], [Color], [Left], [Top], [Width], [Height], [MessageClass], [Contacts]) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)")
				{
					Parameters =
					{	
						{ "Name", OdbcType.NVarChar},
						{ "Created", OdbcType.DateTime},
						{ "Modified", OdbcType.DateTime},
						{ "Owner", OdbcType.Int},
						{ "Folder", OdbcType.Int},
						{ "Private", OdbcType.Bit},
						{ "Categories", OdbcType.NVarChar},
						{ "Color", OdbcType.Int},
						{ "Left", OdbcType.Int},
						{ "Top", OdbcType.Int},
						{ "Width", OdbcType.Int},
						{ "Height", OdbcType.Int},
						{ "MessageClass", OdbcType.NVarChar},
						{ "Contacts", OdbcType.NVarChar},
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create a delete command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createDeleteCommand()
		{
			return new OdbcCommand(
				"delete from NoteItems where (ID = ?)")
				{
					Parameters =
					{
						{ "Id", OdbcType.Int},
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create a delete all command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createDeleteAllCommand()
		{
			return new OdbcCommand(
				"delete from NoteItems where (Folder = ?)")
				{
					Parameters =
					{
						{ "FolderId", OdbcType.Int },
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create an exists command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createExistsCommand()
		{
			OdbcCommand comm = new OdbcCommand("select [ID] from NoteItems where ([ID] = ?)");
			source.AddParameter(comm, "ID", OdbcType.Int);
			return comm;
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create an get ID command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createGetIdCommand()
		{
			return new OdbcCommand(
				"select max([ID]) from NoteItems where ((Owner = ? or (? is null and Owner is null)) and (Folder = ? or (? is null and Folder is null)) and Name = ?)")
				{
					Parameters =
					{
						{ "Owner", OdbcType.Int},
						{ "OwnerIsNull", OdbcType.Int},
						{ "Folder", OdbcType.Int},
						{ "FolderIsNull", OdbcType.Int},
						{ "Name", OdbcType.NVarChar},
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create an update command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createUpdateCommand()
		{
			// ID is the last marker, after all the set values, matching UpdateParameters.Id = 13.
			return new OdbcCommand(
			"update [NoteItems] set [Name] = ?, [Modified] = ?, [Owner] = ?, [Folder] = ?, [Private] = ?, [Categories] = ?, [Color] = ?, [Left] = ?, [Top] = ?, [Width] = ?, [Height] = ?, [MessageClass] = ?, [Contacts] = ? where ([ID] = ? )")
				{
					Parameters =
					{
						{ "Name", OdbcType.NVarChar},
						{ "Modified", OdbcType.DateTime},
						{ "Owner", OdbcType.Int},
						{ "Folder", OdbcType.Int},
						{ "Private", OdbcType.Bit},
						{ "Categories", OdbcType.NVarChar},
						{ "Color", OdbcType.Int},
						{ "Left", OdbcType.Int},
						{ "Top", OdbcType.Int},
						{ "Width", OdbcType.Int},
						{ "Height", OdbcType.Int},
						{ "MessageClass", OdbcType.NVarChar},
						{ "Contacts", OdbcType.NVarChar},
						{ "ID", OdbcType.Int},
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create a get note command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createGetNoteCommand()
		{
			return new OdbcCommand(
				"select Id, Name, Created, Modified, Owner, Folder, Private, Categories, Color, [Left], [Top], Width, Height, Contacts, MessageClass \r\n\t\t\t\t\tfrom NoteItems where ([ID] = ?)")
				{
					Parameters =
					{
						{ "ID", OdbcType.Int}
					}
				};
		}

		/// ------------------------------------------------------------------------
		/// <summary>
		/// This method will create a get notes command for the given data provider.
		/// </summary>
		/// <returns>An OdbcCommnad object.</returns>
		/// ------------------------------------------------------------------------
		private OdbcCommand createGetNotesCommand()
		{
			return new OdbcCommand(
				"select Id, Name, Created, Modified, Owner, Folder, Private, Categories, Color, [Left], [Top], Width, Height, Contacts, MessageClass \r\n\t\t\t\t\tfrom NoteItems where (Folder = ?)")
				{
					Parameters =
					{
						{ "Folder", OdbcType.Int}
					}
				};
		}

		private OdbcCommand createGetItemCountCommand()
		{
			OdbcCommand comm = new OdbcCommand("select count(ID) from NoteItems " +
				" where (Folder = ?)");
			source.AddParameter(comm, "Folder", OdbcType.Int);
			
			return comm;
		}

		/// <summary>
		/// Fills note from the current row by the fixed positions in NoteField.
		/// </summary>
		private void readNote(OdbcDataReader reader, WgsNoteItem note)
		{
			note.Id = reader.GetInt32((int)NoteField.Id);
			// Name, Categories, MessageClass and Contacts are left unchanged when the column is
			// null, not cleared. A reused note object can keep old text from an earlier read.
			if (!reader.IsDBNull((int)NoteField.Name))
				note.Name = reader.GetString((int)NoteField.Name);
			if (!reader.IsDBNull((int)NoteField.Created))
				note.Created = Utility.FixUTC_DST(reader.GetDateTime((int)NoteField.Created));
			else
				note.Created = null;
			if (!reader.IsDBNull((int)NoteField.Modified))
				note.Modified = Utility.FixUTC_DST(reader.GetDateTime((int)NoteField.Modified));
			else
				note.Modified = null;
			if (!reader.IsDBNull((int)NoteField.Owner))
				note.OwnerId = reader.GetInt32((int)NoteField.Owner);
			else
				note.OwnerId = null;
			if (!reader.IsDBNull((int)NoteField.Folder))
				note.Folder = reader.GetInt32((int)NoteField.Folder);
			else
				note.Folder = null;
			// Private is read without a null check, so a null column throws here.
			note.Private = reader.GetBoolean((int)NoteField.Private);
			if (!reader.IsDBNull((int)NoteField.Categories))
				note.Categories = reader.GetString((int)NoteField.Categories);
			if (!reader.IsDBNull((int)NoteField.Color))
				note.Color = reader.GetInt32((int)NoteField.Color);
			else
				note.Color = null;
			if (!reader.IsDBNull((int)NoteField.Left))
				note.Left = reader.GetInt32((int)NoteField.Left);
			else
				note.Left = null;
			if (!reader.IsDBNull((int)NoteField.Top))
				note.Top = reader.GetInt32((int)NoteField.Top);
			else
				note.Top = null;
			if (!reader.IsDBNull((int)NoteField.Width))
				note.Width = reader.GetInt32((int)NoteField.Width);
			else
				note.Width = null;
			if (!reader.IsDBNull((int)NoteField.Height))
				note.Height = reader.GetInt32((int)NoteField.Height);
			else
				note.Height = null;
			if (!reader.IsDBNull((int)NoteField.MessageClass))
				note.MessageClass = reader.GetString((int)NoteField.MessageClass);
			if (!reader.IsDBNull((int)NoteField.Contacts))
				note.Contacts = reader.GetString((int)NoteField.Contacts);
		}

		/// <summary>
		/// This is a convenience method that contains the hard coded logic to add or update each
		/// sub object.
		/// </summary>
		/// <param name="noteItem"></param>
		private void updateNoteRelatedRecords(WgsNoteItem noteItem)
		{
			noteProvider.Source = this.Source;

			// Delete all removed items
			foreach (WgsNote note in noteItem.Notes.DeletedItems)
				noteProvider.Delete(note);
			noteItem.Notes.ClearDeletedItems();

			// Add/Update all items
			foreach (WgsNote note in noteItem.Notes)
			{
				// Every remaining child is re-tied to this item and table before saving. This also
				// covers children created before the item had an id.
				note.OwnerId = noteItem.Id;
				note.OwnerTable = "NoteItems";
				noteProvider.Update(note);
			}
		}

		/// <summary>
		/// This is a convenience method that contains the hard coded logic to delete each
		/// sub object related to the given note.
		/// </summary>
		/// <param name="note"></param>
		private void deleteNoteRelatedRecords(WgsNoteItem note)
		{
			noteProvider.Source = this.Source;
			noteProvider.DeleteAll(note.Id, "NoteItems");
		}

		#endregion // Private Helper Methods
	}
}
