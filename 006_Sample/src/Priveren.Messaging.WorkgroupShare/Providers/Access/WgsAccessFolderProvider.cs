using System;
using System.Collections.Generic;
using System.Text;

using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	/// <summary>Provides the ability to save, update, and delete a WgsFolder object. This is a Microsoft Access specific class.</summary>
	public class WgsAccessFolderProvider : WgsFolderProvider
	{
		#region Fields
		/// <summary>
		/// Each command is built on first use and kept. Its Connection is assigned before every
		/// execution, because the source's connection can be replaced.
		/// </summary>
		private OdbcCommand addCommand;
		private OdbcCommand getSystemFoldersCommand;
		private OdbcCommand deleteCommand;
		private OdbcCommand deleteAllCommand;
		private OdbcCommand existsCommand;
		private OdbcCommand updateCommand;
		private OdbcCommand getFolderCommand;
		private OdbcCommand getFoldersCommand;
		private OdbcCommand getFoldersByTypeCommand;
		private OdbcCommand getSharedFoldersCommand;
		private OdbcCommand getIdCommand;
		private OdbcCommand getSubFoldersCommand;
		private OdbcCommand getSubFoldersByTypeCommand;
		private OdbcCommand getRootFoldersCommand;
		private OdbcCommand getRootFoldersByTypeCommand;
		private OdbcCommand lastItemUpdateCommand;

		/// <summary>
		/// Created on first need by deleteFolderContents, one per item type.
		/// </summary>
		private WgsAccessAppointmentProvider appointmentProvider;
		private WgsAccessContactProvider contactProvider;
		private WgsAccessNoteItemProvider noteItemProvider;
		private WgsAccessJournalEntryProvider journalProvider;
		private WgsAccessTaskProvider taskProvider;
		#endregion


		#region Parameters
		/// <summary>The parameters used in the add command.</summary>
		private enum AddParameters : int
		{
			/// <summary>The name parameter.</summary>
			Name = 0,
			/// <summary>The parent parameter.</summary>
			Parent = 1,
			/// <summary>The owner parameter.</summary>
			Owner = 2,
			/// <summary>The item table parameter.</summary>
			ItemTable = 3,
			/// <summary>The system folder parameter.</summary>
			SystemFolder = 4,
			/// <summary>The inherit parent access parameter.</summary>
			InheritParentAccess = 5,
			/// <summary>The created parameter.</summary>
			Created = 6,
			/// <summary>The modified parameter.</summary>
			Modified = 7,
			/// <summary>The special type parameter.</summary>
			SpecialType = 8,
			/// <summary>The last item update parameter.</summary>
			LastItemUpdate = 9,
			/// <summary>The sync folder parameter.</summary>
			SyncFolder = 10,
			/// <summary>The rule parameter.</summary>
			Rule = 11,
			/// <summary>The move to public folder parameter.</summary>
			MoveToPublicFolder = 12,
			/// <summary>The minutes parameter.</summary>
			Minutes = 13,
			/// <summary>The validity parameter.</summary>
			Validity = 14,
			/// <summary>The subscribed parameter.</summary>
			Subscribed = 15,
			/// <summary>The no select parameter.</summary>
			NoSelect = 16,
		}

		/// <summary>The parameters used in the delete command.</summary>
		private enum DeleteParamters : int
		{
			/// <summary>The id parameter.</summary>
			Id = 0
		}

		/// <summary>The parameters used in the exists command.</summary>
		private enum ExistsParameters : int
		{
			/// <summary>The id parameter.</summary>
			Id = 0
		}

		/// <summary>The parameters used in the get folder command.</summary>
		private enum GetFolderParameters
		{
			/// <summary>The id parameter.</summary>
			Id = 0
		}

		/// <summary>The parameters used in the get folders by type command.</summary>
		private enum GetFoldersByTypeParameters : int
		{
			/// <summary>The owner parameter.</summary>
			Owner = 0,
			/// <summary>The item table parameter.</summary>
			ItemTable = 1,
		}

		/// <summary>The parameters used in the get id command.</summary>
		private enum GetIdParameters : int
		{
			/// <summary>The name parameter.</summary>
			Name = 0,
			/// <summary>The parent parameter.</summary>
			Parent = 1,
			/// <summary>The owner parameter.</summary>
			Owner = 2,
			/// <summary>The item table parameter.</summary>
			ItemTable = 3,
			/// <summary>The system folder parameter.</summary>
			SystemFolder = 4
		}

		/// <summary>The parameters for the get root folders by type command.</summary>
		private enum GetRootFoldersByTypeParameters : int
		{
			/// <summary>The owner parameter.</summary>
			Owner = 0,
			/// <summary>The item table parameter.</summary>
			ItemTable = 1,
		}

		/// <summary>The parameters for the get root folders command.</summary>
		private enum GetRootFoldersParameters : int
		{
			/// <summary>The owner parameter.</summary>
			Owner = 0
		}

		/// <summary>The parameters for the get shared real folders command.</summary>
		private enum GetSharedFolderParameters
		{
			/// <summary>
			/// Each member binds one positional placeholder of the shared-folders query, in order,
			/// and all fourteen receive the same owner id.
			/// </summary>
			UserID0 = 0,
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
			UserID13,
		}

		/// <summary>The parameters for the get sub folders by type command.</summary>
		private enum GetSubFoldersByTypeParameters : int
		{
			/// <summary>The owner parameter.</summary>
			Owner = 0,
			/// <summary>The parent parameter.</summary>
			Parent = 1,
			/// <summary>The item table parameter.</summary>
			ItemTable = 2,
		}

		/// <summary>The parameters for the get sub folders command.</summary>
		private enum GetSubFoldersParameters : int
		{
			/// <summary>The owner parameter.</summary>
			Owner = 0,
			/// <summary>The parent parameter.</summary>
			Parent = 1
		}

		/// <summary>The parameters for the last item update command.</summary>
		private enum LastItemUpdateParamters : int
		{
			/// <summary>The LastItemUpdate parameter.</summary>
			LastItemUpdate = 0,
			/// <summary>The id parameter.</summary>
			Id = 1
		}

		/// <summary>The parameters used in the update command.</summary>
		private enum UpdateParameters : int
		{
			/// <summary>The name parameter.</summary>
			Name = 0,
			/// <summary>The parent parameter.</summary>
			Parent = 1,
			/// <summary>The owner parameter.</summary>
			Owner = 2,
			/// <summary>The item table parameter.</summary>
			ItemTable = 3,
			/// <summary>The system folder parameter.</summary>
			SystemFolder = 4,
			/// <summary>The inherit parent access parameter.</summary>
			InheritParentAccess = 5,
			/// <summary>The Modified parameter.</summary>
			Modified = 6,
			/// <summary>The special type parameter.</summary>
			SpecialType = 7,
			/// <summary>The last item update parameter.</summary>
			LastItemUpdate = 8,
			/// <summary>The sync folder parameter.</summary>
			SyncFolder = 9,
			/// <summary>The rule parameter.</summary>
			Rule = 10,
			/// <summary>The move to public folder parameter.</summary>
			MoveToPublicFolder = 11,
			/// <summary>The minutes parameter.</summary>
			Minutes = 12,
			/// <summary>The validity parameter.</summary>
			Validity = 13,
			/// <summary>The subscribed parameter.</summary>
			Subscribed = 14,
			/// <summary>The no select parameter.</summary>
			NoSelect = 15,
			/// <summary>The id parameter.</summary>
			Id = 16,
		}

		/// <summary>The parameters for the get system folders command.</summary>
		private enum getSystemFoldersParameters : int
		{
			/// <summary>THe owner parameter.</summary>
			Owner = 0,
			/// <summary>The item type parameter.</summary>
			ItemType = 1
		}
		#endregion

		#region Readers
		/// <summary>The available fields in the Folders access table.</summary>
		private enum FoldersField : int
		{
			/// <summary>The field id.</summary>
			Id = 0,
			/// <summary>The field name.</summary>
			Name = 1,
			/// <summary>The field parent.</summary>
			Parent = 2,
			/// <summary>The field owner.</summary>
			Owner = 3,
			/// <summary>The field item table type.</summary>
			ItemTable = 4,
			/// <summary>The field system folder.</summary>
			SystemFolder = 5,
			/// <summary>The field inherit parent access.</summary>
			InheritParentAccess = 6,
			/// <summary>The field created.</summary>
			Created = 7,
			/// <summary>The field modified.</summary>
			Modified = 8,
			/// <summary>The field speical type.</summary>
			SpecialType = 9,
			/// <summary>The field last item update.</summary>
			LastItemUpdate = 10,
			/// <summary>The field sync folder.</summary>
			SyncFolder = 11,
			/// <summary>The field rule.</summary>
			Rule = 12,
			/// <summary>The field move to public folder.</summary>
			MoveToPublicFolder = 13,
			/// <summary>The field minutes.</summary>
			Minutes = 14,
			/// <summary>The field validity.</summary>
			Validity = 15,
			/// <summary>The field subscribed.</summary>
			Subscribed = 16,
			/// <summary>The field no select.</summary>
			NoSelect = 17,
			/// <summary>The field subfolder count.</summary>
			SubfolderCount = 18,
		}
		/// <summary>The available fields in the Folders access table.</summary>
		private enum PublicFoldersField : int
		{
			/// <summary>The field id.</summary>
			Id = 0,
			/// <summary>The field name.</summary>
			Name = 1,
			/// <summary>The field parent.</summary>
			Parent = 2,
			/// <summary>The field owner.</summary>
			Owner = 3,
			/// <summary>The field item table type.</summary>
			ItemTable = 4,
			/// <summary>The field system folder.</summary>
			SystemFolder = 5,
			/// <summary>The field inherit parent access.</summary>
			InheritParentAccess = 6,
			/// <summary>The field created.</summary>
			Created = 7,
			/// <summary>The field modified.</summary>
			Modified = 8,
			/// <summary>The field speical type.</summary>
			SpecialType = 9,
			/// <summary>The field last item update.</summary>
			LastItemUpdate = 10,
			/// <summary>The field sync folder.</summary>
			SyncFolder = 11,
			/// <summary>The field rule.</summary>
			Rule = 12,
			/// <summary>The field move to public folder.</summary>
			MoveToPublicFolder = 13,
			/// <summary>The field minutes.</summary>
			Minutes = 14,
			/// <summary>The field validity.</summary>
			Validity = 15,
			/// <summary>The field subscribed.</summary>
			Subscribed = 16,
			/// <summary>The field no select.</summary>
			NoSelect = 17,
			/// <summary>The field subfolder count.</summary>
			SubfolderCount = 18,
			/// <summary>The field owner name.</summary>
			OwnerName = 19,
			/// <summary>The field access level.</summary>
			AccessLevel = 20,
		}
		#endregion

		#region Public Constructors
		/// <summary>Initializes a new instance of the WgsAccessFolderProvider class.</summary>
		public WgsAccessFolderProvider()
		{
		}

		/// <summary>Initializes a new instance of the WgsAccessFolderProvider class.</summary>
		/// <param name="accessSource">The WGSAccessProvider whose connection string will be used to get the information.</param>
		public WgsAccessFolderProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}
		#endregion


		#region Fields
		/// <summary>The current provider source.</summary>
		public WgsAccessProviderSource source;
		#endregion

		#region Accessors
		/// <summary>Gets or sets the provider source of this folder provider.</summary>
		public WgsAccessProviderSource Source
		{
			// The parameterless constructor leaves this null. Every method reads Source, so it
			// must be set before first use.
			get
			{
				return source;
			}
			set
			{
				source = value;
			}
		}
		#endregion

		#region Public Member Functions
		/// <summary>Inserts a folder into the data store.</summary>
		/// <param name="folder">The folder to insert.
		/// <para>The details of the schema specific access object model (WgsAccessFolder) are updated to reflect any data generated by the persistence framework.</para>
		/// <para>This overrides the parent Add method.</para></param>
		public override void Add(WgsFolder folder)
		{
			// Commands are shared fields reused across calls, so every public method sets
			// parameters and executes them under a lock on the connection.
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.addCommand == null)
					this.createAddCommand();

				if (this.getSystemFoldersCommand == null)
					this.createGetSystemFoldersCommand();

				Source.SetOptionalParameter(this.getSystemFoldersCommand, (int)getSystemFoldersParameters.ItemType,
					folder.FolderType);
				Source.SetOptionalParameter(this.getSystemFoldersCommand,
					(int)getSystemFoldersParameters.Owner, folder.Owner);
				this.getSystemFoldersCommand.Connection = Source.Connection;	
				Source.IncrementUsedTables();
				object systemFolderID = this.getSystemFoldersCommand.ExecuteScalar();
				// ExecuteScalar returns null when no row matches, so the first folder of a given
				// type for an owner is marked as a system folder. When a system folder already
				// exists, the caller's value is left as it is, including true.
				if (systemFolderID == null)
					folder.SystemFolder = true;

				// Add and Update compute this timestamp the same way. During daylight saving time
				// it is the UTC time plus one hour. Created and Modified receive the identical
				// value.
				DateTime modifyTime = DateTime.Now;
				if (modifyTime.IsDaylightSavingTime())
					modifyTime = modifyTime.ToUniversalTime().AddHours(1);
				else
					modifyTime = modifyTime.ToUniversalTime();

				// Populate the parameters
				this.addCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Name, folder.Name);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Parent, folder.Parent);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Owner, folder.Owner);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.ItemTable, folder.FolderType);
				Source.SetRequiredParameter(this.addCommand, (int)AddParameters.SystemFolder, folder.SystemFolder);
				Source.SetRequiredParameter(this.addCommand, (int)AddParameters.InheritParentAccess, folder.InheritParentAccess);
				folder.Created = modifyTime;
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Created, folder.Created);
				folder.Modified = modifyTime;
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Modified, folder.Modified);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.SpecialType, folder.SpecialType);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.LastItemUpdate, folder.LastItemUpdate);
				Source.SetRequiredParameter(this.addCommand, (int)AddParameters.SyncFolder, folder.SyncFolder);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Rule, folder.Rule);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.MoveToPublicFolder, folder.MoveToPublicFolder);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Minutes, folder.Minutes);
				Source.SetOptionalParameter(this.addCommand, (int)AddParameters.Validity, folder.Validity);
				Source.SetRequiredParameter(this.addCommand, (int)AddParameters.Subscribed, folder.Subscribed);
				Source.SetRequiredParameter(this.addCommand, (int)AddParameters.NoSelect, folder.NoSelect);

				// Do the add
				Source.IncrementUsedTables();
				this.addCommand.ExecuteNonQuery();

				// Obtain the identity value of the row just added.
				if (this.getIdCommand == null)
					this.createGetIdCommand();

				this.getIdCommand.Connection = Source.Connection;
				// The new row is found again by these five values. They must identify exactly one
				// row for the returned ID to be the row just inserted. The cast throws if no row
				// matches, because ExecuteScalar then returns null.
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Name, folder.Name);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Parent, folder.Parent);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Owner, folder.Owner);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.ItemTable, folder.FolderType);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.SystemFolder, folder.SystemFolder);

				Source.IncrementUsedTables();
				folder.Id = (int)this.getIdCommand.ExecuteScalar();
			}
		}

		/// <summary>Deletes a folder and all its subfolders from the data store.</summary>
		/// <param name="folder">The folder to delete mapped into the idealized application object model.
		/// <para>The details of the schema specific access object model (WgsAccessFolder) are updated to reflect any data generated by the persistence framework.</para>
		/// <para>This overrides the parent Delete method.</para></param>
		public override void Delete(WgsFolder folder)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command object for re-use
				if (this.deleteCommand == null)
					this.createDeleteCommand();
				
				// Delete any sub folders of this one.
				this.deleteSubFolders(folder);

				// Delete the contents of this folder.
				this.deleteFolderContents(folder);


				// Populate the parameters
				this.deleteCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.deleteCommand, (int)DeleteParamters.Id, folder.Id);
				
				// Do the delete
				Source.IncrementUsedTables();
				this.deleteCommand.ExecuteNonQuery();
			}
		}

		/// <summary>Deletes the item that contains the specified id from the data store.</summary>
		/// <param name="id">The id of the folder to delete.
		/// <para>The id should be in a provider dependent form. For instance, a Guid provider would require this be a Guid type.</para>
		/// </param>
		/// <para>This overrides the parent Delete method.</para>
		public override void Delete(int id)
		{
			// If no row matches, or the row's type is outside the four listed types, GetItem
			// returns an unpopulated folder and the delete runs with its values.
			WgsFolder folder = this.GetItem(id);

			this.Delete(folder);
		}

		/// <summary>Deletes all folders for the specified owner.</summary>
		/// <param name="ownerId">The user whose folders should be cleared.</param>
		public override void DeleteAll(int ownerId)
		{
			TimedLock timedLock = TimedLock.Lock(Source.Connection);
            try
			{
				// Prepare the command object for re-use
                if (this.deleteAllCommand == null)
                    this.createDeleteAllCommand();

				// GetItems returns only the four listed folder types, so only their contents are
				// cleared here. The delete below removes every folder row of the owner.
				WgsFolderCollection folders = this.GetItems(ownerId);
				foreach (WgsFolder folder in folders)
				{
					this.deleteFolderContents(folder);
				}

				// Populate the parameters
				this.deleteAllCommand.Connection = Source.Connection;
				// DeleteParamters.Id is index 0, the command's only placeholder, which the command
				// uses for Owner.
				Source.SetRequiredParameter(this.deleteAllCommand, (int)DeleteParamters.Id, ownerId);

				// Do the delete
				Source.IncrementUsedTables();
				this.deleteAllCommand.ExecuteNonQuery();
            }
			finally
			{
				// The finally block releases the lock even when a delete throws. GetItems and the
				// content deletes take the same lock again inside it.
				timedLock.Dispose();
			}
		}

		/// <summary>Determines whether or not a particular folder exists in the data store.</summary>
		/// <returns>True if the folder exists, otherwise false.</returns>
		/// <param name="id">The unique identifier of the folder to check.</param>
		public override bool Exists(int id)
		{
			bool exists;

			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command object for re-use
				if (this.existsCommand == null)
					this.createExistsCommand();

				// Prepare the command
				this.existsCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.existsCommand, (int)ExistsParameters.Id, id);
				Source.IncrementUsedTables();
				// ExecuteScalar returns null when no row matches, and the cast keeps that as null.
				// A found ID unboxes to a value.
				int? exitsInt = (int?)existsCommand.ExecuteScalar();

				exists = exitsInt != null;
			}

			return exists;
		}

		/// <summary>Updates a particular folder that has been previously inserted.</summary>
		/// <param name="folder">The folder to update. If the folder does not exist within the data store, this command will create it anyway.</param>
		public override void Update(WgsFolder folder)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (folder.Id == 0)
				{
					// Add takes the lock again while it is held here.
					this.Add(folder);
					return;
				}
				else if (this.updateCommand == null)
					this.createUpdateCommand();

				DateTime modifyTime = DateTime.Now;
				if (modifyTime.IsDaylightSavingTime())
					modifyTime = modifyTime.ToUniversalTime().AddHours(1);
				else
					modifyTime = modifyTime.ToUniversalTime();

				// Populate the parameters
				this.updateCommand.Connection = Source.Connection;
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Name, folder.Name);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Parent, folder.Parent);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Owner, folder.Owner);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.ItemTable, folder.FolderType);
				Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.SystemFolder, folder.SystemFolder);
				Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.InheritParentAccess, folder.InheritParentAccess);
				folder.Modified = modifyTime;
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Modified, folder.Modified);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.SpecialType, folder.SpecialType);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.LastItemUpdate, folder.LastItemUpdate);
				Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.SyncFolder, folder.SyncFolder);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Rule, folder.Rule);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.MoveToPublicFolder, folder.MoveToPublicFolder);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Minutes, folder.Minutes);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Validity, folder.Validity);
				Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.Subscribed, folder.Subscribed);
				Source.SetRequiredParameter(this.updateCommand, (int)UpdateParameters.NoSelect, folder.NoSelect);
				Source.SetOptionalParameter(this.updateCommand, (int)UpdateParameters.Id, (int?)folder.Id);

				// Do the update
				Source.IncrementUsedTables();
				this.updateCommand.ExecuteNonQuery();
            }
		}

		/// <summary>Gets an folder based on its unique identifier.</summary>
		/// <param name="id">The unique identifier of the folder to retrieve.</param>
		/// <returns>A WgsFolder that contains information about the folder.</returns>
		public override WgsFolder GetItem(int id)
		{
			// Get an empty folder
			WgsFolder folder = new WgsFolder();
			// readFolder never sets OwnerName or AccessLevel, so a folder read here gets an empty
			// owner name and full access.
			folder.OwnerName = string.Empty;
			folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;

			// Populate the folder
			this.GetItem(id, folder);

			// Return the populated folder
			return folder;
		}

		/// <summary>Gets an folder based on its unique identifier.</summary>
		/// <param name="id">The unique identifier of the folder to retrieve.</param>
		/// <param name="folder">The folder to place the retireved values into.</param>
		public override void GetItem(int id, WgsFolder folder)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getFolderCommand == null)
					this.createGetFolderCommand();

				// Prepare the command
				this.getFolderCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getFolderCommand, (int)GetFolderParameters.Id, id);
				// The 2 counts Folders twice: the outer F1 and the subquery F2 that yields
				// SubfolderCount.
				Source.IncrementUsedTables(2);
				OdbcDataReader folders = this.getFolderCommand.ExecuteReader();
				using (folders)
				{
					// Populate the folder
					if (folders.Read())
					{
						this.readFolder(folders, folder);
					}
				}
			}
		}

		/// <summary>Retreives a folder identifier based on the name, parent, owner, and folder type of the folder.</summary>
		/// <param name="name">The name of the folder to search for.</param>
		/// <param name="owner">The owner of the folder to search for.</param>
		/// <param name="parent">The parent of the folder to search for.</param>
		/// <param name="folderType">The folder type of the folder to search for.</param>
		/// <param name="systemFolder">Whether or not the folder is a system folder to search for.</param>
		/// <returns>The folder identifier that contains the specified values.</returns>
		/// <remarks>If the item does not exist, 0 will be returned.</remarks>
		public override int GetFolderId(string name, int owner, int parent, string folderType, bool systemFolder)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getIdCommand == null)
					this.createGetIdCommand();

				// Prepare the command
				this.getIdCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Name, name);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Parent, parent);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.Owner, owner);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.ItemTable, folderType);
				Source.SetRequiredParameter(this.getIdCommand, (int)GetIdParameters.SystemFolder, systemFolder);

				// Get the reader
				Source.IncrementUsedTables();
				object id = this.getIdCommand.ExecuteScalar();

				// 0 stands for "not found", as the summary states.
				return (id == null) ? 0 : (int)id;
			}
		}

		/// <summary>Determines whether or not the specified folder is a default system folder.</summary>
		/// <returns>True if the folder is a system folder, otherwise false.</returns>
		/// <param name="id">The id of the folder to check.</param>
		public override bool IsDefaultFolder(int id)
		{
			QueryHelperField idField = new QueryHelperField();
			idField.Name = "Id";
			idField.OdbcType = OdbcType.Int;

			QueryHelperField sysField = new QueryHelperField();
			sysField.Name = "SystemFolder";
			sysField.OdbcType = OdbcType.Bit;

			QueryHelperReader queryHelp = new QueryHelperReader(Source, "Folders", null);
			queryHelp.AddWhereParam(idField, id, "=");
			queryHelp.AddWhereParam(sysField, true, "=");
			queryHelp.AddParam(idField);

			using (TimedLock.Lock(Source.Connection))
			{
				using (OdbcCommand cmd = queryHelp.GetCommand())
				{
					// Get the reader
					cmd.Connection = Source.Connection;
					using (OdbcDataReader reader = cmd.ExecuteReader())
					{
						// Any row means the Id exists with SystemFolder set. The counter below is
						// reached only when no row was read, because the early return leaves the
						// block first.
						if (reader.Read())
							return true;
					}
					Source.IncrementUsedTables();
				}
			}
			return false;
		}

		/// <summary>Gets all the folders for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <returns>A WgsFolderCollection that contains all of the users folders.</returns>
		public override WgsFolderCollection GetItems(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetItems(ownerId, folders);

			return folders;
		}

		/// <summary>Gets all the folders for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="folders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetItems(int ownerId, WgsFolderCollection folders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getFoldersCommand == null)
					this.createGetFoldersCommand();

				// Prepare the command
				this.getFoldersCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getFoldersCommand, 0, ownerId);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getFoldersCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
					{
						WgsFolder folder = new WgsFolder();
						// Same defaults as GetItem, for the reason given there.
						folder.OwnerName = string.Empty;
						folder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;
						this.readFolder(reader, folder);
						folders.Add(folder);
					}
				}
			}
		}

		/// <summary>Gets all the folders of a particular type for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <returns>A WgsFolderCollection that contains all of the users folders of sthe specified folder type.</returns>
		public override WgsFolderCollection GetItems(int ownerId, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetItems(ownerId, itemTableName, folders);

			return folders;
		}

		/// <summary>Gets all the folders of a particular type for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <param name="folders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetItems(int ownerId, string itemTableName, WgsFolderCollection folders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getFoldersByTypeCommand == null)
					this.createGetFoldersByTypeCommand();

				// Prepare the command
				this.getFoldersByTypeCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getFoldersByTypeCommand, (int)GetFoldersByTypeParameters.Owner, ownerId);
				Source.SetRequiredParameter(this.getFoldersByTypeCommand, (int)GetFoldersByTypeParameters.ItemTable, itemTableName);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getFoldersByTypeCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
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

		/// <summary>Gets all the folders for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="rangeStart">The earliest possible date returned.</param>
		/// <returns>A WgsFolderCollection that contains the users folders that where modified on or after the passed in date.</returns>
		public override WgsFolderCollection GetModifiedItems(int ownerId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets all the folders for an owner.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="rangeStart">The earliest possible date returned.</param>
		/// <param name="collection">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetModifiedItems(int ownerId, DateTime rangeStart, WgsFolderCollection collection)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets all the folders for the specified date range.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="rangeStart">The earliest possible date returned.</param>
		/// <param name="rangeEnd">The latest possible date returned.</param>
		/// <returns>A WgsFolderCollection that contains all of the user's folders within the specified date range.</returns>
		public override WgsFolderCollection GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets all the folders for the specified date range.</summary>
		/// <param name="ownerId">The owner whose folders are returned.</param>
		/// <param name="rangeStart">The earliest possible date returned.</param>
		/// <param name="rangeEnd">The latest possible date returned.</param>
		/// <param name="collection">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd, WgsFolderCollection collection)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets all the sub folders for the specified folder.</summary>
		/// <param name="folder">The folder whose sub folders are returned.</param>
		/// <returns>A WgsFolderCollection that contains all of the user's folders.</returns>
		public override WgsFolderCollection GetSubFolders(WgsFolder folder)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSubFolders(folder, folders);

			return folders;
		}

		/// <summary>Gets all the sub folders for the specified folder.</summary>
		/// <param name="folder">The folder whose sub folders are returned.</param>
		/// <param name="subFolders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetSubFolders(WgsFolder folder, WgsFolderCollection subFolders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getSubFoldersCommand == null)
					this.createGetSubFoldersCommand();

				// Prepare the command
				this.getSubFoldersCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getSubFoldersCommand, (int)GetSubFoldersParameters.Owner, folder.Owner);
				Source.SetRequiredParameter(this.getSubFoldersCommand, (int)GetSubFoldersParameters.Parent, folder.Id);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getSubFoldersCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
					{
						WgsFolder retrievedFolder = new WgsFolder();
						retrievedFolder.OwnerName = string.Empty;
						retrievedFolder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;
						this.readFolder(reader, retrievedFolder);
						subFolders.Add(retrievedFolder);
					}
				}
			}
		}

		/// <summary>Gets all the sub folders of the specified folder type for the specified folder.</summary>
		/// <param name="folder">The folder whose sub folders are returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <returns>A WgsFolderCollection that contains all of the user's folders.</returns>
		public override WgsFolderCollection GetSubFolders(WgsFolder folder, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSubFolders(folder, itemTableName, folders);

			return folders;
		}

		/// <summary>Gets all the sub folders of the specified folder type for the specified folder.</summary>
		/// <param name="folder">The folder whose sub folders are returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <param name="subFolders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetSubFolders(WgsFolder folder, string itemTableName, WgsFolderCollection subFolders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getSubFoldersByTypeCommand == null)
					this.createGetSubFoldersByTypeCommand();

				// Prepare the command
				this.getSubFoldersByTypeCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getSubFoldersByTypeCommand, (int)GetSubFoldersByTypeParameters.Owner, folder.Owner);
				Source.SetRequiredParameter(this.getSubFoldersByTypeCommand, (int)GetSubFoldersByTypeParameters.Parent, folder.Id);
				Source.SetRequiredParameter(this.getSubFoldersByTypeCommand, (int)GetSubFoldersByTypeParameters.ItemTable, itemTableName);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getSubFoldersByTypeCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
					{
						WgsFolder retrievedFolder = new WgsFolder();
						retrievedFolder.OwnerName = string.Empty;
						retrievedFolder.AccessLevel = WgsFolderAccessLevel.ReadCreateEditDelete;
						this.readFolder(reader, retrievedFolder);
						subFolders.Add(retrievedFolder);
					}
				}
			}
		}

		/// <summary>Gets all the root folders for an owner.</summary>
		/// <param name="ownerId">The owner whose domain object is returned.</param>
		/// <returns>A WgsFolderCollection that contains all of the user's root folders.</returns>
		public override WgsFolderCollection GetRootFolders(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetRootFolders(ownerId, folders);

			return folders;
		}

		/// <summary>Gets all the root folders for an owner.</summary>
		/// <param name="ownerId">The owner whose domain object is returned.</param>
		/// <param name="folders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetRootFolders(int ownerId, WgsFolderCollection folders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getRootFoldersCommand == null)
					this.createGetRootFoldersCommand();

				// Prepare the command
				this.getRootFoldersCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getRootFoldersCommand, (int)GetRootFoldersParameters.Owner, ownerId);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getRootFoldersCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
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

		/// <summary>Gets all the root folders of a particular type for an owner.</summary>
		/// <param name="ownerId">The owner whose domain object is returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <returns>A WgsFolderCollection that contains all of the user's root folders.</returns>
		public override WgsFolderCollection GetRootFolders(int ownerId, string itemTableName)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetRootFolders(ownerId, itemTableName, folders);

			return folders;
		}

		/// <summary>Gets all the root folders of a particular type for an owner.</summary>
		/// <param name="ownerId">The owner whose domain object is returned.</param>
		/// <param name="itemTableName">The name of a folder's item table for which to filter the result.</param>
		/// <param name="folders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetRootFolders(int ownerId, string itemTableName, WgsFolderCollection folders)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getRootFoldersByTypeCommand == null)
					this.createGetRootFoldersByTypeCommand();

				// Prepare the command
				this.getRootFoldersByTypeCommand.Connection = Source.Connection;
				Source.SetRequiredParameter(this.getRootFoldersByTypeCommand, (int)GetRootFoldersByTypeParameters.Owner, ownerId);
				Source.SetRequiredParameter(this.getRootFoldersByTypeCommand, (int)GetRootFoldersByTypeParameters.ItemTable, itemTableName);

				// Get the reader
				Source.IncrementUsedTables(2);
				OdbcDataReader reader = this.getRootFoldersByTypeCommand.ExecuteReader();
				using (reader)
				{
					while (reader.Read())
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

		/// <summary>Updates the folder with the specified last item update.</summary>
		/// <param name="id">The id of the folder to update.</param>
		/// <param name="dateTime">The last item update for the specified folder.</param>
		public override void SetLastItemUpdate(int id, DateTime dateTime)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.lastItemUpdateCommand == null)
					this.createLastItemUpdateCommand();

				// Prepare the command
				this.lastItemUpdateCommand.Connection = Source.Connection;
				// Positional order: LastItemUpdate binds the SET placeholder and Id the WHERE
				// placeholder.
				Source.SetRequiredParameter(this.lastItemUpdateCommand, (int)LastItemUpdateParamters.LastItemUpdate, dateTime);
				Source.SetRequiredParameter(this.lastItemUpdateCommand, (int)LastItemUpdateParamters.Id, id);

				// Do the update
				Source.IncrementUsedTables();
				this.lastItemUpdateCommand.ExecuteNonQuery();
			}
		}

		/// <summary>Gets the number of items in the specified folder.</summary>
		/// <param name="ownerId">The owner whose folders are retrieved.</param>
		/// <returns>The number of items.</returns>
		public override int GetItemCount(int ownerId)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets the number of items in the specified folder.</summary>
		/// <param name="ownerId">The owner whose folders are retrieved.</param>
		/// <param name="rangeStart">The earliest possible date returned.</param>
		/// <returns>The number of items.</returns>
		public override int GetItemCount(int ownerId, DateTime rangeStart)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>Gets all the folders other users and groups share with an owner.</summary>
		/// <param name="ownerId">The owner the folders are shared with.</param>
		/// <returns>A WgsFolderCollection that contains the shared folders.</returns>
		public override WgsFolderCollection GetSharedFolders(int ownerId)
		{
			WgsFolderCollection folders = new WgsFolderCollection();

			this.GetSharedFolders(ownerId, folders);

			return folders;
		}

		/// <summary>Gets all the folders other users and groups share with an owner.</summary>
		/// <param name="ownerId">The owner the folders are shared with.</param>
		/// <param name="folders">The WgsFolderCollection used to hold the retrieved folders.</param>
		public override void GetSharedFolders(int ownerId, WgsFolderCollection folders)
		{
			Dictionary<int, WgsFolder> foldersById = new Dictionary<int, WgsFolder>();
			foreach (WgsFolder existingFolder in folders)
			{
				// Dictionary.Add throws on a repeated Id, so the incoming collection must hold
				// distinct folder Ids.
				foldersById.Add(existingFolder.Id, existingFolder);
			}

			using (TimedLock.Lock(Source.Connection))
			{
				// Prepare the command objects for re-use
				if (this.getSharedFoldersCommand == null)
					this.createGetSharedFoldersCommand();

				// Prepare the command
				Source.ResetConnection();
				this.getSharedFoldersCommand.Connection = Source.Connection;
				// The query has fourteen positional placeholders: two in each of the first six
				// UNION branches (the user and the Owner <> exclusion) and one in each of the last
				// two. All take the same owner id, and each one must be set because ODBC binds
				// them by position, not by name.
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID0, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID1, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID2, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID3, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID4, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID5, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID6, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID7, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID8, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID9, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID10, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID11, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID12, ownerId);
				Source.SetRequiredParameter(this.getSharedFoldersCommand, (int)GetSharedFolderParameters.UserID13, ownerId);

				// Folders the caller passed in sit before this index. They are never used as
				// parents for the inherited lookup below, but they can still have their access
				// level raised.
				int firstNewIndex = folders.Count;

				// Read the directly shared folders, keeping the highest access level per folder
				Source.IncrementUsedTables(28);
				OdbcDataReader reader = this.getSharedFoldersCommand.ExecuteReader();
				using (reader)
				{
					// The same folder can arrive in several rows with different access levels,
					// because UNION only removes rows that are identical in every column.
					while (reader.Read())
					{
						WgsFolder sharedFolder = new WgsFolder();
						this.readSharedFolder(reader, sharedFolder);

						WgsFolder knownFolder;
						if (foldersById.TryGetValue(sharedFolder.Id, out knownFolder))
						{
							// The comparison treats a larger WgsFolderAccessLevel value as more
							// access. A folder granted through several ACL rows ends up with only
							// its strongest level.
							if (knownFolder.AccessLevel < sharedFolder.AccessLevel)
								knownFolder.AccessLevel = sharedFolder.AccessLevel;
						}
						else
						{
							folders.Add(sharedFolder);
							foldersById.Add(sharedFolder.Id, sharedFolder);
						}
					}
				}

				// Add the sub folders that inherit the access of a shared parent
				using (OdbcCommand inheritedCommand = new OdbcCommand())
				{
					inheritedCommand.Connection = Source.Connection;
					StringBuilder query = new StringBuilder();
					int index = firstNewIndex;
					// This is a breadth-first walk down the shared trees. Each pass asks for the
					// children of the folders appended since the previous pass, so no folder is
					// used as a parent twice. Example with an empty incoming collection: direct
					// shares 10 and 11 fill positions 0 and 1. Pass one queries Parent IN (10, 11)
					// and appends child 20. Pass two queries Parent IN (20), finds nothing, and
					// the loop ends. Every Id is appended at most once, so the walk ends even if
					// Parent links loop back.
					while (index < folders.Count)
					{
						query.Clear();
						query.Append("SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount ");
						query.Append("FROM Folders ");
						// Only children flagged to inherit their parent's access are pulled in.
						// The type filter matches the one in the direct-share query.
						query.Append("WHERE InheritParentAccess <> 0 ");
						query.Append("AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')");
						query.Append("  AND Parent IN (");
						// The bound is read on every step, but nothing is appended while the list
						// is built. Folders appended while reading the results are left for the
						// next pass. The comma test keeps a separator off the last Id.
						for (; index < folders.Count; index++)
						{
							query.Append(folders[index].Id);
							if (index < folders.Count - 1)
								query.Append(", ");
						}
						query.Append(")");
						inheritedCommand.CommandText = query.ToString();

						Source.IncrementUsedTables();
						OdbcDataReader inheritedReader = inheritedCommand.ExecuteReader();
						using (inheritedReader)
						{
							while (inheritedReader.Read())
							{
								WgsFolder inheritedFolder = new WgsFolder();
								this.readFolder(inheritedReader, inheritedFolder);
								// The parent is always in the dictionary, because the query only
								// matches Parent values taken from the IN list, and every one of
								// those was added to it.
								WgsFolder parentFolder = foldersById[inheritedFolder.Parent.Value];
								// An inheriting child takes its parent's owner name and access
								// level. A folder reached more than once keeps the highest level
								// seen.
								inheritedFolder.OwnerName = parentFolder.OwnerName;
								inheritedFolder.AccessLevel = parentFolder.AccessLevel;

								WgsFolder knownFolder;
								if (foldersById.TryGetValue(inheritedFolder.Id, out knownFolder))
								{
									if (knownFolder.AccessLevel < inheritedFolder.AccessLevel)
										knownFolder.AccessLevel = inheritedFolder.AccessLevel;
								}
								else
								{
									folders.Add(inheritedFolder);
									foldersById.Add(inheritedFolder.Id, inheritedFolder);
								}
							}
						}
					}

					// Count the sub folders and move orphans to the root
					foreach (WgsFolder folder in folders)
					{
						WgsFolder parentFolder;
						// Only parents present in the collection are counted. A folder whose
						// parent is absent, or whose Parent is null, gets Parent 0 and so shows as
						// a root.
						if (folder.Parent.HasValue && foldersById.TryGetValue(folder.Parent.Value, out parentFolder))
						{
							parentFolder.SubfolderCount += 1;
							continue;
						}
						folder.Parent = 0;
					}
				}

				Source.ResetConnection();
			}
		}
		#endregion


		/// <summary>
		/// Creates the command used by GetSharedFolders. SrcType 1 matches the user directly and
		/// SrcType 0 matches through the user's GroupLinks. DstType 2 matches a folder ID, DstType
		/// 1 a folder owner, and DstType 0 the members of a group. The last two branches return
		/// folders with Owner 0 and an empty owner name.
		/// </summary>
		private void createGetSharedFoldersCommand()
		{
			this.getSharedFoldersCommand = new OdbcCommand(
				"SELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM ((ACL\r\n\t\t\t\t  INNER JOIN Folders ON Folders.ID = ACL.Dst)\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE ACL.Src = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 1\r\n\t\t\t\t  AND ACL.DstType = 2\r\n\t\t\t\t\r\n\t\t\t\tUNION\r\n\t\t\t\t\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM ((ACL\r\n\t\t\t\t  INNER JOIN Folders ON Folders.Owner = ACL.Dst)\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE ACL.Src = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 1\r\n\t\t\t\t  AND ACL.DstType = 1\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM (((ACL\r\n\t\t\t\t  INNER JOIN GroupLinks ON ACL.Dst = GroupLinks.[Group])\r\n\t\t\t\t  INNER JOIN Folders ON GroupLinks.[User] = Folders.Owner)\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE ACL.Src = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 1\r\n\t\t\t\t  AND ACL.DstType = 0\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM (((ACL\r\n\t\t\t\t  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\r\n\t\t\t\t  INNER JOIN Folders ON ACL.Dst = Folders.ID)\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE GroupLinks.[User] = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 0\r\n\t\t\t\t  AND ACL.DstType = 2\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM (((ACL\r\n\t\t\t\t  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\r\n\t\t\t\t  INNER JOIN Folders ON ACL.Dst = Folders.Owner)\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE GroupLinks.[User] = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 0\r\n\t\t\t\t  AND ACL.DstType = 1\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, Users.Name AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM ((((ACL\r\n\t\t\t\t  INNER JOIN GroupLinks AS GroupLinks1 ON ACL.Src = GroupLinks1.[Group])\r\n\t\t\t\t  INNER JOIN GroupLinks AS GroupLinks2 ON ACL.Dst = GroupLinks2.[Group])\r\n\t\t\t\t  INNER JOIN Folders ON Folders.Owner = GroupLinks2.[User])\r\n\t\t\t\t  INNER JOIN Users ON Users.ID = Folders.Owner)\r\n\t\t\t\tWHERE GroupLinks1.[User] = ?\r\n\t\t\t\t  AND Folders.Owner <> ?\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 0\r\n\t\t\t\t  AND ACL.DstType = 0\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, '' AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM ACL\r\n\t\t\t\t  INNER JOIN Folders ON ACL.Dst = Folders.ID\r\n\t\t\t\tWHERE ACL.Src = ?\r\n\t\t\t\t  AND Folders.Owner = 0\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 1\r\n\t\t\t\t  AND ACL.DstType = 2\r\n\r\n\t\t\t\tUNION\r\n\r\n\t\t\t\tSELECT Folders.ID, Folders.Name, Folders.Parent, Folders.Owner, Folders.ItemTable, Folders.SystemFolder, Folders.InheritParentAccess, Folders.Created, Folders.Modified, Folders.SpecialType, Folders.LastItemUpdate, Folders.SyncFolder, Folders.[Rule], Folders.MoveToPublicFolder, Folders.Minutes, Folders.Validity, Folders.Subscribed, Folders.NoSelect, 0 AS SubfolderCount, '' AS OwnerName, ACL.AccessLevel\r\n\t\t\t\tFROM ((ACL\r\n\t\t\t\t  INNER JOIN Folders ON ACL.Dst = Folders.ID)\r\n\t\t\t\t  INNER JOIN GroupLinks ON ACL.Src = GroupLinks.[Group])\r\n\t\t\t\tWHERE GroupLinks.[User] = ?\r\n\t\t\t\t  AND Folders.Owner = 0\r\n\t\t\t\t  AND Folders.ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems')\r\n\t\t\t\t  AND ACL.SrcType = 0\r\n\t\t\t\t  AND ACL.DstType = 2");

			Source.AddParameter(this.getSharedFoldersCommand, "UserID0", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID1", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID2", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID3", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID4", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID5", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID6", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID7", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID8", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID9", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID10", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID11", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID12", OdbcType.Int);
			Source.AddParameter(this.getSharedFoldersCommand, "UserID13", OdbcType.Int);
		}

		#region Create Commands
		/// <summary>Creates the command object used in the access provider's add method.</summary>
		private void createAddCommand()
		{
			// Placeholders are positional, so the AddParameters values and the order of these
			// AddParameter calls must follow the column list of the insert. Created is written
			// only here, and the update leaves it unchanged.
			this.addCommand = new OdbcCommand("insert into Folders (Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
			Source.AddParameter(this.addCommand, "Name", OdbcType.NVarChar);
			Source.AddParameter(this.addCommand, "Parent", OdbcType.Int);
			Source.AddParameter(this.addCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.addCommand, "ItemTable", OdbcType.NVarChar);
			Source.AddParameter(this.addCommand, "SystemFolder", OdbcType.Bit);
			Source.AddParameter(this.addCommand, "InheritParentAccess", OdbcType.Bit);
			Source.AddParameter(this.addCommand, "Created", OdbcType.DateTime);
			Source.AddParameter(this.addCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(this.addCommand, "SpecialType", OdbcType.SmallInt);
			Source.AddParameter(this.addCommand, "LastItemUpdate", OdbcType.DateTime);
			Source.AddParameter(this.addCommand, "SyncFolder", OdbcType.Bit);
			Source.AddParameter(this.addCommand, "Rule", OdbcType.SmallInt);
			Source.AddParameter(this.addCommand, "MoveToPublicFolder", OdbcType.Int);
			Source.AddParameter(this.addCommand, "Minutes", OdbcType.Int);
			Source.AddParameter(this.addCommand, "Validity", OdbcType.Int);
			Source.AddParameter(this.addCommand, "Subscribed", OdbcType.Bit);
			Source.AddParameter(this.addCommand, "NoSelect", OdbcType.Bit);
		}
		/// <summary>Creates the command object used in the access provider's get system folders method.</summary>
		private void createGetSystemFoldersCommand()
		{
			// Placeholder order is Owner then ItemTable. Add sets them by index, so the order of
			// its calls does not matter.
			this.getSystemFoldersCommand = new OdbcCommand("select [ID] from Folders where (SystemFolder = 1 and Owner = ? and ItemTable = ?)");
			Source.AddParameter(this.getSystemFoldersCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getSystemFoldersCommand, "ItemTable", OdbcType.NVarChar);
		}

		/// <summary>Creates the command object used in the access provider's delete method.</summary>
		private void createDeleteCommand()
		{
			this.deleteCommand = new OdbcCommand("delete from Folders where (ID = ?)");
			Source.AddParameter(this.deleteCommand, "ID", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's delete method.</summary>
		private void createDeleteAllCommand()
		{
			// The single placeholder is bound by DeleteAll through DeleteParamters.Id, index 0.
			this.deleteAllCommand = new OdbcCommand("delete from Folders where (Owner = ?)");
			Source.AddParameter(this.deleteAllCommand, "Owner", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's exists method.</summary>
		private void createExistsCommand()
		{
			this.existsCommand = new OdbcCommand("select [ID] from Folders where ([ID] = ?)");
			Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's update method.</summary>
		private void createUpdateCommand()
		{
			// ID comes last because it binds the WHERE placeholder. UpdateParameters numbers the
			// parameters in this same order, without Created.
			this.updateCommand = new OdbcCommand("update Folders set [Name] = ?, Parent = ?, Owner = ?, ItemTable = ?, SystemFolder = ?, InheritParentAccess = ?, Modified = ?, SpecialType = ?, LastItemUpdate = ?, SyncFolder = ?, [Rule] = ?, MoveToPublicFolder = ?, Minutes = ?, Validity = ?, Subscribed = ?, NoSelect = ? where (ID = ?)");
			Source.AddParameter(this.updateCommand, "Name", OdbcType.NVarChar);
			Source.AddParameter(this.updateCommand, "Parent", OdbcType.Int);
			Source.AddParameter(this.updateCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.updateCommand, "ItemTable", OdbcType.NVarChar);
			Source.AddParameter(this.updateCommand, "SystemFolder", OdbcType.Bit);
			Source.AddParameter(this.updateCommand, "InheritParentAccess", OdbcType.Bit);
			Source.AddParameter(this.updateCommand, "Modified", OdbcType.DateTime);
			Source.AddParameter(this.updateCommand, "SpecialType", OdbcType.SmallInt);
			Source.AddParameter(this.updateCommand, "LastItemUpdate", OdbcType.DateTime);
			Source.AddParameter(this.updateCommand, "SyncFolder", OdbcType.Bit);
			Source.AddParameter(this.updateCommand, "Rule", OdbcType.SmallInt);
			Source.AddParameter(this.updateCommand, "MoveToPublicFolder", OdbcType.Int);
			Source.AddParameter(this.updateCommand, "Minutes", OdbcType.Int);
			Source.AddParameter(this.updateCommand, "Validity", OdbcType.Int);
			Source.AddParameter(this.updateCommand, "Subscribed", OdbcType.Bit);
			Source.AddParameter(this.updateCommand, "NoSelect", OdbcType.Bit);
			Source.AddParameter(this.updateCommand, "ID", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's get folder method.</summary>
		private void createGetFolderCommand()
		{
			// The ItemTable filter limits GetItem to the four listed types. The subfolder count
			// covers children of any type and owner.
			this.getFolderCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (ID = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			Source.AddParameter(this.getFolderCommand, "ID", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's get folders method.</summary>
		private void createGetFoldersCommand()
		{
			this.getFoldersCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			Source.AddParameter(this.getFoldersCommand, "Owner", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's get folders by type method.</summary>
		private void createGetFoldersByTypeCommand()
		{
			// Unlike the unfiltered queries, this one accepts any item table name, including types
			// outside the four.
			this.getFoldersByTypeCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? AND ItemTable = ?)");
			Source.AddParameter(this.getFoldersByTypeCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getFoldersByTypeCommand, "ItemTable", OdbcType.NVarChar);
		}

		/// <summary>Creates the command object used in the access provider's get id method.</summary>
		private void createGetIdCommand()
		{
			this.getIdCommand = new OdbcCommand("select ID from Folders where (Name = ? and Parent = ? and Owner = ? and ItemTable = ? and SystemFolder = ?)");
			Source.AddParameter(this.getIdCommand, "Name", OdbcType.NVarChar);
			Source.AddParameter(this.getIdCommand, "Parent", OdbcType.Int);
			Source.AddParameter(this.getIdCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getIdCommand, "ItemTable", OdbcType.NVarChar);
			Source.AddParameter(this.getIdCommand, "SystemFolder", OdbcType.Bit);
		}

		/// <summary>Creates the command object used in the access provider's get sub folders method.</summary>
		private void createGetSubFoldersCommand()
		{
			this.getSubFoldersCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = ? AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			Source.AddParameter(this.getSubFoldersCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getSubFoldersCommand, "Parent", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's get sub folders by type method.</summary>
		private void createGetSubFoldersByTypeCommand()
		{
			this.getSubFoldersByTypeCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = ? AND ItemTable = ?)");
			Source.AddParameter(this.getSubFoldersByTypeCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getSubFoldersByTypeCommand, "Parent", OdbcType.Int);
			Source.AddParameter(this.getSubFoldersByTypeCommand, "ItemTable", OdbcType.NVarChar);
		}

		/// <summary>Creates the command object used in the access provider's get root folders method.</summary>
		private void createGetRootFoldersCommand()
		{
			// Roots are rows with Parent = 0, so a folder with a null Parent is not returned.
			this.getRootFoldersCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = 0 AND ItemTable IN ('Contacts', 'Appointments', 'Tasks', 'NoteItems'))");
			Source.AddParameter(this.getRootFoldersCommand, "Owner", OdbcType.Int);
		}

		/// <summary>Creates the command object used in the access provider's get root folders by type method.</summary>
		private void createGetRootFoldersByTypeCommand()
		{
			this.getRootFoldersByTypeCommand = new OdbcCommand("select ID, Name, Parent, Owner, ItemTable, SystemFolder, InheritParentAccess, Created, Modified, SpecialType, LastItemUpdate, SyncFolder, [Rule], MoveToPublicFolder, Minutes, Validity, Subscribed, NoSelect, (SELECT COUNT(*) FROM Folders F2 WHERE F2.Parent = F1.ID) AS SubfolderCount from Folders F1 where (Owner = ? and Parent = 0 AND ItemTable = ?)");
			Source.AddParameter(this.getRootFoldersByTypeCommand, "Owner", OdbcType.Int);
			Source.AddParameter(this.getRootFoldersByTypeCommand, "ItemTable", OdbcType.NVarChar);
		}

		/// <summary>Creates the command object used in the access provider's last item update method.</summary>
		private void createLastItemUpdateCommand()
		{
			this.lastItemUpdateCommand = new OdbcCommand("update Folders set LastItemUpdate = ? where (ID = ?)");
			Source.AddParameter(this.lastItemUpdateCommand, "LastItemUpdate", OdbcType.DateTime);
			Source.AddParameter(this.lastItemUpdateCommand, "ID", OdbcType.Int);
		}
		#endregion

		#region Read Folders
		/// <summary>Reads the folder from the database inside the reader.</summary>
		/// <param name="reader">The database reader.</param>
		/// <param name="folder">The folder to return containing the retrieved data.</param>
		private void readFolder(OdbcDataReader reader, WgsFolder folder)
		{
			// Ordinals follow the column order of every select that feeds this method. ID is read
			// without a null check, so that column must never be null. Name and ItemTable keep
			// their previous values on null, while the other fields are set to null or false.
			folder.Id = reader.GetInt32((int)FoldersField.Id);

			if (!reader.IsDBNull((int)FoldersField.Name))
				folder.Name = reader.GetString((int)FoldersField.Name);

			if (!reader.IsDBNull((int)FoldersField.Parent))
				folder.Parent = reader.GetInt32((int)FoldersField.Parent);
			else
				folder.Parent = null;

			if (!reader.IsDBNull((int)FoldersField.Owner))
				folder.Owner = reader.GetInt32((int)FoldersField.Owner);
			else
				folder.Owner = null;

			if (!reader.IsDBNull((int)FoldersField.ItemTable))
				folder.FolderType = reader.GetString((int)FoldersField.ItemTable);

			if (!reader.IsDBNull((int)FoldersField.SystemFolder))
				folder.SystemFolder = reader.GetBoolean((int)FoldersField.SystemFolder);
			else
				folder.SystemFolder = false;

			if (!reader.IsDBNull((int)FoldersField.InheritParentAccess))
				folder.InheritParentAccess = reader.GetBoolean((int)FoldersField.InheritParentAccess);
			else
				folder.InheritParentAccess = false;

			if (!reader.IsDBNull((int)FoldersField.Created))
				folder.Created = reader.GetDateTime((int)FoldersField.Created);
			else
				folder.Created = null;

			if (!reader.IsDBNull((int)FoldersField.Modified))
				folder.Modified = reader.GetDateTime((int)FoldersField.Modified);
			else
				folder.Modified = null;

			if (!reader.IsDBNull((int)FoldersField.SpecialType))
				folder.SpecialType = reader.GetInt16((int)FoldersField.SpecialType);
			else
				folder.SpecialType = null;

			if (!reader.IsDBNull((int)FoldersField.LastItemUpdate))
				folder.LastItemUpdate = reader.GetDateTime((int)FoldersField.LastItemUpdate);
			else
				folder.LastItemUpdate = null;

			if (!reader.IsDBNull((int)FoldersField.SyncFolder))
				folder.SyncFolder = reader.GetBoolean((int)FoldersField.SyncFolder);
			else
				folder.SyncFolder = false;

			if (!reader.IsDBNull((int)FoldersField.Rule))
				folder.Rule = reader.GetInt16((int)FoldersField.Rule);
			else
				folder.Rule = null;

			if (!reader.IsDBNull((int)FoldersField.MoveToPublicFolder))
				folder.MoveToPublicFolder = reader.GetInt32((int)FoldersField.MoveToPublicFolder);
			else
				folder.MoveToPublicFolder = null;

			if (!reader.IsDBNull((int)FoldersField.Minutes))
				folder.Minutes = reader.GetInt32((int)FoldersField.Minutes);
			else
				folder.Minutes = null;
			if (!reader.IsDBNull((int)FoldersField.Validity))
				folder.Validity = reader.GetInt32((int)FoldersField.Validity);
			else
				folder.Validity = null;

			if (!reader.IsDBNull((int)FoldersField.Subscribed))
				folder.Subscribed = reader.GetBoolean((int)FoldersField.Subscribed);
			else
				folder.Subscribed = false;

			if (!reader.IsDBNull((int)FoldersField.NoSelect))
				folder.NoSelect = reader.GetBoolean((int)FoldersField.NoSelect);
			else
				folder.NoSelect = false;

			// The shared and inherited queries return 0 AS SubfolderCount, so those folders start
			// at zero and are counted in GetSharedFolders.
			if (!reader.IsDBNull((int)FoldersField.SubfolderCount))
				folder.SubfolderCount = reader.GetInt32((int)FoldersField.SubfolderCount);
			else
				folder.SubfolderCount = 0;
		}

		/// <summary>Reads the shared folder from the database inside the reader.</summary>
		/// <param name="reader">The database reader.</param>
		/// <param name="folder">The folder to return containing the retrieved data.</param>
		private void readSharedFolder(OdbcDataReader reader, WgsFolder folder)
		{
			this.readFolder(reader, folder);

			// Columns 19 and 20 exist only in the shared-folders query. The inherited-folder query
			// returns 19 columns and is read with readFolder alone.
			if (!reader.IsDBNull((int)PublicFoldersField.OwnerName))
				folder.OwnerName = reader.GetString((int)PublicFoldersField.OwnerName);
			else
				folder.OwnerName = null;

			// AccessLevel is read without a null check and cast without a range check, so
			// ACL.AccessLevel must be non-null.
			folder.AccessLevel = (WgsFolderAccessLevel)reader.GetInt32((int)PublicFoldersField.AccessLevel);
		}
		#endregion

		#region Cleanup Methods
		/// <summary>Deletes the contents of the folder.</summary>
		/// <param name="folder">The folder whose contents are deleted.</param>
		private void deleteFolderContents(WgsFolder folder)
		{
			// Unknown folder types fall through and leave their items in place. Source is
			// reassigned on every call because a cached provider may hold an earlier Source.
			switch (folder.FolderType)
			{
				case "Contacts":
					if (this.contactProvider == null)
						this.contactProvider = new WgsAccessContactProvider();
					contactProvider.Source = Source;
					this.contactProvider.DeleteAll(folder.Id);
					break;
				case "Tasks":
					if (this.taskProvider == null)
						this.taskProvider = new WgsAccessTaskProvider();
					taskProvider.Source = Source;
					this.taskProvider.DeleteAll(folder.Id);
					break;
				case "Appointments":
					if (this.appointmentProvider == null)
						this.appointmentProvider = new WgsAccessAppointmentProvider();
					appointmentProvider.Source = Source;
					this.appointmentProvider.DeleteAll(folder.Id);
					break;
				case "NoteItems":
					if (this.noteItemProvider == null)
						this.noteItemProvider = new WgsAccessNoteItemProvider();
					noteItemProvider.Source = Source;
					this.noteItemProvider.DeleteAll(folder.Id);
					break;
				case "Journal":
					if (this.journalProvider == null)
						this.journalProvider = new WgsAccessJournalEntryProvider();
					journalProvider.Source = Source;
					this.journalProvider.DeleteAll(folder.Id);
					break;
				default:
					break;
			}
		}
		#endregion
		/// <summary>
		/// Deletes every subfolder of the folder, each together with its own subfolders and
		/// contents.
		/// </summary>
		private void deleteSubFolders(WgsFolder folder)
		{
			// Recursing through Delete removes the whole subtree depth-first. GetSubFolders
			// returns only children of the same owner whose type is one of the four listed in its
			// query, so other children are not visited.
			WgsFolderCollection subFolders = this.GetSubFolders(folder);
			foreach (WgsFolder subFolder in subFolders)
			{
				this.Delete(subFolder);
			}
		}
	}
}
