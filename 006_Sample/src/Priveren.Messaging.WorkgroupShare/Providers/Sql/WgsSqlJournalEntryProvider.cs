/*
 * Stores and loads journal entries in a Journal table over ODBC, taking pooled connections from a
 * shared provider source. Each public operation builds a fresh positional command, fills its
 * parameters by the index of a private enum, runs it, and then keeps the entry's notes and its
 * folder's last-update time in step through a note provider and a folder provider. Both helper
 * providers are handed this object's Source right before each use, so Source must be set before
 * any operation runs. Add, Update and the delete methods stamp one computed timestamp on the entry
 * and on its folder, so the two agree.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
  using System;
  using System.Text;
  using System.Data;
  using System.Data.Odbc;

  /// <summary>
  /// SQL-backed journal entry provider: every override maps one entry operation to one or two
  /// Journal statements plus note and folder bookkeeping.
  /// </summary>
  public class WgsSqlJournalEntryProvider : WgsJournalEntryProvider
  {
    #region enums

    //------------------------------------------------------------
    //  ADD PARAMETERS
    //------------------------------------------------------------
    #region AddParameters
    private enum AddParameters
    {
      /// <summary>
      /// Member order must match the placeholder order in createAddCommand, because each value is
      /// cast to an int and used as an index into command.Parameters.
      /// </summary>
      Name,
      Owner,
      Folder,
      Created,
      Modified,
      Private,
      Categories,
      MessageClass,
    }
    #endregion

    //------------------------------------------------------------
    //  DELETE PARAMETERS
    //------------------------------------------------------------
    #region DeleteParameters
    private enum DeleteParameters
    {
      /// <summary>
      /// Its single value, 0, is the index of the only placeholder in createDeleteCommand.
      /// </summary>
      Id,
    }
    #endregion

    //------------------------------------------------------------
    //  DELETE ALL PARAMETERS
    //------------------------------------------------------------
    #region DeleteAllParameters
    private enum DeleteAllParameters
    {
      /// <summary>
      /// Its single value, 0, is the index of the Folder placeholder in createDeleteAllCommand.
      /// </summary>
      Folder,
    }
    #endregion

    //------------------------------------------------------------
    //  EXISTS PARAMETERS
    //------------------------------------------------------------
    #region ExistsParameters
    private enum ExistsParameters
    {
      /// <summary>
      /// Its single value, 0, is the index of the ID placeholder added in createExistsCommand.
      /// </summary>
      Id,
    }
    #endregion

    //------------------------------------------------------------
    //  GET ID PARAMETERS
    //------------------------------------------------------------
    #region GetIdParameters
    private enum GetIdParameters
    {
      /// <summary>
      /// ODBC placeholders are positional and each "?" is bound once, so every nullable column
      /// needs two slots: one for the equality test and one for the "? is null" test. Add passes
      /// the same value into both slots of a pair.
      /// </summary>
      Owner,
      OwnerIsNull,
      Folder,
      FolderIsNull,
      Name,
      NameIsNull,
    }
    #endregion

    //------------------------------------------------------------
    //  UPDATE PARAMETERS
    //------------------------------------------------------------
    #region UpdateParameters
    private enum UpdateParameters
    {
      /// <summary>
      /// Order matches createUpdateCommand, where Id comes last because it fills the placeholder in
      /// the where clause.
      /// </summary>
      Name,
      Owner,
      Folder,
      Modified,
      Private,
      Categories,
      MessageClass,
      Id,
    }
    #endregion
    #endregion

    //------------------------------------------------------------
    //  JOURNAL ENTRY FIELDS
    //------------------------------------------------------------
    #region JournalField
    private enum JournalField
    {
      /// <summary>
      /// These values are column ordinals in the select lists of createGetJournalEntryCommand and
      /// createGetJournalEntriesCommand. Adding or reordering columns in either query means
      /// changing this enum to match.
      /// </summary>
      Id,
      Name,
      Owner,
      Folder,
      Created,
      Modified,
      Private,
      Categories,
      MessageClass,
    }
    #endregion

    //------------------------------------------------------------
    //  GET ITEM PARAMETERS
    //------------------------------------------------------------
    #region GetJournalEntryParameters
    private enum GetJournalEntryParameters
    {
      /// <summary>
      /// Its value, 0, indexes the single placeholder. GetItems also uses it for the Folder
      /// placeholder of the list query, which is likewise at position 0.
      /// </summary>
      Id,
    }
    #endregion



    #region members

    /// <summary>
    /// Gives access to the connection pool and the parameter helpers. The note and folder providers
    /// get this same value before each call.
    /// </summary>
    private WgsSqlProviderSource source;
    /// <summary>
    /// One note provider is reused for every call. Its Source is reassigned from this provider's
    /// Source each time, so it follows later changes to Source.
    /// </summary>
    private WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();
    /// <summary>
    /// Used only to set a folder's last item update time after an entry is added, changed or
    /// deleted.
    /// </summary>
    private WgsSqlFolderProvider folderProvider = new WgsSqlFolderProvider();

    #region Source

    //------------------------------------------------------------
    //  Source
    //------------------------------------------------------------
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
    #endregion

    #endregion

    #region construction/destruction

    //------------------------------------------------------------
    //  WgsSqlJournalEntryProvider
    //------------------------------------------------------------
    public WgsSqlJournalEntryProvider()
    {
    }

    //------------------------------------------------------------
    //  WgsSqlJournalEntryProvider
    //------------------------------------------------------------
    public WgsSqlJournalEntryProvider(WgsSqlProviderSource accessSource)
    {
      // The parameterless constructor leaves Source null. Every database method dereferences
      // Source, so that constructor must be followed by setting Source.
      Source = accessSource;
    }

    #endregion

    #region command factories

    //------------------------------------------------------------
    //  createAddCommand
    //------------------------------------------------------------
    private OdbcCommand createAddCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "insert into Journal ([Name], Owner, Folder, Created, Modified, Private, Categories, MessageClass) " +
        "values (?, ?, ?, ?, ?, ?, ?, ?)"
        )
        {
          Parameters = 
          {
            {"Name"        , OdbcType.NVarChar},
            {"Owner"       , OdbcType.Int},
            {"Folder"      , OdbcType.Int},
            {"Created"     , OdbcType.DateTime},
            {"Modified"    , OdbcType.DateTime},
            {"Private"     , OdbcType.Bit},
            {"Categories"  , OdbcType.NVarChar},
            {"MessageClass", OdbcType.NVarChar},
          }
        };
    }

    //------------------------------------------------------------
    //  createDeleteCommand
    //------------------------------------------------------------
    #region createDeleteCommand
    private OdbcCommand createDeleteCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "delete from Journal where (ID = ?)"
        )
        {
          Parameters =
          {
            {"ID", OdbcType.Int},
          }
        };
    }
    #endregion

    //------------------------------------------------------------
    //  createDeleteAllCommand
    //------------------------------------------------------------
    #region createDeleteAllCommand
    private OdbcCommand createDeleteAllCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "delete from Journal where (Folder = ?)"
        )
        {
          Parameters =
          {
            {"Folder", OdbcType.Int},
          }
        };
    }
    #endregion

    //------------------------------------------------------------
    //  createExistsCommand
    //------------------------------------------------------------
    #region createExistsCommand
    private OdbcCommand createExistsCommand()
    {
      // Unlike the other factories, this one calls Source.AddParameter, so Source must already be
      // set when the command is created.
      OdbcCommand command = new OdbcCommand("select [ID] from Journal where ([ID] = ?)");
      // Registers the single Int parameter that Exists fills at index 0.
      Source.AddParameter(command, "ID", OdbcType.Int);
      return command;
    }
    #endregion

    //------------------------------------------------------------
    //  createGetIdCommand
    //------------------------------------------------------------
    #region createGetIdCommand
    private OdbcCommand createGetIdCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "select max([ID]) from Journal where ((Owner = ? or (? is null and Owner is null)) and (Folder = ? or (? is null and Folder is null)) and (Name = ? or (? is null and Name is null)))"
        )
        {
          Parameters =
          {
            {"Owner", OdbcType.Int},
            {"OwnerIsNull", OdbcType.Int},
            {"Folder", OdbcType.Int},
            {"FolderIsNull", OdbcType.Int},
            {"Name", OdbcType.NVarChar},
            {"NameIsNull", OdbcType.NVarChar},
          }
        };
    }
    #endregion

    //------------------------------------------------------------
    //  createUpdateCommand
    //------------------------------------------------------------
    #region createUpdateCommand
    private OdbcCommand createUpdateCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "update Journal set Name = ?, Owner = ?, Folder = ?, Modified = ?, Private = ?, Categories = ?, MessageClass = ? where ([ID] = ? )"
        )
        {
          Parameters =
          {
            {"Name"        , OdbcType.NVarChar},
            {"Owner"       , OdbcType.Int},
            {"Folder"      , OdbcType.Int},
            {"Modified"    , OdbcType.DateTime},
            {"Private"     , OdbcType.Bit},
            {"Categories"  , OdbcType.NVarChar},
            {"MessageClass", OdbcType.NVarChar},
            {"ID"          , OdbcType.Int},
          }
        };
    }
    #endregion

    //------------------------------------------------------------
    //  createGetJournalEntryCommand
    //------------------------------------------------------------
    #region createGetJournalEntryCommand
    private OdbcCommand createGetJournalEntryCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "select Id, Name, Owner, Folder, Created, Modified, Private, Categories, MessageClass from Journal where ([ID] = ?)"
        )
        {
          Parameters =
          {
            {"ID", OdbcType.Int},
          }
        };
    }
    #endregion

    //------------------------------------------------------------
    //  createGetJournalEntriesCommand
    //------------------------------------------------------------
    #region createGetJournalEntriesCommand
    private OdbcCommand createGetJournalEntriesCommand()
    {
      // build the command
      return new OdbcCommand
        (
        "select Id, Name, Owner, Folder, Created, Modified, Private, Categories, MessageClass from Journal where (Folder = ?)"
        )
        {
          Parameters =
          {
            {"Folder", OdbcType.Int},
          }
        };
    }
    #endregion

    #endregion

    #region readers

    //------------------------------------------------------------
    //  readJournalEntry
    //------------------------------------------------------------
    private void readJournalEntry(OdbcDataReader reader, WgsJournalEntry journalEntry)
    {
      // read the content row
      journalEntry.Id = reader.GetInt32((int)JournalField.Id);
      
      // For Name, Categories and MessageClass a NULL column leaves the property as it was on the
      // passed object. The nullable Owner, Folder, Created and Modified properties are set to null
      // explicitly instead.
      if (!reader.IsDBNull((int)JournalField.Name))
        journalEntry.Name = reader.GetString((int)JournalField.Name);

      // Owner and Folder are nullable ints, so NULL columns map to null rather than 0.
      if (!reader.IsDBNull((int)JournalField.Owner))
        journalEntry.OwnerId = reader.GetInt32((int)JournalField.Owner);
      else
        journalEntry.OwnerId = null;

      // A null Folder makes Add, Update and Delete skip the folder timestamp update.
      if (!reader.IsDBNull((int)JournalField.Folder))
        journalEntry.Folder = reader.GetInt32((int)JournalField.Folder);
      else
        journalEntry.Folder = null;

      // Created and Modified hold the adjusted times written by Add and Update.
      if (!reader.IsDBNull((int)JournalField.Created))
        journalEntry.Created = reader.GetDateTime((int)JournalField.Created);
      else
        journalEntry.Created = null;

      // Modified is set to null when the column is NULL, like Created.
      if (!reader.IsDBNull((int)JournalField.Modified))
        journalEntry.Modified = reader.GetDateTime((int)JournalField.Modified);
      else
        journalEntry.Modified = null;


      // Private is read with no NULL test, so every row is expected to hold a value in that
      // column.
      journalEntry.Private = reader.GetBoolean((int)JournalField.Private);
      
      if (!reader.IsDBNull((int)JournalField.Categories))
        journalEntry.Categories = reader.GetString((int)JournalField.Categories);

      if (!reader.IsDBNull((int)JournalField.MessageClass))
        journalEntry.MessageClass = reader.GetString((int)JournalField.MessageClass);

      // Notes
      noteProvider.Source = Source;
      // Notes are matched by the entry id together with the owner table name "Journal". They are
      // loaded for each row while the caller's reader is still open, which adds one note query per
      // entry read.
      noteProvider.GetItems(journalEntry.Id, "Journal", journalEntry.Notes);
    }
    #endregion

    #region notes

    //------------------------------------------------------------
    //  updateJournalEntryNotes
    //------------------------------------------------------------
    private void updateJournalEntryNotes(WgsJournalEntry journalEntry)
    {
      // Notes are stored separately. This syncs the in-memory collection to them: first removed
      // notes are deleted, then every remaining note is written.
      noteProvider.Source = Source;

      // delete any items that are no longer in the collection
      foreach (WgsNote itemToDelete in journalEntry.Notes.DeletedItems)
        noteProvider.Delete(itemToDelete.Id);
      // The deleted list is cleared after the deletes, so a later save does not try to delete the
      // same notes again.
      journalEntry.Notes.ClearDeletedItems();

      // update all the current items
      foreach (WgsNote note in journalEntry.Notes)
      {
        // Each note is re-stamped with the entry's id and table. This is how notes added before
        // the entry had an id (see Add) get linked to it.
        note.OwnerId = journalEntry.Id;
        note.OwnerTable = "Journal";
        // Whether this inserts or updates is decided by the note provider. Every current note is
        // written, whether or not it changed.
        noteProvider.Update(note);
      }
    }

    //------------------------------------------------------------
    //  deleteJournalEntryNotes
    //------------------------------------------------------------
    private void deleteJournalEntryNotes(WgsJournalEntry journalEntry)
    {
      // Removes every note stored under this entry's id and the "Journal" table, whatever the
      // in-memory collection holds.
      noteProvider.Source = Source;
      noteProvider.DeleteAll(journalEntry.Id, "Journal");
    }
    #endregion


    #region WgsJournalEntryProvider Members

    //------------------------------------------------------------
    //  Add
    //------------------------------------------------------------
    #region Add
    public override void Add(WgsJournalEntry journalEntry)
    {
      // One timestamp is computed here and used for Created, Modified and the folder update. In
      // daylight saving time one hour is added to UTC. For example, local 14:00 at UTC+2 in summer
      // becomes 12:00 UTC and is stored as 13:00. In winter, local 14:00 at UTC+1 is stored as
      // 13:00.
      DateTime dtNow = DateTime.Now;
      if (dtNow.IsDaylightSavingTime())
        dtNow = dtNow.ToUniversalTime().AddHours(1);
      else
        dtNow = dtNow.ToUniversalTime();

      // add and execute the command
      using (OdbcCommand command = createAddCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // The pooled connection is released when the using block ends, before the id lookup
        // acquires another one.
        command.Connection = connection.Item;
        
        // Nullable values go through SetOptionalParameter. Only the non-nullable Private flag uses
        // SetRequiredParameter.
        Source.SetOptionalParameter<string>(command, (int)AddParameters.Name       , journalEntry.Name);
        Source.SetOptionalParameter<int?>(command, (int)AddParameters.Owner      , journalEntry.OwnerId);
        Source.SetOptionalParameter<int?>(command, (int)AddParameters.Folder     , journalEntry.Folder);
        
        // Created is written back onto the entry, so the caller's object carries the same time as
        // the stored row.
        journalEntry.Created = dtNow;
        Source.SetOptionalParameter<DateTime?>(command, (int)AddParameters.Created    , journalEntry.Created);

        // On insert, Modified is set equal to Created.
        journalEntry.Modified = dtNow;
        Source.SetOptionalParameter<DateTime?>(command, (int)AddParameters.Modified   , journalEntry.Modified);
        
        // Private is always bound as a plain bool.
        Source.SetRequiredParameter<bool>(command, (int)AddParameters.Private    , journalEntry.Private);
        Source.SetOptionalParameter<string>(command, (int)AddParameters.Categories , journalEntry.Categories);

        // MessageClass is forced on every add, so any value the caller set is replaced.
        journalEntry.MessageClass = "IPM.Journal";
        Source.SetOptionalParameter<string>(command, (int)AddParameters.MessageClass, journalEntry.MessageClass);
        
        // The insert does not return the generated key, so the id is looked up separately below.
        command.ExecuteNonQuery();
      }
      
      // get the id of the added object
      using (OdbcCommand command = createGetIdCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // The id lookup runs on a separately acquired connection, matching the new row by owner,
        // folder and name.
        command.Connection = connection.Item;
        Source.SetOptionalParameter<int?>(command, (int)GetIdParameters.Owner, journalEntry.OwnerId);
        // The same value goes into the IsNull slot so NULLs match. For example, with OwnerId null,
        // "Owner = ?" is not true, but "(? is null and Owner is null)" is true for rows with a
        // NULL owner.
        Source.SetOptionalParameter<int?>(command, (int)GetIdParameters.OwnerIsNull, journalEntry.OwnerId);
        Source.SetOptionalParameter<int?>(command, (int)GetIdParameters.Folder, journalEntry.Folder);
        Source.SetOptionalParameter<int?>(command, (int)GetIdParameters.FolderIsNull, journalEntry.Folder);
        Source.SetOptionalParameter<string>(command, (int)GetIdParameters.Name, journalEntry.Name);
        // Name gets the same treatment, so an entry with no name matches rows whose Name is NULL.
        Source.SetOptionalParameter<string>(command, (int)GetIdParameters.NameIsNull, journalEntry.Name);

        // max([ID]) picks the highest ID among all rows with the same owner, folder and name. The
        // call to updateJournalEntryNotes comes after this, so notes are saved with the new id.
        journalEntry.Id = (int)command.ExecuteScalar();
      }

      // add notes
      updateJournalEntryNotes(journalEntry);

      // update the folder's modified date
      if (journalEntry.Folder != null)
      {
        // The folder gets the same timestamp as the entry's Created and Modified values. Entries
        // without a folder skip this step.
        folderProvider.Source = Source;
        folderProvider.SetLastItemUpdate((int) journalEntry.Folder, dtNow);
      }
    }
    #endregion

    //------------------------------------------------------------
    //  Delete
    //------------------------------------------------------------
    #region Delete
    public override void Delete(WgsJournalEntry journalEntry)
    {
      // delete the journal's notes
      deleteJournalEntryNotes(journalEntry);

      // delete the journal
      using (OdbcCommand command = createDeleteCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // The notes have already been removed by deleteJournalEntryNotes before this row delete
        // runs.
        command.Connection = connection.Item;
        // Only the Id is used, so the entry object only needs a correct Id and Folder for this
        // method.
        Source.SetRequiredParameter<int>(command, (int)DeleteParameters.Id, journalEntry.Id);
        command.ExecuteNonQuery();
      }

      // update the folder's modified date
      if (journalEntry.Folder != null)
      {
        // The adjusted timestamp is computed only when there is a folder to stamp. It uses the
        // same daylight saving rule as Add.
        DateTime dtNow = DateTime.Now;
        if (dtNow.IsDaylightSavingTime())
          dtNow = dtNow.ToUniversalTime().AddHours(1);
        else
          dtNow = dtNow.ToUniversalTime();

        folderProvider.Source = Source;
        // Records the delete as the folder's latest item change.
        folderProvider.SetLastItemUpdate((int)journalEntry.Folder, dtNow);
      }
    }

    //------------------------------------------------------------
    //  Delete
    //------------------------------------------------------------
    public override void Delete(int id)
    {
      // The entry is loaded first so that Delete(entry) knows its notes and folder. If no row
      // matches, GetItem leaves the new object unfilled and it is passed on as is.
      WgsJournalEntry journalEntry = GetItem(id);
      Delete(journalEntry);
    }
    #endregion

    //------------------------------------------------------------
    //  DeleteAll
    //------------------------------------------------------------
    #region DeleteAll
    public override void DeleteAll(int folderId)
    {
      // get all the journal items
      WgsJournalEntryCollection journalEntries = GetItems(folderId);

      // delete the journals notes
      foreach (WgsJournalEntry journalEntry in journalEntries)
        deleteJournalEntryNotes(journalEntry);

      // delete all the journal items
      using (OdbcCommand command = createDeleteAllCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // GetItems ran first and loaded every entry, including its notes, so each entry's notes
        // could be deleted. Then this single statement removes all Journal rows in the folder.
        command.Connection = connection.Item;
        // The folder id is bound at index 0, the only placeholder in the delete-all command.
        Source.SetRequiredParameter<int>(command, (int)DeleteAllParameters.Folder, folderId);
        command.ExecuteNonQuery();
      }

      // update the folder's modified date
      folderProvider.Source = Source;
      // Same daylight saving adjustment as in Add.
      DateTime dtNow = DateTime.Now;
      if (dtNow.IsDaylightSavingTime())
        dtNow = dtNow.ToUniversalTime().AddHours(1);
      else
        dtNow = dtNow.ToUniversalTime();

      // Unlike Delete and Update, the folder is stamped every time, even when it held no entries.
      folderProvider.SetLastItemUpdate(folderId, dtNow);
    }
    #endregion

    //------------------------------------------------------------
    //  Exists
    //------------------------------------------------------------
    #region Exists
    public override bool Exists(int id)
    {
      using (OdbcCommand command = createExistsCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // A single-column select on the key reports whether the row is present.
        command.Connection = connection.Item;
        Source.SetRequiredParameter<int>(command, (int)ExistsParameters.Id, id);
        // ExecuteScalar gives null when no row matches, which yields false. Otherwise it gives the
        // boxed ID, which yields true.
        int? exists = (int?)command.ExecuteScalar();

        return exists != null;
      }
    }
    #endregion

    //------------------------------------------------------------
    //  Update
    //------------------------------------------------------------
    #region Update
    public override void Update(WgsJournalEntry journalEntry)
    {
      // if this is even new, add it.
      if (journalEntry.Id == 0)
      {
        // An Id of 0 marks an entry that was never stored. Add inserts it, assigns its Id and
        // stamps the folder, so nothing below runs.
        Add(journalEntry);
        return;
      }


      // Same daylight saving adjustment as in Add, used for both Modified and the folder stamp.
      DateTime dtNow = DateTime.Now;
      if (dtNow.IsDaylightSavingTime())
        dtNow = dtNow.ToUniversalTime().AddHours(1);
      else
        dtNow = dtNow.ToUniversalTime();

      // update notes
      updateJournalEntryNotes(journalEntry);
    
      // update the command
      using (OdbcCommand command = createUpdateCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // updateJournalEntryNotes has already run before this row update, so notes are saved first
        // using the existing Id.
        command.Connection = connection.Item;
        
        // Every column except Created is rewritten from the object, so Created keeps its stored
        // value.
        Source.SetOptionalParameter<string>(command, (int)UpdateParameters.Name       , journalEntry.Name);
        Source.SetOptionalParameter<int?>(command  , (int)UpdateParameters.Owner      , journalEntry.OwnerId);
        Source.SetOptionalParameter<int?>(command  , (int)UpdateParameters.Folder     , journalEntry.Folder);

        // Modified is refreshed on the object as well as in the row.
        journalEntry.Modified = dtNow;
        Source.SetOptionalParameter<DateTime?>(command, (int)UpdateParameters.Modified   , journalEntry.Modified);

        Source.SetRequiredParameter<bool>(command  , (int)UpdateParameters.Private    , journalEntry.Private);
        Source.SetOptionalParameter<string>(command, (int)UpdateParameters.Categories , journalEntry.Categories);

        // MessageClass is forced again on update, just as in Add.
        journalEntry.MessageClass = "IPM.Journal";
        Source.SetOptionalParameter<string>(command, (int)UpdateParameters.MessageClass , journalEntry.MessageClass);
        // Id is bound last because it fills the where-clause placeholder after the seven set
        // values.
        Source.SetRequiredParameter<int>(command   , (int)UpdateParameters.Id         , journalEntry.Id);

        // If no row has this Id, the update changes nothing and raises no error here.
        command.ExecuteNonQuery();
      }

      // update the folder's modified date
      if (journalEntry.Folder != null)
      {
        // Only an entry with a folder stamps that folder. If the entry moved to a new folder, only
        // the new one is stamped.
        folderProvider.Source = Source;
        folderProvider.SetLastItemUpdate((int)journalEntry.Folder, dtNow);
      }
    }
    #endregion


    //------------------------------------------------------------
    //  GetItem
    //------------------------------------------------------------
    #region GetItem
    public override WgsJournalEntry GetItem(int id)
    {
      // Returns a new object even when no row matches. In that case its fields stay at whatever
      // WgsJournalEntry sets by default.
      WgsJournalEntry journalEntry = new WgsJournalEntry();
      GetItem(id, journalEntry);
      return journalEntry;
    }

    //------------------------------------------------------------
    //  GetItem
    //------------------------------------------------------------
    public override void GetItem(int id, WgsJournalEntry journalEntry)
    {
      using (OdbcCommand command = createGetJournalEntryCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // The id is assigned straight through the parameter indexer rather than through a Source
        // helper.
        command.Connection = connection.Item;
        
        // set the id parameter
        command.Parameters[(int)GetJournalEntryParameters.Id].Value = id;

        // execute the statement
        using (OdbcDataReader reader = command.ExecuteReader())
        {
          // read the journal entry
          if (reader.Read())
            readJournalEntry(reader, journalEntry);
        }
      }
    }
    #endregion

    //------------------------------------------------------------
    //  GetItems
    //------------------------------------------------------------
    #region GetItems
    public override WgsJournalEntryCollection GetItems(int folderId)
    {
      // Wraps the filling overload with a new, empty collection.
      WgsJournalEntryCollection journalEntries = new WgsJournalEntryCollection();
      GetItems(folderId, journalEntries);
      return journalEntries;
    }

    //------------------------------------------------------------
    //  GetModifiedItems
    //------------------------------------------------------------
    public override WgsJournalEntryCollection GetModifiedItems(int folderId, DateTime rangeStart)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    //------------------------------------------------------------
    //  GetItemsByDate
    //------------------------------------------------------------
    public override WgsJournalEntryCollection GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    //------------------------------------------------------------
    //  GetItems
    //------------------------------------------------------------
    public override void GetItems(int folderId, WgsJournalEntryCollection journalEntries)
    {
      // build and execute the command
      using (OdbcCommand command = createGetJournalEntriesCommand())
      using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
      {
        // The folder id goes into parameter index 0, the single Folder placeholder of the list
        // query.
        command.Connection = connection.Item;
        
        // set the folder parameter
        command.Parameters[(int)GetJournalEntryParameters.Id].Value = folderId;

        // execute the statement
        using (OdbcDataReader reader = command.ExecuteReader())
        {
          // read the journal entries
          while (reader.Read())
          {
            // A fresh object is created per row and appended, so entries already in the passed
            // collection are kept. Each row also loads its notes through readJournalEntry.
            WgsJournalEntry journalEntry = new WgsJournalEntry();
            readJournalEntry(reader, journalEntry);
            journalEntries.Add(journalEntry);
          }
        }
      }
    }

    //------------------------------------------------------------
    //  GetModifiedItems
    //------------------------------------------------------------
    public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsJournalEntryCollection journalEntries)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    //------------------------------------------------------------
    //  GetItemsByDate
    //------------------------------------------------------------
    public override void GetItemsByDate(int folderId, DateTime rangeStart, DateTime rangeEnd, WgsJournalEntryCollection journalEntries)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion

    //------------------------------------------------------------
    //  GetItemCount
    //------------------------------------------------------------
    #region GetItemCount
    public override int GetItemCount(int folderId)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    //------------------------------------------------------------
    //  GetItemCount
    //------------------------------------------------------------
    public override int GetItemCount(int folderId, DateTime rangeStart)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion
    #endregion
  }
}
