using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.Diagnostics;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// Provides methods to add, update, delete and retrieve collections of <see cref="WgsNote"/>.
    /// </summary>
    /// <remarks>
    /// Use this provider through the <see cref="WgsDataAccess.GetProvider{T}()"/> method.
    /// </remarks>
    public class WgsSqlNoteProvider : WgsNoteProvider
    {
        /// <summary>
        /// Every operation reads Source.Connections, so Source must be assigned before any call
        /// when the parameterless constructor is used.
        /// </summary>
        private WgsSqlProviderSource source;

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlNoteProvider"/> class.
        /// </summary>
        public WgsSqlNoteProvider()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WgsSqlNoteProvider"/> class with a reference to an open <see cref="WgsSqlProviderSource"/>
        /// </summary>
        public WgsSqlNoteProvider(WgsSqlProviderSource accessSource)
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
        /// Adds the specified <see cref="WgsNote"/> to the collection of notes from the source.
        /// </summary>
        /// <param name="note"></param>
        public override void Add(WgsNote note)
        {
            // insert the note
            using (OdbcCommand command = createAddCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                // The command runs on the pooled connection held by this acquisition. Both the
                // command and the acquisition are disposed when the block ends, even if execution
                // throws.
                command.Connection = acquire.Item;

                // set the optional parameters including body rtf but not the id
                Source.SetOptionalParameter(command, (int)AddParameters.Text, note.Text);
                Source.SetOptionalParameter(command, (int)AddParameters.Format, note.Format);
                Source.SetOptionalParameter(command, (int)AddParameters.Encoding, note.Encoding);
                Source.SetOptionalParameter(command, (int)AddParameters.Charset, note.CharacterSet);
                Source.SetOptionalParameter(command, (int)AddParameters.OwnerTable, note.OwnerTable);
                Source.SetOptionalParameter(command, (int)AddParameters.OwnerId, note.OwnerId);
                Source.SetOptionalParameter(command, (int)AddParameters.BodyType, note.BodyType);
                // The insert does not return the new key, so the second command below looks it up.
                command.ExecuteNonQuery();
            }

            // select the id of the inserted note
            using (OdbcCommand command = createGetIdCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                // The id lookup uses its own command and acquisition, because the insert block has
                // already disposed its own.
                command.Connection = acquire.Item;

                // set the optional parameters (ownertable and ownerid)
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerTable, note.OwnerTable);
                // Each owner value is bound twice because each '?' takes exactly one value. The
                // first copy is compared with '=' and the second feeds the 'is null' test.
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerTableCheck, note.OwnerTable);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerId, note.OwnerId);
                Source.SetOptionalParameter(command, (int)GetIdParameters.OwnerIdCheck, note.OwnerId);

                // set the id field of the note
                note.Id = (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes the specified <see cref="WgsNote"/> from the source.
        /// </summary>
        /// <param name="note"></param>
        public override void Delete(WgsNote note)
        {
            Delete(note.Id);
        }

        /// <summary>
        /// Deletes the specified <see cref="WgsNote"/> from the source.
        /// </summary>
        /// <param name="id"></param>
        public override void Delete(int id)
        {
            // delete the note
            using (OdbcCommand command = createDeleteCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;

                // set the Id for the parameter
                Source.SetRequiredParameter(command, (int)DeleteParameters.Id, id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every note whose OwnerID and OwnerTable both equal the arguments. Deleting zero
        /// rows is not an error.
        /// </summary>
        public override void DeleteAll(int ownerId, string ownerTable)
        {
            // delete the notes of the owner
            using (OdbcCommand command = createDeleteAllCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;

                // set the owner id and owner table parameters
                Source.SetRequiredParameter(command, (int)DeleteParameters.Id, ownerId);
                Source.SetRequiredParameter(command, (int)DeleteParameters.OwnerTable, ownerTable);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns whether a note corresponding to the specified id currently exists in the source.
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
            // With no matching row ExecuteScalar returns null, so Exists is false. Any returned ID
            // means the row exists.
            return result != null;
        }

        /// <summary>
        /// Updates the specified note in the source. If the note id is 0, the note is added instead.
        /// </summary>
        /// <param name="note"></param>
        public override void Update(WgsNote note)
        {
            // Id 0 marks a note that was never stored. Add inserts it and writes the new Id back
            // onto the same note.
            if (note.Id == 0)
            {
                Add(note);
                return;
            }

            // update the note
            using (OdbcCommand command = createUpdateCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;

                // set the optional parameters including body rtf and the note id
                Source.SetOptionalParameter(command, (int)UpdateParameters.Text, note.Text);
                Source.SetOptionalParameter(command, (int)UpdateParameters.Format, note.Format);
                Source.SetOptionalParameter(command, (int)UpdateParameters.Encoding, note.Encoding);
                Source.SetOptionalParameter(command, (int)UpdateParameters.Charset, note.CharacterSet);
                Source.SetOptionalParameter(command, (int)UpdateParameters.OwnerTable, note.OwnerTable);
                Source.SetOptionalParameter(command, (int)UpdateParameters.OwnerId, note.OwnerId);
                Source.SetOptionalParameter(command, (int)UpdateParameters.BodyType, note.BodyType);
                // Id is bound last because its placeholder sits in the where clause, after the
                // seven set columns.
                Source.SetRequiredParameter(command, (int)UpdateParameters.Id, note.Id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the note identified by the specified id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override WgsNote GetItem(int id)
        {
            // If no row has this id, the returned note keeps its default values and no exception
            // is raised.
            WgsNote note = new WgsNote();
            GetItem(id, note);
            return note;
        }

        /// <summary>
        /// Fills the specified <see cref="WgsNote"/> from the note identified by the specified id.
        /// </summary>
        /// <param name="id">id of the note</param>
        /// <param name="note">the note to fill by reference</param>
        public override void GetItem(int id, WgsNote note)
        {
            using (OdbcCommand command = createGetNoteCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                Source.SetRequiredParameter(command, (int)GetNoteParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read. When none comes back, the note is left exactly
                    // as the caller passed it.
                    if (reader.Read())
                    {
                        readNote(reader, note);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of notes belonging to the specified owner.
        /// </summary>
        /// <param name="ownerId">id of the note's owner</param>
        /// <param name="ownerTable">name of the note's owner table</param>
        /// <returns></returns>
        public override WgsNoteCollection GetItems(int ownerId, string ownerTable)
        {
            WgsNoteCollection notes = new WgsNoteCollection();
            GetItems(ownerId, ownerTable, notes);
            return notes;
        }

        /// <summary>
        /// Fills the specified collection of notes belonging to the specified owner.
        /// </summary>
        /// <param name="ownerId">id of the note's owner</param>
        /// <param name="ownerTable">name of the note's owner table</param>
        /// <param name="notes">the collection of notes</param>
        public override void GetItems(int ownerId, string ownerTable, WgsNoteCollection notes)
        {
            using (OdbcCommand command = createGetNotesCommand())
            using (PoolAcquisition<OdbcConnection> acquire = Source.Connections.AcquireDisposable())
            {
                command.Connection = acquire.Item;
                // Index 0 of GetNoteParameters binds the OwnerID placeholder of the get-notes
                // command, and index 1 binds OwnerTable.
                Source.SetRequiredParameter(command, (int)GetNoteParameters.Id, ownerId);
                Source.SetRequiredParameter(command, (int)GetNoteParameters.OwnerTable, ownerTable);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Notes are appended to the caller's collection, and entries already in it are
                    // kept.
                    while (reader.Read())
                    {
                        WgsNote note = new WgsNote();
                        readNote(reader, note);
                        notes.Add(note);
                    }
                }
            }
        }

        private OdbcCommand createAddCommand()
        {
            // ODBC binds '?' placeholders by position, not by name. The AddParameter calls must
            // follow the column order of the insert, and AddParameters must list the same order.
            OdbcCommand command = new OdbcCommand("insert into Notes ([Text], Format, " +
                "Encoding, Charset, OwnerTable, OwnerID, BodyType) " +
                "values (?, ?, ?, ?, ?, ?, ?)");
            Source.AddParameter(command, "Text", OdbcType.NVarChar);
            Source.AddParameter(command, "Format", OdbcType.NVarChar);
            Source.AddParameter(command, "Encoding", OdbcType.NVarChar);
            Source.AddParameter(command, "Charset", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            // BodyType is SmallInt, matching the GetInt16 read in readNote.
            Source.AddParameter(command, "BodyType", OdbcType.SmallInt);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand command = new OdbcCommand("delete from Notes where (ID = ?)");
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteAllCommand()
        {
            // A null OwnerID or OwnerTable never satisfies '=', so notes without an owner are
            // never deleted here.
            OdbcCommand command = new OdbcCommand("delete from Notes where (OwnerID = ? and OwnerTable = ?)");
            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            OdbcCommand command = new OdbcCommand("select [ID] from Notes where ([ID] = ?)");
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            // The note just inserted is taken to be the highest ID for its owner. 'x = ? or (x is
            // null and ? is null)' lets a null argument match a null column, which plain '=' never
            // does.
            OdbcCommand command = new OdbcCommand("select max([ID]) " +
                "from Notes where ((OwnerTable = ? or (OwnerTable is null and ? is null)) " +
                "and (OwnerID = ? or (OwnerID is null and ? is null)))");
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTableCheck", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "OwnerIDCheck", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand command = new OdbcCommand("update Notes set [Text] = ?, Format = ?, " +
                "Encoding = ?, Charset = ?, OwnerTable = ?, OwnerID = ?, BodyType = ? " +
                "where ([ID] = ? )");
            Source.AddParameter(command, "Text", OdbcType.NVarChar);
            Source.AddParameter(command, "Format", OdbcType.NVarChar);
            Source.AddParameter(command, "Encoding", OdbcType.NVarChar);
            Source.AddParameter(command, "Charset", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);
            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "BodyType", OdbcType.SmallInt);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetNoteCommand()
        {
            // The column order here defines NoteField. Reads use ordinals, so reordering this
            // select list requires reordering NoteField.
            OdbcCommand command = new OdbcCommand("select Id, Text, Format, Encoding, Charset, OwnerTable, " +
                "OwnerId, BodyType from Notes where ([ID] = ?)");
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetNotesCommand()
        {
            OdbcCommand command = new OdbcCommand("select Id, Text, Format, Encoding, Charset, OwnerTable, " +
                "OwnerId, BodyType from Notes where (OwnerID = ? and OwnerTable= ?)");
            Source.AddParameter(command, "OwnerID", OdbcType.Int);
            Source.AddParameter(command, "OwnerTable", OdbcType.NVarChar);

            return command;
        }

        /// <summary>
        /// String fields are assigned only when the column is not null, so a null Text, Format,
        /// Encoding, Charset or OwnerTable keeps whatever the note already held. OwnerId and
        /// BodyType are reset to null instead.
        /// </summary>
        private void readNote(OdbcDataReader reader, WgsNote note)
        {
            // set the id property
            note.Id = reader.GetInt32((int)NoteField.Id);

            // set the text property
            if (!reader.IsDBNull((int)NoteField.Text))
            {
                note.Text = reader.GetString((int)NoteField.Text);
            }

            // set the format property
            if (!reader.IsDBNull((int)NoteField.Format))
            {
                note.Format = reader.GetString((int)NoteField.Format);
            }

            // set the encoding property
            if (!reader.IsDBNull((int)NoteField.Encoding))
            {
                note.Encoding = reader.GetString((int)NoteField.Encoding);
            }

            // set the characterset property
            if (!reader.IsDBNull((int)NoteField.Charset))
            {
                note.CharacterSet = reader.GetString((int)NoteField.Charset);
            }

            // set the ownertable property
            if (!reader.IsDBNull((int)NoteField.OwnerTable))
            {
                note.OwnerTable = reader.GetString((int)NoteField.OwnerTable);
            }

            // set the ownerid property
            if (!reader.IsDBNull((int)NoteField.OwnerId))
            {
                note.OwnerId = reader.GetInt32((int)NoteField.OwnerId);
            }
            else
            {
                note.OwnerId = null;
            }

            // set the BodyType property
            if (!reader.IsDBNull((int)NoteField.BodyType))
            {
                // GetInt16 needs a SmallInt column. Add and update both write BodyType as
                // SmallInt.
                note.BodyType = reader.GetInt16((int)NoteField.BodyType);
            }
            else
            {
                note.BodyType = null;
            }
        }

        /// <summary>
        /// Values are indexes into the parameters built by createAddCommand and must stay in the
        /// same order.
        /// </summary>
        private enum AddParameters
        {
            Text,
            Format,
            Encoding,
            Charset,
            OwnerTable,
            OwnerId,
            BodyType
        }

        /// <summary>
        /// Shared by Delete and DeleteAll. Index 0 is ID in the delete command and OwnerID in the
        /// delete-all command.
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
        /// Indexes into createGetIdCommand. Each owner value has a second slot for its 'is null'
        /// test.
        /// </summary>
        private enum GetIdParameters
        {
            OwnerTable,
            OwnerTableCheck,
            OwnerId,
            OwnerIdCheck
        }

        /// <summary>
        /// Used by both GetItem and GetItems. In the get-notes command, Id (index 0) binds OwnerID.
        /// </summary>
        private enum GetNoteParameters
        {
            Id,
            OwnerTable
        }

        /// <summary>
        /// Ordinals of the select lists in createGetNoteCommand and createGetNotesCommand, which
        /// share one column order.
        /// </summary>
        private enum NoteField
        {
            Id,
            Text,
            Format,
            Encoding,
            Charset,
            OwnerTable,
            OwnerId,
            BodyType
        }

        private enum UpdateParameters
        {
            Text,
            Format,
            Encoding,
            Charset,
            OwnerTable,
            OwnerId,
            BodyType,
            Id     // id parameter comes last, in the where clause
        }
    }
}
