/*
 * Stores and loads folder records in a Folders table over ODBC, turning each row into a WgsFolder
 * and each WgsFolder back into positional command parameters. Every public call builds a fresh
 * command, borrows a pooled connection from Source for just that statement, and disposes both, so
 * Source must be set before any call. Deleting a folder walks down through its subfolders first,
 * then clears its items through the matching item provider, then removes its own row.
 * GetSharedFolders merges folders reached through ACL entries with the subfolders that inherit
 * them, keeping the highest access level per folder and rebuilding subfolder counts.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
	public class WgsSqlFolderProvider : WgsFolderProvider
	{
		/// <summary>
		/// Position of each value in the insert command; ODBC binds "?" markers by position, not by
		/// name, so this order must match both the column list in createAddCommand and the order
		/// its parameters are added.
		/// </summary>
		private enum AddParameters
		{
			Name,
			Parent,
			Owner,
			ItemTable,
			SystemFolder,
			InheritParentAccess,
			Created,
			Modified,
			SpecialType,
			LastItemUpdate,
			SyncFolder,
			Rule,
			MoveToPublicFolder,
			Minutes,
			Validity,
            Subscribed,
            NoSelect
		}
		/// <summary>
		/// Index 0 is the only marker in the delete-by-ID statement.
		/// </summary>
		private enum DeleteParamters
		{
			Id
		}
		private enum ExistsParameters
		{
			Id
		}
		/// <summary>
		/// Column positions in every folder SELECT used by readFolder; any query read through
		/// readFolder must list its columns in exactly this order, ending with SubfolderCount at
		/// position 18.
		/// </summary>
		private enum FoldersField
		{
			Id, 
			Name, 
			Parent, 
			Owner, 
			ItemTable, 
			SystemFolder, 
			InheritParentAccess, 
			Created, 
			Modified, 
			SpecialType, 
			LastItemUpdate,
            SyncFolder,
            Rule,
            MoveToPublicFolder,
            Minutes,
            Validity,
            Subscribed,
            NoSelect,
            SubfolderCount
		}
		/// <summary>
		/// Index of the single ID marker in createGetFolderCommand.
		/// </summary>
		private enum GetFolderParameters
		{
			Id
		}
		/// <summary>
		/// Marker positions for createGetFoldersByTypeCommand; GetItems(ownerId) also uses Owner
		/// here for createGetFoldersCommand, which has Owner as its only marker at position 0.
		/// </summary>
		private enum GetFoldersByTypeParameters
		{
			Owner,
			ItemTable
		}
		/// <summary>
		/// Marker positions for createGetIdCommand, shared by Add and GetFolderId; the five values
		/// together are what locate a folder's ID.
		/// </summary>
		private enum GetIdParameters
		{
			Name,
			Parent,
			Owner,
			ItemTable,
            SystemFolder
		}
		/// <summary>
		/// Marker positions for createGetRootFoldersByTypeCommand: owner at 0, item table at 1.
		/// </summary>
		private enum GetRootFoldersByTypeParameters
		{
			Owner,
			ItemTable
		}
		private enum GetRootFoldersParameters
		{
			Owner
		}
		/// <summary>
		/// Marker positions for createGetSubFoldersByTypeCommand, where Parent takes the ID of the
		/// folder whose children are wanted.
		/// </summary>
		private enum GetSubFoldersByTypeParameters
		{
			Owner,
			Parent,
			ItemTable
		}
		private enum GetSubFoldersParameters
		{
			Owner,
			Parent
		}
		/// <summary>
		/// Marker positions for createLastItemUpdateCommand: the new timestamp first, then the ID
		/// in the WHERE clause.
		/// </summary>
		private enum LastItemUpdateParamters
		{
			LastItemUpdate,
			Id
		}
		/// <summary>
		/// Column positions for the shared-folder queries: the same 19 columns as FoldersField,
		/// followed by OwnerName at 19 and AccessLevel at 20, which readSharedFolder reads after
		/// readFolder.
		/// </summary>
		private enum PublicFoldersField
		{
			Id, 
			Name, 
			Parent, 
			Owner, 
			ItemTable, 
			SystemFolder, 
			InheritParentAccess, 
			Created, 
			Modified, 
			SpecialType, 
			LastItemUpdate,
            SyncFolder,
            Rule,
            MoveToPublicFolder,
            Minutes,
            Validity,
            Subscribed,
            NoSelect,
            SubfolderCount,
			OwnerName,
			AccessLevel
		}
		/// <summary>
		/// Marker positions for createUpdateCommand; there is no Created entry, so updates leave
		/// the creation time as stored, and Id comes last because it fills the WHERE clause.
		/// </summary>
		private enum UpdateParameters
		{
			Name, 
			Parent, 
			Owner, 
			ItemTable, 
			SystemFolder, 
			InheritParentAccess,
            Modified,
            SpecialType,
			LastItemUpdate,
			SyncFolder,
            Rule,
            MoveToPublicFolder,
            Minutes,
            Validity,
            Subscribed,
            NoSelect,
            Id
		}
			
		/// <summary>
		/// Item providers created on first use by deleteFolderContents and kept for later deletes;
		/// each is re-pointed at this provider's Source before use.
		/// </summary>
		private WgsSqlAppointmentProvider appointmentProvider;
		private WgsSqlContactProvider contactProvider;
		private WgsSqlNoteItemProvider noteItemProvider;
		private WgsSqlJournalEntryProvider journalProvider;
		private WgsSqlTaskProvider taskProvider;

		public WgsSqlProviderSource source;
		/// <summary>
		/// Leaves Source null; it has to be assigned before any method that runs a command.
		/// </summary>
		public WgsSqlFolderProvider()
        {
        }

		/// <summary>
		/// Binds the provider to the source whose connection pool and parameter helpers every
		/// command here uses.
		/// </summary>
		public WgsSqlFolderProvider(WgsSqlProviderSource accessSource)
		{
			this.Source = accessSource;
		}

		public WgsSqlProviderSource Source
		{
			get
			{
				return source;
			}
			set
			{
				source = value;
			}
		}


		/// <summary>
		/// Fourteen markers for createGetSharedFoldersCommand, one per "?" across its UNION
		/// branches; GetSharedFolders fills every one with the same user ID, because positional
		/// markers cannot be reused within one statement.
		/// </summary>
		private enum GetSharedFolderParameters
		{
			UserID0,
			UserID1,
			UserID2,
			UserID3,
			UserID4,
			UserID5,
			UserID6,
			UserID7,
			UserID8,
			UserID9,
			UserID10,
			UserID11,
			UserID12,
			UserID13
		}
		/// <summary>
		/// Marker positions for createGetSystemFoldersCommand, whose SQL lists Owner before
		/// ItemTable.
		/// </summary>
		private enum getSystemFoldersParameters
		{
			Owner,
			ItemType
		}

		/// <summary>
		/// Inserts a folder and writes its new ID back onto the object, using three statements,
		/// each on its own pooled connection: a system-folder check, the insert, and an ID lookup
		/// by the same values just inserted. SystemFolder, Created and Modified on the passed
		/// folder are changed as a side effect.
		/// </summary>
		public override void Add(WgsFolder folder)
		{
			using(OdbcCommand systemFoldersCommand = createGetSystemFoldersCommand())			
			{
				// The item type fills position 1 and the owner position 0, matching "Owner = ? and
				// ItemTable = ?" even though the calls are written in the other order.
				this.Source.SetOptionalParameter(systemFoldersCommand, (int) getSystemFoldersParameters.ItemType, folder.FolderType);
				this.Source.SetOptionalParameter(systemFoldersCommand, (int) getSystemFoldersParameters.Owner, folder.Owner);

				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					systemFoldersCommand.Connection = connection.Item;

					object secondFolderCheck = systemFoldersCommand.ExecuteScalar();

					// ExecuteScalar yields null when no row matches, so the first folder an owner
					// creates for a given item type is marked as that owner's system folder; when
					// one already exists, SystemFolder keeps whatever the caller set.
					if (secondFolderCheck == null)
					{
						folder.SystemFolder = true;
					}
				}
			}				

			// Builds the creation stamp from local time: during daylight saving time the value is
			// converted to UTC and then moved one hour later, otherwise it is plain UTC. For local
			// 14:00 in a zone one hour ahead of UTC, with two hours during daylight time, that
			// gives 13:00 in both seasons.
			DateTime folderCreatedTime = DateTime.Now;
			if(folderCreatedTime.IsDaylightSavingTime())
			{
				folderCreatedTime = folderCreatedTime.ToUniversalTime().AddHours(1);
			}
			else
			{
				folderCreatedTime = folderCreatedTime.ToUniversalTime();
			}

			// Each value goes into the position named by AddParameters, so adding a column means
			// changing the enum, the SQL column list and createAddCommand together.
			using( OdbcCommand addCommand = createAddCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					addCommand.Connection = connection.Item;
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Name, folder.Name);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Parent, folder.Parent);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Owner, folder.Owner);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.ItemTable, folder.FolderType);
					this.Source.SetRequiredParameter(addCommand, (int) AddParameters.SystemFolder, folder.SystemFolder);
					this.Source.SetRequiredParameter(addCommand, (int) AddParameters.InheritParentAccess, folder.InheritParentAccess);
					// The same stamp goes to Created and Modified, so a new folder starts with
					// both equal.
					folder.Created = folderCreatedTime;
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Created, folder.Created);
					folder.Modified = folderCreatedTime; // folder.Modified is set as well, so it's not null
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Modified, folder.Modified);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.SpecialType, folder.SpecialType);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.LastItemUpdate, folder.LastItemUpdate);
					this.Source.SetRequiredParameter(addCommand, (int) AddParameters.SyncFolder, folder.SyncFolder);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Rule, folder.Rule);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.MoveToPublicFolder, folder.MoveToPublicFolder);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Minutes, folder.Minutes);
					this.Source.SetOptionalParameter(addCommand, (int) AddParameters.Validity, folder.Validity);
					this.Source.SetRequiredParameter(addCommand, (int) AddParameters.Subscribed, folder.Subscribed);
					this.Source.SetRequiredParameter(addCommand, (int) AddParameters.NoSelect, folder.NoSelect);

					addCommand.ExecuteNonQuery();
				}
			}

			// The insert statement returns no ID, so the new row is found again by name, parent,
			// owner, item type and system flag; ExecuteScalar gives the ID of the first row that
			// matches all five.
			using( OdbcCommand getIdCommand = createGetIdCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getIdCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Name, folder.Name);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Parent,folder.Parent);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Owner, folder.Owner);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.ItemTable, folder.FolderType);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.SystemFolder, folder.SystemFolder);

					// The cast expects a boxed int; if no row matched, ExecuteScalar gives null
					// and the cast throws.
					folder.Id = (int)getIdCommand.ExecuteScalar();
				}
			}
		}
		/// <summary>
		/// Removes a folder and everything below it depth-first: each subfolder is deleted through
		/// this same method before the folder's own items and row go, so children are gone before
		/// their parent.
		/// </summary>
		public override void Delete(WgsFolder folder)
		{
			// Subfolders are found through GetSubFolders, so only children with the same owner and
			// one of the four item types named in that query are removed by this recursion.
			this.deleteSubFolders(folder);
			// Items are cleared by folder type before the row is deleted, while folder.Id still
			// identifies the folder.
			this.deleteFolderContents(folder);

			using( OdbcCommand deleteCommand = createDeleteCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					deleteCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(deleteCommand, (int) DeleteParamters.Id, folder.Id);

					deleteCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// GetItem returns a folder object even when no row matches or the row's type is outside
		/// the four listed types; the delete then runs with the values that object holds.
		/// </summary>
		public override void Delete(int id)
		{
			WgsFolder folder = this.GetItem(id);

			this.Delete(folder);
		}
		/// <summary>
		/// Clears items folder by folder and then removes all of the owner's folder rows in one
		/// statement.
		/// </summary>
		public override void DeleteAll(int ownerId)
		{
			// GetItems(ownerId) only returns the four item types named in its query, so only those
			// folders have their contents cleared here, while the delete below removes every
			// folder row with this owner.
			WgsFolderCollection folders = this.GetItems(ownerId);

			foreach(WgsFolder folder in folders)
			{
				this.deleteFolderContents(folder);			
			}

			using( OdbcCommand deleteAllCommand = createDeleteAllCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					deleteAllCommand.Connection = connection.Item;
					// Position 0 is the only marker, the Owner in the WHERE clause.
					this.Source.SetRequiredParameter(deleteAllCommand, 0, ownerId);

					deleteAllCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Reports whether a folder row with this ID exists, regardless of owner or item type.
		/// </summary>
		public override bool Exists(int id)
		{
			using( OdbcCommand existsCommand = createExistsCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					existsCommand.Connection = connection.Item;

					this.Source.SetRequiredParameter(existsCommand, 0, id);
					// ExecuteScalar returns null when the query yields no row, which is the false
					// case.
					object returnVal = existsCommand.ExecuteScalar();

					return returnVal != null;
				}
			}
		}
		/// <summary>
		/// Writes every column except Created back to the row with the folder's ID, stamping
		/// Modified with the current time converted the same way as in Add.
		/// </summary>
		public override void Update(WgsFolder folder)
		{
			// An ID of 0 marks a folder not saved yet, so it is inserted instead and receives its
			// ID there.
			if(folder.Id == 0)
			{
				this.Add(folder);
				return;
			}

			// Same daylight-saving handling as the Created stamp in Add, so Created and Modified
			// values stay comparable.
			DateTime folderUpdatedTime = DateTime.Now;
			if(folderUpdatedTime.IsDaylightSavingTime())
			{
				folderUpdatedTime = folderUpdatedTime.ToUniversalTime().AddHours(1);
			}
			else
			{
				folderUpdatedTime = folderUpdatedTime.ToUniversalTime();
			}

			using( OdbcCommand updateCommand = createUpdateCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					updateCommand.Connection = connection.Item;
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Name, folder.Name);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Parent, folder.Parent);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Owner, folder.Owner);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.ItemTable, folder.FolderType);
					this.Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.SystemFolder, folder.SystemFolder);
					this.Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.InheritParentAccess, folder.InheritParentAccess);
					folder.Modified = folderUpdatedTime; // folder.Modified is set as well
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Modified, folder.Modified);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.SpecialType, folder.SpecialType);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.LastItemUpdate, folder.LastItemUpdate);
					this.Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.SyncFolder, folder.SyncFolder);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Rule, folder.Rule);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.MoveToPublicFolder, folder.MoveToPublicFolder);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Minutes, folder.Minutes);
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Validity, folder.Validity);
					this.Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.Subscribed, folder.Subscribed);
					this.Source.SetRequiredParameter(updateCommand, (int) UpdateParameters.NoSelect, folder.NoSelect);
					// Id fills the final marker, the WHERE clause, so it must stay last in both
					// UpdateParameters and createUpdateCommand.
					this.Source.SetOptionalParameter(updateCommand, (int) UpdateParameters.Id, folder.Id);

					updateCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Builds a folder with owner name empty and full access level, the defaults for a user's
		/// own folder, then loads it; those two values stay because readFolder never sets them.
		/// </summary>
		public override WgsFolder GetItem(int id)
		{
			WgsFolder folder = new WgsFolder();
			folder.OwnerName = string.Empty;
			folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

			this.GetItem(id, folder);

			return folder;
		}
		/// <summary>
		/// Fills an existing folder object from the row with this ID; when no row matches, or the
		/// row's item type is not one of Contacts, Appointments, Tasks or NoteItems, the object is
		/// left unchanged.
		/// </summary>
		public override void GetItem(int id, WgsFolder folder)
		{
			using( OdbcCommand getFolderCommand = createGetFolderCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getFolderCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getFolderCommand, (int) GetFolderParameters.Id, id);

					using( OdbcDataReader reader = getFolderCommand.ExecuteReader() )
					{
						// ID is the key, so at most one row is read.
						if(reader.Read())
						{
							this.readFolder(reader, folder);
						}
					}
				}
			}
		}
		/// <summary>
		/// Looks up a folder ID from the same five values Add uses, returning 0 rather than
		/// throwing when no row matches; callers can treat 0 as "not found", since Update also
		/// treats 0 as unsaved.
		/// </summary>
		public override int GetFolderId(string name, int owner, int parent, string folderType, bool systemFolder)
		{
			object returnVal = null;
		
			using( OdbcCommand getIdCommand = createGetIdCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getIdCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Name, name);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Parent, parent);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.Owner, owner);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.ItemTable, folderType);
					this.Source.SetRequiredParameter(getIdCommand, (int) GetIdParameters.SystemFolder, systemFolder);

					returnVal = getIdCommand.ExecuteScalar();
				}

				// A null result means no matching row; a matching row's boxed ID is unboxed as
				// Int32.
				if(returnVal != null)
				{
					return (Int32)returnVal;
				}
				else
				{
					return 0;
				}
			}
		}
		/// <summary>
		/// Returns true only when a Folders row has this ID and SystemFolder set, which is the flag
		/// Add sets on an owner's first folder of a type.
		/// </summary>
		public override bool IsDefaultFolder(int id)
		{
			QueryHelperField idField = new QueryHelperField();
			idField.Name = "Id";
			idField.OdbcType = OdbcType.Int;

			QueryHelperField flagField = new QueryHelperField();
			flagField.Name = "SystemFolder";
			flagField.OdbcType = OdbcType.Bit;

			// The helper is given the Folders table, equality conditions on Id and SystemFolder,
			// and Id as the selected column; only whether a row comes back matters.
			QueryHelperReader queryHelper = new QueryHelperReader(this.Source, "Folders", null);
			queryHelper.AddWhereParam(idField, id, "=") ;
			queryHelper.AddWhereParam(flagField, true, "=");
			queryHelper.AddParam(idField);

            // The connection is acquired before the command is built, and both are released when
            // the reader finishes, including on the early return.
            using (PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = queryHelper.GetCommand())
                {
                    command.Connection = connection.Item;

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            return true;
                    }
                }
            }

			return false;
		}
		/// <summary>
		/// Returns all of an owner's folders of the four listed item types, each with empty owner
		/// name and full access level.
		/// </summary>
		public override WgsFolderCollection GetItems(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetItems(ownerId, folders);

			return folders;
		}
		/// <summary>
		/// Appends to the given collection without clearing it, so existing entries stay and a
		/// second call adds duplicates.
		/// </summary>
		public override void GetItems(int ownerId, WgsFolderCollection folders)
		{
			using( OdbcCommand getFoldersCommand = createGetFoldersCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getFoldersCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getFoldersCommand, (int) GetFoldersByTypeParameters.Owner, ownerId);

					// SubfolderCount comes from a subquery counting every row whose Parent is this
					// folder, whatever its owner or item type.
					using( OdbcDataReader reader = getFoldersCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();
							folder.OwnerName = string.Empty;
							folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, folder);
							folders.Add(folder);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the owner's folders of one item type, each with empty owner name and full access
		/// level.
		/// </summary>
		public override WgsFolderCollection GetItems(int ownerId, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetItems(ownerId, itemTableName, folders);

			return folders;
		}
		/// <summary>
		/// Unlike the untyped overload, this query does not limit the type to the four listed
		/// values, so any ItemTable value, such as Journal, can be requested.
		/// </summary>
		public override void GetItems(int ownerId, string itemTableName, WgsFolderCollection folders)
		{
			using( OdbcCommand getFoldersByTypeCommand = createGetFoldersByTypeCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getFoldersByTypeCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getFoldersByTypeCommand, (int) GetFoldersByTypeParameters.Owner, ownerId);
					this.Source.SetRequiredParameter(getFoldersByTypeCommand, (int) GetFoldersByTypeParameters.ItemTable, itemTableName);

					using( OdbcDataReader reader = getFoldersByTypeCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();
							folder.OwnerName = string.Empty;
							folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, folder);
							folders.Add(folder);
						}
					}
				}
			}
		}
		public override WgsFolderCollection GetModifiedItems(int ownerId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public override void GetModifiedItems(int ownerId, DateTime rangeStart, WgsFolderCollection collection)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public override WgsFolderCollection GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public override void GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd, WgsFolderCollection collection)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// Returns the direct children of the folder that share its owner and have one of the four
		/// listed item types.
		/// </summary>
		public override WgsFolderCollection GetSubFolders(WgsFolder folder)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSubFolders(folder, folders);

			return folders;
		}
		/// <summary>
		/// Appends rows whose Parent equals folder.Id and whose Owner equals folder.Owner;
		/// deleteSubFolders relies on this to find what it recursively deletes.
		/// </summary>
		public override void GetSubFolders(WgsFolder folder, WgsFolderCollection subFolders)
		{
			using( OdbcCommand getSubFoldersCommand = createGetSubFoldersCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getSubFoldersCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getSubFoldersCommand, (int) GetSubFoldersParameters.Owner, folder.Owner);
					this.Source.SetRequiredParameter(getSubFoldersCommand, (int) GetSubFoldersParameters.Parent, folder.Id);

					using( OdbcDataReader reader = getSubFoldersCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder subFolder = new WgsFolder();
							subFolder.OwnerName = string.Empty;
							subFolder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, subFolder);
							subFolders.Add(subFolder);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns direct children of one item type that share the folder's owner.
		/// </summary>
		public override WgsFolderCollection GetSubFolders(WgsFolder folder, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSubFolders(folder, itemTableName, folders);

			return folders;
		}
		/// <summary>
		/// Appends children matched on owner, parent ID and an exact item type, without the
		/// four-type limit.
		/// </summary>
		public override void GetSubFolders(WgsFolder folder, string itemTableName, WgsFolderCollection subFolders)
		{
			using( OdbcCommand getSubFoldersByTypeCommand = createGetSubFoldersByTypeCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getSubFoldersByTypeCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getSubFoldersByTypeCommand, (int) GetSubFoldersByTypeParameters.Owner, folder.Owner);
					this.Source.SetRequiredParameter(getSubFoldersByTypeCommand, (int) GetSubFoldersByTypeParameters.Parent, folder.Id);
					this.Source.SetRequiredParameter(getSubFoldersByTypeCommand, (int) GetSubFoldersByTypeParameters.ItemTable, itemTableName);

					using( OdbcDataReader reader = getSubFoldersByTypeCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder subFolder = new WgsFolder();
							subFolder.OwnerName = string.Empty;
							subFolder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, subFolder);
							subFolders.Add(subFolder);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the owner's top-level folders of the four listed types.
		/// </summary>
		public override WgsFolderCollection GetRootFolders(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetRootFolders(ownerId, folders);

			return folders;
		}
		/// <summary>
		/// A folder counts as top level when its Parent column equals 0; rows whose Parent is NULL
		/// are not returned here.
		/// </summary>
		public override void GetRootFolders(int ownerId, WgsFolderCollection folders)
		{
			using( OdbcCommand getRootFoldersCommand = createGetRootFoldersCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getRootFoldersCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getRootFoldersCommand, (int) GetRootFoldersParameters.Owner, ownerId);

					using( OdbcDataReader reader = getRootFoldersCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();
							folder.OwnerName = string.Empty;
							folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, folder);
							folders.Add(folder);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the owner's top-level folders of one item type.
		/// </summary>
		public override WgsFolderCollection GetRootFolders(int ownerId, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetRootFolders(ownerId, itemTableName, folders);

			return folders;
		}
		/// <summary>
		/// Position 0 holds the owner and position 1 the item table; the first call borrows the
		/// Owner value from getSystemFoldersParameters, which is also 0.
		/// </summary>
		public override void GetRootFolders(int ownerId, string itemTableName, WgsFolderCollection folders)
		{
			using( OdbcCommand getRootFoldersByTypeCommand = createGetRootFoldersByTypeCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					getRootFoldersByTypeCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(getRootFoldersByTypeCommand, (int) getSystemFoldersParameters.Owner, ownerId);
					this.Source.SetRequiredParameter(getRootFoldersByTypeCommand, (int) GetRootFoldersByTypeParameters.ItemTable, itemTableName);

					using( OdbcDataReader reader = getRootFoldersByTypeCommand.ExecuteReader() )
					{
						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();
							folder.OwnerName = string.Empty;
							folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

							this.readFolder(reader, folder);
							folders.Add(folder);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the given timestamp as is, without the UTC handling Add and Update apply to
		/// Created and Modified.
		/// </summary>
		public override void SetLastItemUpdate(int id, DateTime dateTime)
		{
			using( OdbcCommand lastItemUpdateCommand = this.createLastItemUpdateCommand() )
			{
				using( PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable() )
				{
					lastItemUpdateCommand.Connection = connection.Item;
					this.Source.SetRequiredParameter(lastItemUpdateCommand, (int) LastItemUpdateParamters.LastItemUpdate, dateTime);
					this.Source.SetRequiredParameter(lastItemUpdateCommand, (int) LastItemUpdateParamters.Id, id);

					lastItemUpdateCommand.ExecuteNonQuery();
				}
			}
		}

		public override int GetItemCount(int ownerId)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public override int GetItemCount(int ownerId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Returns folders other users have made visible to this user, together with subfolders
		/// that inherit that sharing.
		/// </summary>
		public override WgsFolderCollection GetSharedFolders(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSharedFolders(ownerId, folders);

			return folders;
		}

		/// <summary>
		/// Merges folders visible to the user into the given collection in three steps. Folders
		/// already in the collection take part in duplicate checks and in parent lookups for
		/// subfolder counts, but only folders added by this call are searched for inheriting
		/// children.
		/// </summary>
		public override void GetSharedFolders(int ownerId, WgsFolderCollection folders)
		{
			int currentCount = 0;

			// Maps folder ID to the instance already in the list so repeated rows update one
			// object; Dictionary.Add throws if the passed collection holds two folders with the
			// same ID.
			Dictionary<int, WgsFolder> existingFolders = new Dictionary<int,WgsFolder>();
			
			foreach (WgsFolder folder in folders)
			{
				existingFolders.Add(folder.Id, folder);
			}

			// Overall process:
			// Step 1: Get first-level sharing where sharing was done directly with the current user
			// Step 2: For all objects found in (1), see if they have sub-objects that inherit the sharing
			// Step 3: Set child counts for each object and move objects without a listed parent to root


			// Step 1: Get first-level sharing where sharing was done directly with the current user

			// Query:
			// Folders that the selected user has access to either...
			// 1. via sharing with the user directly...
				// OR...
			// 2. via sharing with a group the user is a member of...
			
			using(OdbcCommand getSharedFolders = createGetSharedFoldersCommand())
			{
				using(PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable())
				{
					getSharedFolders.Connection = connection.Item;
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID0, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID1, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID2, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID3, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID4, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID5, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID6, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID7, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID8, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID9, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID10, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID11, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID12, ownerId);
					this.Source.SetRequiredParameter(getSharedFolders, (int)GetSharedFolderParameters.UserID13, ownerId);					

					// Remembers where newly found folders will start in the list; Step 2 begins
					// its search from this index.
					currentCount = folders.Count;

					using(OdbcDataReader reader = getSharedFolders.ExecuteReader())
					{
						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();

							this.readSharedFolder(reader, folder);

							WgsFolder existingFolder ;

							// The UNION only merges identical rows, so a folder reached through
							// two grants with different access levels comes back twice; comparing
							// the enum values keeps the larger one.
							if (existingFolders.TryGetValue(folder.Id, out existingFolder))
							{
								// If the retrieved folder already exists in the list, then we may need to only re-set the access level
								// In some cases, a user may have access to a subfolder with a given sharing setting but share to him at
								// a parent folder level may be REDUCED (or eliminated altogether).  When this happens, the folder WILL 
								// be returned in the results but with a different access level than for the shared subfolder.  The higher
								// access share should be the one used.


								if (existingFolder.AccessLevel < folder.AccessLevel) 
								{
									existingFolder.AccessLevel = folder.AccessLevel;
								}
							}
							else
							{
								// The the folder is not in the list yet, add it
								folders.Add(folder);
								existingFolders.Add(folder.Id, folder);
							}
						}
					}
				}
			}

			// Step 2: For all objects found in (1), see if they have sub-objects that inherit the sharing

			// This bit of code finds subfolders that inherit the permissions from a shared parent folder.
			// Each pass queries the children of the folders added in the previous pass, so it goes as many
			// levels deep as needed.  When a pass no longer returns any new folders there is no need to dig deeper.

			using(OdbcCommand getSharedSubFolders = new OdbcCommand())
			{
				using(PoolAcquisition<OdbcConnection> connection = this.Source.Connections.AcquireDisposable())
				{
					OdbcDataReader reader = null;

					// Keep searching deeper into the results until a pass through of the query returns no results
					getSharedSubFolders.Connection = connection.Item;

					StringBuilder queryBuilder = new StringBuilder();

					// Each pass searches the children of folders added since the last pass; the
					// inner loop moves currentCount to the old count, so the loop stops after a
					// pass that adds nothing. With three folders from Step 1 (IDs 10, 11, 12),
					// pass one asks for children of 10, 11 and 12; if it adds 20 and 21, pass two
					// asks for their children; an empty result ends the loop.
					while (currentCount < folders.Count)
					{
						// The builder is reused between passes, so it is cleared before each new
						// statement.
						queryBuilder.Clear();

						// The column order matches FoldersField so readFolder can read these rows;
						// SubfolderCount is fixed at 0 here and computed in Step 3 instead.
						queryBuilder.Append(
							"SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
							"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
							"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
							"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount ");
						queryBuilder.Append("FROM Folders ");
						// Only children that inherit their parent's access are followed down, and
						// only of the four item types the rest of this class works with.
						queryBuilder.Append("WHERE InheritParentAccess <> 0 ");
                        queryBuilder.Append(" AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')");
						queryBuilder.Append("  AND Parent IN (");
						
						// The IDs are ints written straight into the SQL text, so the statement
						// has no markers and the parameter collection is never used.
						for (/*Leave the current count in place*/; currentCount < folders.Count; currentCount++)
						{
							WgsFolder folder = folders[currentCount];

							queryBuilder.Append(folder.Id);

							// A separator follows every ID except the last one of this pass, so
							// with IDs 10, 11 and 12 the list reads "10, 11, 12".
							if (currentCount < folders.Count - 1)
							{
								queryBuilder.Append(", ");
							}
						}
						
						queryBuilder.Append(")");

						getSharedSubFolders.CommandText = queryBuilder.ToString();

						// One reader is opened per pass and closed before the same command and
						// connection run the next pass.
						reader = getSharedSubFolders.ExecuteReader();

						while(reader.Read())
						{
							WgsFolder folder = new WgsFolder();
							this.readFolder(reader, folder);

							// Each child's Parent is one of the IDs just listed in the IN clause,
							// and those were all added to the dictionary, so this lookup finds its
							// parent.
							WgsFolder parent = existingFolders[folder.Parent.Value];

							WgsFolder existingFolder;

							// A child takes its owner name and access level from the shared
							// parent, since the plain folder query returns neither.
							folder.OwnerName = parent.OwnerName;
							folder.AccessLevel = parent.AccessLevel;
							

							// A child already present, for example one shared directly in Step 1,
							// only has its access level raised; it is not added again, so it is
							// not searched twice.
							if (existingFolders.TryGetValue (folder.Id, out existingFolder) )
							{
								if(existingFolder.AccessLevel < folder.AccessLevel)
								{
									existingFolder.AccessLevel = folder.AccessLevel;
								}
							}
							else
							{
								folders.Add(folder);
								existingFolders.Add(folder.Id, folder);
							}
						}
						reader.Close();
					}
					
					// Step 3: Set child counts for each object and move objects without a listed parent to root
					
					// Because we allow objects to be shared down to children, we may end up getting the 
					// shared objects AND the children objects.  Children whose parent is in the list add
					// to the parent's subfolder count; all others are placed at root.
					
					WgsFolder parentFolder;

					// Each folder whose parent is also in the list adds 1 to that parent's count;
					// any other folder is shown at root. Example: shared folder 10 with Parent 5,
					// where 5 is not listed, gets Parent 0, while child 20 with Parent 10 raises
					// folder 10's count to 1.
					foreach (WgsFolder folder in folders)
					{
						// A null Parent is not looked up, so such a folder also falls to the root
						// branch.
						if (folder.Parent.HasValue && existingFolders.TryGetValue(folder.Parent.Value, out parentFolder))
						{
							parentFolder.SubfolderCount += 1;
						}
						else
						{
							folder.Parent = 0; // Show the folder at root
						}
					}					
				}
			}
		}
		
		/// <summary>
		/// Builds a UNION of eight SELECTs, each returning the 21 columns of PublicFoldersField.
		/// The first three match ACL rows whose Src is the user, the next three match ACL rows
		/// whose Src is a group the user belongs to through GroupLinks. Within each three, DstType
		/// selects whether Dst joins to a folder ID, to a folder owner, or to a group whose members
		/// own the folders. The last two take folders with Owner 0, with an empty owner name and no
		/// Users join.
		/// </summary>
		private OdbcCommand createGetSharedFoldersCommand()
		{
			// The six branches that join on the owner exclude the user's own folders with
			// "Folders.Owner <> ?", which is why they need two markers each while the two Owner 0
			// branches need one, fourteen in all.
			OdbcCommand command = new OdbcCommand(
				"SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM ((ACL\n" +
				"				  INNER JOIN Folders ON Folders.ID = ACL.Dst)\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE ACL.Src = ?\n" +								// UserID0
				"				  AND Folders.Owner <> ?\n" +								// UserID1
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +						
				"				  AND ACL.SrcType = 1\n" +
				"				  AND ACL.DstType = 2\n" +
				"				\n" +
				"				UNION\n" +
				"				\n" +  
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM ((ACL\n" +
				"				  INNER JOIN Folders ON Folders.Owner = ACL.Dst)\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE ACL.Src = ?\n" +								// UserID2
				"				  AND Folders.Owner <> ?\n" +								// UserID3
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +			
				"				  AND ACL.SrcType = 1\n" +
				"				  AND ACL.DstType = 1\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM (((ACL\n" +
				"				  INNER JOIN GroupLinks ON ACL.Dst = GroupLinks.[Group])\n" +
				"				  INNER JOIN Folders ON GroupLinks.[User] = Folders.Owner)\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE ACL.Src = ?\n" +									// UserID4
				"				  AND Folders.Owner <> ?\n" +									// UserID5
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +                
				"				  AND ACL.SrcType = 1\n" +
				"				  AND ACL.DstType = 0\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM (((ACL\n" +
				"				  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\n" +
				"				  INNER JOIN Folders ON ACL.Dst = Folders.ID)\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE GroupLinks.[User] = ?\n" +									// UserID6
				"				  AND Folders.Owner <> ?\n" +									// UserID7
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +						
				"				  AND ACL.SrcType = 0\n" +
				"				  AND ACL.DstType = 2\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM (((ACL\n" +
				"				  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\n" +
				"				  INNER JOIN Folders ON ACL.Dst = Folders.Owner)\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE GroupLinks.[User] = ?\n" +											// UserID8
				"				  AND Folders.Owner <> ?\n" +											// UserID9
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +
				"				  AND ACL.SrcType = 0\n" +
				"				  AND ACL.DstType = 1\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\n" +
				"				FROM ((((ACL\n" +
				"				  INNER JOIN GroupLinks AS GroupLinks1 ON ACL.Src = GroupLinks1.[Group])\n" +
				"				  INNER JOIN GroupLinks AS GroupLinks2 ON ACL.Dst = GroupLinks2.[Group])\n" +
				"				  INNER JOIN Folders ON Folders.Owner = GroupLinks2.[User])\n" +
				"				  INNER JOIN Users ON Users.ID = Folders.Owner)\n" +
				"				WHERE GroupLinks1.[User] = ?\n" +														// UserID10
				"				  AND Folders.Owner <> ?\n" +														// UserID11
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +		
				"				  AND ACL.SrcType = 0\n" +
				"				  AND ACL.DstType = 0\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, '' AS OwnerName, ACL.AccessLevel\n" +
				"				FROM ACL\n" +
				"				  INNER JOIN Folders ON ACL.Dst = Folders.ID\n" +
				"				WHERE ACL.Src = ?\n" +														// UserID12
				"				  AND Folders.Owner = 0\n" +
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +				
				"				  AND ACL.SrcType = 1\n" +
				"				  AND ACL.DstType = 2\n" +
				"\n" +
				"				UNION\n" +
				"\n" +
				"				SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, " +
				"Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, " +
				"Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, " +
				"Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, '' AS OwnerName, ACL.AccessLevel\n" +
				"				FROM ((ACL\n" +
				"				  INNER JOIN Folders ON ACL.Dst = Folders.ID)\n" +
				"				  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\n" +
				"				WHERE GroupLinks.[User] = ?\n" +											// UserID13
				"				  AND Folders.Owner = 0\n" +
                "				  AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\n" +				
				"				  AND ACL.SrcType = 0\n" +
				"				  AND ACL.DstType = 2");															
				
			// The fourteen parameters are added in the order of the markers in the SQL, since
			// positional binding ignores their names.
			this.Source.AddParameter(command, "UserID0", OdbcType.Int);
			this.Source.AddParameter(command, "UserID1", OdbcType.Int);
			this.Source.AddParameter(command, "UserID2", OdbcType.Int);
			this.Source.AddParameter(command, "UserID3", OdbcType.Int);
			this.Source.AddParameter(command, "UserID4", OdbcType.Int);
			this.Source.AddParameter(command, "UserID5", OdbcType.Int);
			this.Source.AddParameter(command, "UserID6", OdbcType.Int);
			this.Source.AddParameter(command, "UserID7", OdbcType.Int);
			this.Source.AddParameter(command, "UserID8", OdbcType.Int);
			this.Source.AddParameter(command, "UserID9", OdbcType.Int);
			this.Source.AddParameter(command, "UserID10", OdbcType.Int);
			this.Source.AddParameter(command, "UserID11", OdbcType.Int);
			this.Source.AddParameter(command, "UserID12", OdbcType.Int);
			this.Source.AddParameter(command, "UserID13", OdbcType.Int);

			return command;
		}
		
		/// <summary>
		/// Seventeen columns and seventeen markers, in AddParameters order; the ID is left for the
		/// database to assign, which is why Add reads it back afterwards.
		/// </summary>
		private OdbcCommand createAddCommand()
		{
			// Rule is written in brackets so the database reads it as a column name rather than a
			// keyword.
			OdbcCommand command = new OdbcCommand("insert into Folders (Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			this.Source.AddParameter(command, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(command, "Parent", OdbcType.Int);
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			this.Source.AddParameter(command, "SystemFolder", OdbcType.Bit);
			this.Source.AddParameter(command, "InheritParentAccess", OdbcType.Bit);
			this.Source.AddParameter(command, "Created", OdbcType.DateTime);
			this.Source.AddParameter(command, "Modified", OdbcType.DateTime);
			this.Source.AddParameter(command, "SpecialType", OdbcType.SmallInt);
			this.Source.AddParameter(command, "LastItemUpdate", OdbcType.DateTime);
			this.Source.AddParameter(command, "SyncFolder", OdbcType.Bit);
			this.Source.AddParameter(command, "Rule", OdbcType.SmallInt);
			this.Source.AddParameter(command, "MoveToPublicFolder", OdbcType.Int);
			this.Source.AddParameter(command, "Minutes", OdbcType.Int);
			this.Source.AddParameter(command, "Validity", OdbcType.Int);
			this.Source.AddParameter(command, "Subscribed", OdbcType.Bit);
			this.Source.AddParameter(command, "NoSelect", OdbcType.Bit);
			return command;
		}
		/// <summary>
		/// Returns an ID when the owner already has a folder flagged as system folder for this item
		/// table; Add treats no row as the signal to flag the new folder.
		/// </summary>
		private OdbcCommand createGetSystemFoldersCommand()
		{
			OdbcCommand command = new OdbcCommand("select [ID] from Folders where (SystemFolder = 1 and Owner = ? and ItemTable = ?)");

			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);

			return command;
		}
		/// <summary>
		/// Removes one folder row only; its subfolders and items are removed by Delete before this
		/// runs.
		/// </summary>
		private OdbcCommand createDeleteCommand()
		{
			OdbcCommand command = new OdbcCommand("delete from Folders where (ID = ?)");
			this.Source.AddParameter(command, "ID", OdbcType.Int);

			return command;
		}
		/// <summary>
		/// Removes every folder row of the owner in one statement, whatever its item type.
		/// </summary>
		private OdbcCommand createDeleteAllCommand()
		{
			OdbcCommand command = new OdbcCommand("delete from Folders where (Owner = ?)");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);

			return command;
		}
		/// <summary>
		/// Selects only the ID; Exists only tests whether a row came back.
		/// </summary>
		private OdbcCommand createExistsCommand()
		{
			OdbcCommand command = new OdbcCommand("select [ID] from Folders where ([ID] = ?)");
			this.Source.AddParameter(command, "ID", OdbcType.Int);

			return command;
		}
		/// <summary>
		/// Sets every column but ID and Created, with ID as the last marker in the WHERE clause.
		/// </summary>
		private OdbcCommand createUpdateCommand()
		{
			OdbcCommand command = new OdbcCommand("update Folders set [Name] = ?, Parent = ?, Owner = ?, ItemTable = ?, SystemFolder = ?, InheritParentAccess = ?, Modified = ?, SpecialType = ?, LastItemUpdate = ?, SyncFolder = ?, [Rule] = ?, MoveToPublicFolder = ?, Minutes = ?, Validity = ?, Subscribed = ?, NoSelect = ? where (ID = ?)");
			this.Source.AddParameter(command, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(command, "Parent", OdbcType.Int);
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			this.Source.AddParameter(command, "SystemFolder", OdbcType.Bit);
			this.Source.AddParameter(command, "InheritParentAccess", OdbcType.Bit);
			this.Source.AddParameter(command, "Modified", OdbcType.DateTime);
			this.Source.AddParameter(command, "SpecialType", OdbcType.SmallInt);
			this.Source.AddParameter(command, "LastItemUpdate", OdbcType.DateTime);
			this.Source.AddParameter(command, "SyncFolder", OdbcType.Bit);
			this.Source.AddParameter(command, "Rule", OdbcType.SmallInt);
			this.Source.AddParameter(command, "MoveToPublicFolder", OdbcType.Int);
			this.Source.AddParameter(command, "Minutes", OdbcType.Int);
			this.Source.AddParameter(command, "Validity", OdbcType.Int);
			this.Source.AddParameter(command, "Subscribed", OdbcType.Bit);
			this.Source.AddParameter(command, "NoSelect", OdbcType.Bit);
			this.Source.AddParameter(command, "ID", OdbcType.Int);
			return command;
		}
		/// <summary>
		/// Adds a correlated count of child rows as the 19th column; the F1 and F2 aliases keep the
		/// inner Folders reference apart from the outer one.
		/// </summary>
		private OdbcCommand createGetFolderCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (ID = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			this.Source.AddParameter(command, "ID", OdbcType.Int);
			return command;
		}
		/// <summary>
		/// Same columns and child count as the single-folder query, filtered by owner and the four
		/// item types.
		/// </summary>
		private OdbcCommand createGetFoldersCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			return command;
		}
		/// <summary>
		/// Same shape as the owner query, but with an exact item table in place of the four-type
		/// list.
		/// </summary>
		private OdbcCommand createGetFoldersByTypeCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? AND ItemTable = ?)");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			return command;
		}
		
        /// <summary>
        /// Matches on five columns with plain equality; a NULL Parent in the table never equals a
        /// marker value, so such rows are not found here.
        /// </summary>
        private OdbcCommand createGetIdCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID from Folders where (Name = ? and Parent = ? and Owner = ? and ItemTable = ? and SystemFolder = ?)");
			this.Source.AddParameter(command, "Name", OdbcType.NVarChar);
			this.Source.AddParameter(command, "Parent", OdbcType.Int);
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			this.Source.AddParameter(command, "SystemFolder", OdbcType.Bit);
			return command;
		}
		/// <summary>
		/// Children of one parent with the same owner; Delete depends on this query for its
		/// recursion.
		/// </summary>
		private OdbcCommand createGetSubFoldersCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "Parent", OdbcType.Int);
			return command;
		}
		private OdbcCommand createGetSubFoldersByTypeCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = ? AND ItemTable = ?)");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "Parent", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			return command;
		}
		/// <summary>
		/// Root folders are rows with Parent equal to 0.
		/// </summary>
		private OdbcCommand createGetRootFoldersCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = 0 AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			return command;
		}
		/// <summary>
		/// Root folders of one exact item type, without the four-type limit.
		/// </summary>
		private OdbcCommand createGetRootFoldersByTypeCommand()
		{
			OdbcCommand command = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = 0 AND ItemTable = ?)");
			this.Source.AddParameter(command, "Owner", OdbcType.Int);
			this.Source.AddParameter(command, "ItemTable", OdbcType.NVarChar);
			return command;
		}
		/// <summary>
		/// Updates only LastItemUpdate, leaving Modified untouched.
		/// </summary>
		private OdbcCommand createLastItemUpdateCommand()
		{
			OdbcCommand command = new OdbcCommand("update Folders set LastItemUpdate = ? where (ID = ?)");
			this.Source.AddParameter(command, "LastItemUpdate", OdbcType.DateTime);
			this.Source.AddParameter(command, "ID", OdbcType.Int);
			return command;
		}

		/// <summary>
		/// Copies one row, read by column position per FoldersField, into the folder. A NULL makes
		/// nullable fields null, flags false and SubfolderCount 0, while NULL Name or ItemTable
		/// leave the folder's current value in place. OwnerName and AccessLevel are never touched.
		/// </summary>
		private void readFolder(OdbcDataReader reader, WgsFolder folder)
		{
			// ID is read without a NULL check, so every query read here must return a non-null ID
			// first.
			folder.Id = reader.GetInt32((int) FoldersField.Id);

			// On NULL the name keeps the caller's value, unlike the nullable fields below, which
			// are cleared.
			if(!reader.IsDBNull((int) FoldersField.Name))
			{
				folder.Name = reader.GetString((int) FoldersField.Name);
			}

			if(!reader.IsDBNull((int) FoldersField.Parent))
			{
				folder.Parent = reader.GetInt32((int) FoldersField.Parent);
			}
			else
			{
				folder.Parent = null;
			}

			if(!reader.IsDBNull((int) FoldersField.Owner))
			{
				folder.Owner = reader.GetInt32((int) FoldersField.Owner);
			}
			else
			{
				folder.Owner = null;
			}

			// ItemTable maps to FolderType, the value deleteFolderContents switches on.
			if(!reader.IsDBNull((int) FoldersField.ItemTable))
			{
				folder.FolderType = reader.GetString((int) FoldersField.ItemTable);
			}

			// Bit columns come back as booleans, and NULL is read as false.
			if(!reader.IsDBNull((int) FoldersField.SystemFolder))
			{
				folder.SystemFolder = reader.GetBoolean((int) FoldersField.SystemFolder);
			}
			else
			{
				folder.SystemFolder = false;
			}

			if(!reader.IsDBNull((int) FoldersField.InheritParentAccess))
			{
				folder.InheritParentAccess = reader.GetBoolean((int) FoldersField.InheritParentAccess);
			}
			else
			{
				folder.InheritParentAccess = false;
			}

			if(!reader.IsDBNull((int) FoldersField.Created))
			{
				folder.Created = reader.GetDateTime((int) FoldersField.Created);
			}
			else
			{
				folder.Created = null;
			}

			if(!reader.IsDBNull((int) FoldersField.Modified))
			{
				folder.Modified = reader.GetDateTime((int) FoldersField.Modified);
			}
			else
			{
				folder.Modified = null;
			}

			if(!reader.IsDBNull((int) FoldersField.SpecialType))
			{
				folder.SpecialType = reader.GetInt16((int) FoldersField.SpecialType);
			}
			else
			{
				folder.SpecialType = null;
			}

			if(!reader.IsDBNull((int) FoldersField.LastItemUpdate))
			{
				folder.LastItemUpdate = reader.GetDateTime((int) FoldersField.LastItemUpdate);
			}
			else
			{
				folder.LastItemUpdate = null;
			}

			if(!reader.IsDBNull((int) FoldersField.SyncFolder))
			{
				folder.SyncFolder = reader.GetBoolean((int) FoldersField.SyncFolder);
			}
			else
			{
				folder.SyncFolder = false;
			}

			if(!reader.IsDBNull((int) FoldersField.Rule))
			{
				folder.Rule = reader.GetInt16((int) FoldersField.Rule);
			}
			else
			{
				folder.Rule = null;
			}

			if(!reader.IsDBNull((int) FoldersField.MoveToPublicFolder))
			{
				folder.MoveToPublicFolder = reader.GetInt32((int) FoldersField.MoveToPublicFolder);
			}
			else
			{
				folder.MoveToPublicFolder = null;
			}

			if(!reader.IsDBNull((int) FoldersField.Minutes))
			{
				folder.Minutes = reader.GetInt32((int) FoldersField.Minutes);
			}
			else
			{
				folder.Minutes = null;
			}

			if(!reader.IsDBNull((int) FoldersField.Validity))
			{
				folder.Validity = reader.GetInt32((int) FoldersField.Validity);
			}
			else
			{
				folder.Validity = null;
			}

			if(!reader.IsDBNull((int) FoldersField.Subscribed))
			{
				folder.Subscribed = reader.GetBoolean((int) FoldersField.Subscribed);
			}
			else
			{
				folder.Subscribed = false;
			}

			if(!reader.IsDBNull((int) FoldersField.NoSelect))
			{
				folder.NoSelect = reader.GetBoolean((int) FoldersField.NoSelect);
			}
			else
			{
				folder.NoSelect = false;
			}

			// Every shared-folder query returns 0 here and GetSharedFolders counts children
			// afterwards; the per-owner queries return a real count from their subquery.
			if(!reader.IsDBNull((int) FoldersField.SubfolderCount))
			{
				folder.SubfolderCount = reader.GetInt32((int) FoldersField.SubfolderCount);
			}
			else
			{
				folder.SubfolderCount = 0;
			}
		}

		/// <summary>
		/// Reads the 19 standard columns and then the two extra columns of the shared-folder
		/// queries; a NULL owner name becomes null, not the empty string the other loaders use.
		/// </summary>
		private void readSharedFolder(OdbcDataReader reader, WgsFolder folder)
		{
			readFolder(reader, folder);

			if(!reader.IsDBNull((int) PublicFoldersField.OwnerName))
			{
				folder.OwnerName = reader.GetString((int) PublicFoldersField.OwnerName);
			}
			else
			{
				folder.OwnerName = null;
			}

			// The integer access level is cast straight to the enum without a NULL check, and
			// GetSharedFolders compares these values numerically to keep the highest grant.
			folder.AccessLevel = (WgsFolderAccessLevel) reader.GetInt32((int) PublicFoldersField.AccessLevel);
		}

		/// <summary>
		///     This method will deal with deleting a folder's contents.
		/// </summary>
		private void deleteFolderContents(WgsFolder folder)
		{
			// Chooses the item provider by the folder's item table; any other value, including
			// null, deletes no items.
			switch(folder.FolderType)
			{
				case "Contacts":
					// Each provider is created once per folder provider and then reused for later
					// deletes.
					if( this.contactProvider == null )
					{
						this.contactProvider = new WgsSqlContactProvider();
					}
					// Source is assigned again on every call, so the item provider always uses
					// this provider's current Source even if it changed after the item provider
					// was created.
					this.contactProvider.Source = this.Source;
					// The folder's ID is the argument, so DeleteAll here clears the items of this
					// one folder.
					this.contactProvider.DeleteAll(folder.Id);
					break;
				case "Tasks":
					if( this.taskProvider == null )
					{
						this.taskProvider = new WgsSqlTaskProvider();
					}
					this.taskProvider.Source = this.Source;
					this.taskProvider.DeleteAll(folder.Id);
					break;
				case "Appointments":
					if( this.appointmentProvider == null )
					{
						this.appointmentProvider = new WgsSqlAppointmentProvider();
					}
					this.appointmentProvider.Source = this.Source;
					this.appointmentProvider.DeleteAll(folder.Id);
					break;
				case "NoteItems":
					if( this.noteItemProvider == null )
					{
						this.noteItemProvider = new WgsSqlNoteItemProvider();
					}
					this.noteItemProvider.Source = this.Source;
					this.noteItemProvider.DeleteAll(folder.Id);
					break;
				case "Journal":
					if( this.journalProvider == null )
					{
						this.journalProvider = new WgsSqlJournalEntryProvider();
					}
					this.journalProvider.Source = this.Source;
					this.journalProvider.DeleteAll(folder.Id);
					break;
			}
		}

		/// <summary>
		/// Deletes each direct child through Delete, which repeats the process one level down, so
		/// the whole subtree is removed from the bottom up.
		/// </summary>
		private void deleteSubFolders(WgsFolder folder)
		{
			WgsFolderCollection subFoldersCollection = this.GetSubFolders(folder);
			
			foreach(WgsFolder subFolder in subFoldersCollection)
			{
				// Recursion ends at folders for which GetSubFolders returns no children.
				this.Delete(subFolder);
			}
		}
	}
}
