/*
 * Stores and loads contact records in an SQL database through ODBC, covering the
 * WgsContactProvider add, update, delete, lookup and counting operations, plus one contact picture
 * per contact kept in the Attachments table. Most operations build a fresh parameterised
 * OdbcCommand from a create…Command factory and borrow a pooled connection from the shared Source.
 * They bind values by the ordinal of a private enum whose member order mirrors the positional ?
 * placeholders, and using blocks release both afterwards. Writes cascade: child collections
 * (addresses, e-mail addresses, recipients, phone numbers, notes) are synchronised through sibling
 * providers that receive this Source just before use, and the owning folder's last-update time is
 * stamped. Reads map rows onto WgsContact by column ordinal in readContact, and Source must be
 * assigned before any database method runs.
 */
using System;
using System.Text;

using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    /// <summary>
    /// SQL-backed contact provider. Its state is the shared Source plus one instance of each child
    /// provider, created with this object and re-pointed at Source on every use, so an instance is
    /// meant to be used against one Source at a time.
    /// </summary>
    public class WgsSqlContactProvider : WgsContactProvider
    {
        /// <summary>
        /// Column ordinals for readContact. Each member's position must equal the column's position
        /// in the select list shared by createGetContactCommand, createGetContactsCommand and
        /// createGetModifiedItemsCommand, so Id is 0, Name is 1 and so on. A column added to those
        /// queries must be added here at the same position, or every later field would be read from
        /// the wrong column.
        /// </summary>
        private enum ContactField
        {
            Id,
            Name,
            Owner,
            Folder,
            Created,
            Modified,
            JobTitle,
            Company,
            WebPageAddress,
            IMAddress,
            Private,
            Categories,
            FileAs,
            FreeBusyAddress,
            Department,
            Office,
            ManagersName,
            AssistantsName,
            Profession,
            Spouse,
            NetMeetingAlias,
            NetMeetingServer,
            Anniversary,
            Birthday,
            Nickname,
            MailingAddress,
            User1,
            User2,
            User3,
            User4,
            /// <summary>
            /// Read with GetBoolean in readContact and written as a Bit parameter, so this column
            /// is treated as never NULL.
            /// </summary>
            DistList,   
            Title,
            FirstName,
            MiddleName,
            LastName,
            Suffix,
            MessageClass,
            Contacts,
            OrgIDNo,
            GovIDNo,
            FlagDueBy,
            FlagCompleteTime,
            FlagRequest,
            FlagStatus,
            FormDescription,
            FormDescription2
        }

        /// <summary>
        /// Parameter ordinals for the insert. The order equals the column list in createAddCommand
        /// and the order of its AddParameter calls, because ODBC binds ? placeholders purely by
        /// position. It is ContactField without Id, since the database assigns the ID on insert.
        /// </summary>
        private enum AddParameters
        {
            Name,
            Owner,
            Folder,
            Created,
            Modified,
            JobTitle,
            Company,
            WebPageAddress,
            IMAddress,
            Private,
            Categories,
            FileAs,
            FreeBusyAddress,
            Department,
            Office,
            ManagersName,
            AssistantsName,
            Profession,
            Spouse,
            NetMeetingAlias,
            NetMeetingServer,
            Anniversary,
            Birthday,
            Nickname,
            MailingAddress,
            User1,
            User2,
            User3,
            User4,
            DistList,
            Title,
            FirstName,
            MiddleName,
            LastName,
            Suffix,
            MessageClass,
            Contacts,
            OrgIDNo,
            GovIDNo,
            FlagDueBy,
            FlagCompleteTime,
            FlagRequest,
            FlagStatus,
            FormDescription,
            FormDescription2
        }

        /// <summary>
        /// Single-parameter index (0) for the delete by ID in createDeleteCommand.
        /// </summary>
        private enum DeleteParameters
        {
            Id
        }

        /// <summary>
        /// Single-parameter index (0) for the existence query in createExistsCommand.
        /// </summary>
        private enum ExistsParameters
        {
            Id
        }

        /// <summary>
        /// Indexes for createGetIdCommand, in which every value appears twice: once for the
        /// equality test and once for the "? is null" test. Both slots of a pair receive the same
        /// value, so a null Owner, Folder or Name still matches rows whose column is NULL.
        /// </summary>
        private enum GetIdParameters
        {
            Owner,
            OwnerIsNull,
            Folder,
            FolderIsNull,
            Name,
            NameIsNull
        }

        /// <summary>
        /// Indexes for createUpdateCommand. Id is last because the where clause follows the set
        /// list. FlagCompleteTime, FlagRequest and FlagStatus come before FlagDueBy, which differs
        /// from the insert order and must stay in step with the update SQL.
        /// </summary>
        private enum UpdateParameters
        {
            Name,
            Owner,
            Folder,
            Modified,
            JobTitle,
            Company,
            WebPageAddress,
            IMAddress,
            Private,
            Categories,
            FileAs,
            FreeBusyAddress,
            Department,
            Office,
            ManagersName,
            AssistantsName,
            Profession,
            Spouse,
            NetMeetingAlias,
            NetMeetingServer,
            Anniversary,
            Birthday,
            Nickname,
            MailingAddress,
            User1,
            User2,
            User3,
            User4,
            DistList,
            Title,
            FirstName,
            MiddleName,
            LastName,
            Suffix,
            MessageClass,
            Contacts,
            OrgIDNo,
            GovIDNo,
            FlagCompleteTime,
            FlagRequest,
            FlagStatus,
            FlagDueBy,
            FormDescription,
            FormDescription2,
            Id
        }

        /// <summary>
        /// Index 0 for the single-contact select by ID.
        /// </summary>
        private enum GetContactParameters
        {
            Id
        }

        /// <summary>
        /// Index 0 for the folder filter. DeleteAll also uses it for createDeleteAllCommand, whose
        /// only placeholder is the folder too.
        /// </summary>
        private enum GetContactsParameters
        {
            Folder
        }

        /// <summary>
        /// Folder first, then the lower bound for Modified, matching "Folder = ? AND Modified &gt;
        /// ?".
        /// </summary>
        private enum GetModifiedItemsParameters
        {
            Folder,
            Modified
        }

        /// <summary>
        /// Modified first, then ID. SetContactFolderModifiedDate reuses these indexes for the
        /// Folders update, whose placeholders follow the same date-then-ID order.
        /// </summary>
        private enum UpdateContactModifiedParameters
        {
            Modified,
            ID
        }

        /// <summary>
        /// Folder is index 0 and Create is index 1, matching "Folder = ? and Created &gt;= ?" in
        /// createGetItemCountDateCommand; createGetItemCountCommand uses only Folder.
        /// </summary>
        private enum GetItemCountParameter
        {
            Folder,
            Create
        }

        /// <summary>
        /// Index 0 for the picture lookup by owning contact ID.
        /// </summary>
        private enum GetContactImageParameters
        {
            OwnerId
        }

        /// <summary>
        /// Data, size, owner: the order of the three ? placeholders in
        /// createAddContactImageCommand.
        /// </summary>
        private enum AddContactImageParameters
        {
            AttachData,
            AttachSize,
            OwnerId
        }

        /// <summary>
        /// Index 0 for the picture delete by owning contact ID.
        /// </summary>
        private enum DeleteContactImageParameters
        {
            OwnerId
        }

        /// <summary>
        /// Data, size, owner: the order of the placeholders in createUpdateContactImageCommand,
        /// where the owner sits in the where clause.
        /// </summary>
        private enum UpdateContactImageParameters
        {
            AttachData,
            AttachSize,
            OwnerId
        }

        /// <summary>
        /// Index 0 for the query that tests whether a picture row already exists for a contact.
        /// </summary>
        private enum ContactImageExistsParameters
        {
            OwnerId
        }



        /// <summary>
        /// Shared settings and connection pool. Every database call dereferences it, and it is
        /// copied onto the child and folder providers before each use.
        /// </summary>
        private WgsSqlProviderSource source;
        /// <summary>
        /// Child providers are created with this object and have Source assigned only inside this
        /// class's methods, immediately before each call into them.
        /// </summary>
        private WgsSqlAddressProvider addressProvider = new WgsSqlAddressProvider();
        private WgsSqlEmailAddressProvider emailAddressProvider = new WgsSqlEmailAddressProvider();
        private WgsSqlRecipientProvider recipientProvider = new WgsSqlRecipientProvider();
        private WgsSqlNoteProvider noteProvider = new WgsSqlNoteProvider();
        private WgsSqlPhoneNumberProvider phoneNumberProvider = new WgsSqlPhoneNumberProvider();
        /// <summary>
        /// Used only to stamp a folder's last-item-update time after a contact in it is added,
        /// updated or deleted.
        /// </summary>
        private WgsSqlFolderProvider folderProvider = new WgsSqlFolderProvider();



        /// <summary>
        /// Leaves source unset; Source must be assigned before any method that touches the
        /// database.
        /// </summary>
        public WgsSqlContactProvider()
        {
        }

        /// <summary>
        /// Ready-to-use form that stores the given source.
        /// </summary>
        public WgsSqlContactProvider(WgsSqlProviderSource accessSource)
        {
            this.Source = accessSource;
        }

        /// <summary>
        /// Plain accessor over source; changing it later redirects the following calls, including
        /// the child providers, which are re-pointed on their next use.
        /// </summary>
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
        
        //
        // Interface: WgsContactProvider
        //

        public override void Add(WgsContact contact)
        {
            // Timestamp stored for Created, Modified and the folder update. It is UTC, plus one
            // hour when the local clock is in daylight saving time: for example, 14:00 local in a
            // zone at UTC+2 for the summer becomes 12:00 UTC and is stored as 13:00, while in
            // winter only the plain UTC conversion applies. readContact passes Created and
            // Modified through Utility.FixUTC_DST when reading them back.
            DateTime now = DateTime.Now;
            if (now.IsDaylightSavingTime())
                now = now.ToUniversalTime().AddHours(1);
            else
                now = now.ToUniversalTime();

            // Step one of three: insert the row. The ID it gets is unknown until the lookup that
            // follows, so related records cannot be written yet.
            using (OdbcCommand command = createAddCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                // Each value goes to the slot named by its AddParameters ordinal, so the order of
                // these calls does not matter; only the enum order has to match the SQL.
                source.SetOptionalParameter(command, (int)AddParameters.Name, contact.Name);
                source.SetOptionalParameter(command, (int)AddParameters.Owner, contact.Owner);
                source.SetOptionalParameter(command, (int)AddParameters.Folder, contact.Folder);

                // Created and Modified are written back onto the caller's object as well as the
                // row, so the object reflects what was stored.
                contact.Created = now;
                source.SetOptionalParameter(command, (int)AddParameters.Created, contact.Created);

                contact.Modified = now;
                source.SetOptionalParameter(command, (int)AddParameters.Modified, contact.Modified);

                source.SetOptionalParameter(command, (int)AddParameters.JobTitle, contact.JobTitle);
                source.SetOptionalParameter(command, (int)AddParameters.Company, contact.Company);
                source.SetOptionalParameter(command, (int)AddParameters.WebPageAddress, contact.WebPageAddress);
                source.SetOptionalParameter(command, (int)AddParameters.IMAddress, contact.IMAddress);
                // Private and DistList go through the required setter while almost every other
                // field uses the optional one; readContact likewise reads these two without a NULL
                // check.
                source.SetRequiredParameter(command, (int)AddParameters.Private, contact.Private);
                source.SetOptionalParameter(command, (int)AddParameters.Categories, contact.Categories);
                source.SetOptionalParameter(command, (int)AddParameters.FileAs, contact.FileAs);
                source.SetOptionalParameter(command, (int)AddParameters.FreeBusyAddress, contact.FreeBusyAddress);
                source.SetOptionalParameter(command, (int)AddParameters.Department, contact.Department);
                source.SetOptionalParameter(command, (int)AddParameters.Office, contact.Office);
                source.SetOptionalParameter(command, (int)AddParameters.ManagersName, contact.ManagersName);
                source.SetOptionalParameter(command, (int)AddParameters.AssistantsName, contact.AssistantsName);
                source.SetOptionalParameter(command, (int)AddParameters.Profession, contact.Profession);
                source.SetOptionalParameter(command, (int)AddParameters.Spouse, contact.Spouse);
                source.SetOptionalParameter(command, (int)AddParameters.NetMeetingAlias, contact.NetMeetingAlias);
                source.SetOptionalParameter(command, (int)AddParameters.NetMeetingServer, contact.NetMeetingServer);
                source.SetOptionalParameter(command, (int)AddParameters.Anniversary, contact.Anniversary);
                source.SetOptionalParameter(command, (int)AddParameters.Birthday, contact.Birthday);
                source.SetOptionalParameter(command, (int)AddParameters.Nickname, contact.Nickname);
                source.SetOptionalParameter(command, (int)AddParameters.MailingAddress, contact.MailingAddress);
                source.SetOptionalParameter(command, (int)AddParameters.User1, contact.User1);
                source.SetOptionalParameter(command, (int)AddParameters.User2, contact.User2);
                source.SetOptionalParameter(command, (int)AddParameters.User3, contact.User3);
                source.SetOptionalParameter(command, (int)AddParameters.User4, contact.User4);
                source.SetRequiredParameter(command, (int)AddParameters.DistList, contact.DistributionList);
                source.SetOptionalParameter(command, (int)AddParameters.Title, contact.Title);
                source.SetOptionalParameter(command, (int)AddParameters.FirstName, contact.FirstName);
                source.SetOptionalParameter(command, (int)AddParameters.MiddleName, contact.MiddleName);
                source.SetOptionalParameter(command, (int)AddParameters.LastName, contact.LastName);
                source.SetOptionalParameter(command, (int)AddParameters.Suffix, contact.Suffix);

                //Message class for contact = IPM.Contact
                contact.MessageClass = "IPM.Contact";
                source.SetOptionalParameter(command, (int)AddParameters.MessageClass, contact.MessageClass);

                source.SetOptionalParameter(command, (int)AddParameters.Contacts, contact.Contacts);
                source.SetOptionalParameter(command, (int)AddParameters.OrgIDNo, contact.OrganizationId);
                source.SetOptionalParameter(command, (int)AddParameters.GovIDNo, contact.GovernmentId);
                source.SetOptionalParameter(command, (int)AddParameters.FlagDueBy, contact.FlagDueBy);
                source.SetOptionalParameter(command, (int)AddParameters.FlagCompleteTime, contact.FlagCompleteTime);
                source.SetOptionalParameter(command, (int)AddParameters.FlagRequest, contact.FlagRequest);
                source.SetOptionalParameter(command, (int)AddParameters.FlagStatus, contact.FlagStatus);
                source.SetOptionalParameter(command, (int)AddParameters.FormDescription, contact.FormDescription);
                source.SetOptionalParameter(command, (int)AddParameters.FormDescription2, contact.FormDescription2);

                // The insert runs on its own pooled connection, which returns to the pool before
                // the ID lookup borrows another.
                command.ExecuteNonQuery();
            }

            // Step two: recover the new ID by selecting the highest ID among rows with the same
            // Owner, Folder and Name. Another contact with identical values inserted in between
            // would yield the higher of the two IDs.
            using (OdbcCommand command = createGetIdCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetOptionalParameter(command, (int)GetIdParameters.Owner, contact.Owner);
                // The "IsNull" slots receive the same value as their partner, so the "? is null
                // and Owner is null" branch matches NULL owners when contact.Owner is null.
                source.SetOptionalParameter(command, (int)GetIdParameters.OwnerIsNull, contact.Owner);
                source.SetOptionalParameter(command, (int)GetIdParameters.Folder, contact.Folder);
                source.SetOptionalParameter(command, (int)GetIdParameters.FolderIsNull, contact.Folder);
                source.SetOptionalParameter(command, (int)GetIdParameters.Name, contact.Name);
                source.SetOptionalParameter(command, (int)GetIdParameters.NameIsNull, contact.Name);
                // The cast expects an Int32 from the scalar; max over no matching rows gives NULL,
                // which this cast would not convert.
                contact.Id = (int)command.ExecuteScalar();
            }

            // Step three: child records are stamped with contact.Id here, which is why this runs
            // only after the ID is known.
            updateContactRelatedRecords(contact);

            // Update the LastChanged date on the folder
            if (contact.Folder != null)
            {
                // The folder provider gets this Source each time rather than once, so a change to
                // Source is picked up here too.
                folderProvider.Source = this.Source;
                folderProvider.SetLastItemUpdate(contact.Folder.Value, now);
            }
        }

        /// <summary>
        /// Removes the contact row, then every child record owned by it, then stamps the folder's
        /// last-update time if the contact had a folder.
        /// </summary>
        public override void Delete(WgsContact contact)
        {
            using (OdbcCommand command = createDeleteCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                // Only the ID is bound; the object's other fields are not consulted by the delete.
                source.SetRequiredParameter(command, (int)DeleteParameters.Id, contact.Id);
                command.ExecuteNonQuery();
            }

            // Child records are deleted by owner ID and owner table "Contacts", so this does not
            // depend on the row still existing.
            deleteContactRelatedRecords(contact.Id);

            // Update the LastChanged date on the folder
            if (contact.Folder != null)
            {
                folderProvider.Source = this.Source;

                // Same daylight-saving adjusted UTC timestamp as in Add, computed only when a
                // folder needs stamping.
                DateTime now = DateTime.Now;
                if (now.IsDaylightSavingTime())
                    now = now.ToUniversalTime().AddHours(1);
                else
                    now = now.ToUniversalTime();

                folderProvider.SetLastItemUpdate(contact.Folder.Value, now);
            }
        }

        /// <summary>
        /// Loads the full contact first so Delete(WgsContact) knows its Folder for the folder
        /// timestamp; the delete itself needs only the ID.
        /// </summary>
        public override void Delete(int id)
        {
            WgsContact contact = GetItem(id);
            Delete(contact);
        }

        /// <summary>
        /// Empties a folder: child records for every contact in it, then all its contact rows, then
        /// the folder's timestamp, which is stamped even when the folder held no contacts.
        /// </summary>
        public override void DeleteAll(int folderId)
        {
            // The contacts must be listed before the bulk delete, because afterwards the folder
            // query would return nothing and their child records could no longer be found.
            WgsContactCollection contacts = GetItems(folderId);

            foreach (WgsContact contact in contacts)
                deleteContactRelatedRecords(contact.Id);

            using (OdbcCommand command = createDeleteAllCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                // GetContactsParameters.Folder is index 0, which is also the delete-all command's
                // only placeholder.
                source.SetRequiredParameter(command, (int)GetContactsParameters.Folder, folderId);
                command.ExecuteNonQuery();
            }

            // Update the LastChanged date on the folder
            this.folderProvider.Source = this.Source;

            // Same daylight-saving adjusted UTC timestamp as in Add.
            DateTime now = DateTime.Now;
            if (now.IsDaylightSavingTime())
                now = now.ToUniversalTime().AddHours(1);
            else
                now = now.ToUniversalTime();

            folderProvider.SetLastItemUpdate(folderId, now);
        }

        /// <summary>
        /// Tests whether a contact row with this ID exists.
        /// </summary>
        public override bool Exists(int id)
        {
            using (OdbcCommand command = createExistsCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)ExistsParameters.Id, id);
                // ExecuteScalar gives null when no row matches, which unboxes to an int? without a
                // value, so false; any matching ID gives true.
                return ((int?)command.ExecuteScalar()).HasValue;
            }
        }

        /// <summary>
        /// Saves an existing contact: rewrites every column except Created, then synchronises child
        /// records and stamps the folder.
        /// </summary>
        public override void Update(WgsContact contact)
        {
            // An ID of 0 marks an object that has not been stored yet, so it is inserted instead;
            // Add sets the real ID on the object.
            if (contact.Id == 0)
            {
                Add(contact);
                return;
            }

            // Same daylight-saving adjusted UTC timestamp as in Add, used for Modified and the
            // folder.
            DateTime now = DateTime.Now;
            if (now.IsDaylightSavingTime())
                now = now.ToUniversalTime().AddHours(1);
            else
                now = now.ToUniversalTime();

            using (OdbcCommand command = createUpdateCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                // Id is bound first here although its placeholder is the last one; binding is by
                // the UpdateParameters ordinal, so its position in the SQL is what counts.
                source.SetRequiredParameter(command, (int)UpdateParameters.Id, contact.Id);
                source.SetOptionalParameter(command, (int)UpdateParameters.Name, contact.Name);
                source.SetOptionalParameter(command, (int)UpdateParameters.Owner, contact.Owner);
                source.SetOptionalParameter(command, (int)UpdateParameters.Folder, contact.Folder);

                // Modified is refreshed on the object as well as in the row; Created is not
                // touched by an update.
                contact.Modified = now;
                source.SetOptionalParameter(command, (int)UpdateParameters.Modified, contact.Modified);

                source.SetOptionalParameter(command, (int)UpdateParameters.JobTitle, contact.JobTitle);
                source.SetOptionalParameter(command, (int)UpdateParameters.Company, contact.Company);
                source.SetOptionalParameter(command, (int)UpdateParameters.WebPageAddress, contact.WebPageAddress);
                source.SetOptionalParameter(command, (int)UpdateParameters.IMAddress, contact.IMAddress);
                // Private and DistList use the required setter as in Add.
                source.SetRequiredParameter(command, (int)UpdateParameters.Private, contact.Private);
                source.SetOptionalParameter(command, (int)UpdateParameters.Categories, contact.Categories);
                source.SetOptionalParameter(command, (int)UpdateParameters.FileAs, contact.FileAs);
                source.SetOptionalParameter(command, (int)UpdateParameters.FreeBusyAddress, contact.FreeBusyAddress);
                source.SetOptionalParameter(command, (int)UpdateParameters.Department, contact.Department);
                source.SetOptionalParameter(command, (int)UpdateParameters.Office, contact.Office);
                source.SetOptionalParameter(command, (int)UpdateParameters.ManagersName, contact.ManagersName);
                source.SetOptionalParameter(command, (int)UpdateParameters.AssistantsName, contact.AssistantsName);
                source.SetOptionalParameter(command, (int)UpdateParameters.Profession, contact.Profession);
                source.SetOptionalParameter(command, (int)UpdateParameters.Spouse, contact.Spouse);
                source.SetOptionalParameter(command, (int)UpdateParameters.NetMeetingAlias, contact.NetMeetingAlias);
                source.SetOptionalParameter(command, (int)UpdateParameters.NetMeetingServer, contact.NetMeetingServer);
                source.SetOptionalParameter(command, (int)UpdateParameters.Anniversary, contact.Anniversary);
                source.SetOptionalParameter(command, (int)UpdateParameters.Birthday, contact.Birthday);
                source.SetOptionalParameter(command, (int)UpdateParameters.Nickname, contact.Nickname);
                source.SetOptionalParameter(command, (int)UpdateParameters.MailingAddress, contact.MailingAddress);
                source.SetOptionalParameter(command, (int)UpdateParameters.User1, contact.User1);
                source.SetOptionalParameter(command, (int)UpdateParameters.User2, contact.User2);
                source.SetOptionalParameter(command, (int)UpdateParameters.User3, contact.User3);
                source.SetOptionalParameter(command, (int)UpdateParameters.User4, contact.User4);
                source.SetRequiredParameter(command, (int)UpdateParameters.DistList, contact.DistributionList); 
                source.SetOptionalParameter(command, (int)UpdateParameters.Title, contact.Title);
                source.SetOptionalParameter(command, (int)UpdateParameters.FirstName, contact.FirstName);
                source.SetOptionalParameter(command, (int)UpdateParameters.MiddleName, contact.MiddleName);
                source.SetOptionalParameter(command, (int)UpdateParameters.LastName, contact.LastName);
                source.SetOptionalParameter(command, (int)UpdateParameters.Suffix, contact.Suffix);

                //Message class for contact = IPM.Contact
                contact.MessageClass = "IPM.Contact";
                source.SetOptionalParameter(command, (int)UpdateParameters.MessageClass, contact.MessageClass);

                source.SetOptionalParameter(command, (int)UpdateParameters.Contacts, contact.Contacts);
                source.SetOptionalParameter(command, (int)UpdateParameters.OrgIDNo, contact.OrganizationId);
                source.SetOptionalParameter(command, (int)UpdateParameters.GovIDNo, contact.GovernmentId);
                source.SetOptionalParameter(command, (int)UpdateParameters.FlagDueBy, contact.FlagDueBy);
                source.SetOptionalParameter(command, (int)UpdateParameters.FlagCompleteTime, contact.FlagCompleteTime);
                source.SetOptionalParameter(command, (int)UpdateParameters.FlagRequest, contact.FlagRequest);
                source.SetOptionalParameter(command, (int)UpdateParameters.FlagStatus, contact.FlagStatus);
                source.SetOptionalParameter(command, (int)UpdateParameters.FormDescription, contact.FormDescription);
                source.SetOptionalParameter(command, (int)UpdateParameters.FormDescription2, contact.FormDescription2);

                // An ID with no matching row updates nothing, and the method still goes on to
                // write child records under that ID.
                command.ExecuteNonQuery();
            }

            // Runs after the row update: removed child items are deleted and the remaining ones
            // are saved under this contact.
            updateContactRelatedRecords(contact);

            // Update the LastChanged date on the folder
            if (contact.Folder != null)
            {
                // The folder stamp uses the folder currently on the object, so when a contact
                // moves, only the destination folder is stamped.
                folderProvider.Source = this.Source;
                folderProvider.SetLastItemUpdate(contact.Folder.Value, now);
            }
        }

        /// <summary>
        /// Convenience form that fills and returns a new WgsContact.
        /// </summary>
        public override WgsContact GetItem(int id)
        {
            WgsContact contact = new WgsContact();
            GetItem(id, contact);
            return contact;
        }

        /// <summary>
        /// Fills the given object from the row with this ID. If no row exists, the object's fields
        /// stay as they were.
        /// </summary>
        public override void GetItem(int id, WgsContact contact)
        {
            using (OdbcCommand command = createGetContactCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)GetContactParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // At most one row is read; the ID is the row key, so a second row is not
                    // expected.
                    if (reader.Read())
                        readContact(reader, contact);
                }
            }

            // Set even when no row was found, so the object can still call back into this
            // provider.
            contact.ContactProvider = this;
        }

        /// <summary>
        /// Convenience form that fills and returns a new collection.
        /// </summary>
        public override WgsContactCollection GetItems(int folderId)
        {
            WgsContactCollection collection = new WgsContactCollection();
            GetItems(folderId, collection);
            return collection;
        }

        /// <summary>
        /// Appends every contact in the folder to the given collection, without clearing items
        /// already in it.
        /// </summary>
        public override void GetItems(int folderId, WgsContactCollection contacts)
        {
            using (OdbcCommand command = createGetContactsCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)GetContactsParameters.Folder, folderId);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        WgsContact contact = new WgsContact();

                        readContact(reader, contact);
                        // Each loaded contact is linked back to this provider as it is added.
                        contact.ContactProvider = this;

                        contacts.Add(contact);
                    }
                }
            }
        }

        /// <summary>
        /// Convenience form that fills and returns a new collection.
        /// </summary>
        public override WgsContactCollection GetModifiedItems(int folderId, DateTime rangeStart)
        {
            WgsContactCollection collection = new WgsContactCollection();
            GetModifiedItems(folderId, rangeStart, collection);
            return collection;
        }

        /// <summary>
        /// Appends contacts in the folder whose Modified is strictly later than rangeStart.
        /// </summary>
        public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsContactCollection contacts)
        {
            using (OdbcCommand command = createGetModifiedItemsCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)GetModifiedItemsParameters.Folder, folderId);

                // Lower bound for the date sent to the database.
                DateTime min = new DateTime(1753, 1, 1, 0, 0, 0);

                // Dates before the bound are raised to it: DateTime.MinValue (1 January of year 1)
                // is sent as 1 January 1753 00:00, which still selects every row with a later
                // Modified date. Later dates pass through unchanged.
                if (rangeStart < min)
                {
                    source.SetRequiredParameter<DateTime>(command, (int)GetModifiedItemsParameters.Modified, min);
                }
                else
                {
                    source.SetRequiredParameter<DateTime>(command, (int)GetModifiedItemsParameters.Modified, rangeStart);
                }

                // The query compares against the stored Modified values, which Add and Update
                // write as daylight-saving adjusted UTC, so rangeStart should be on that same
                // basis.
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        WgsContact contact = new WgsContact();

                        readContact(reader, contact);
                        contacts.Add(contact);
                    }
                }
            }

            // Done after the reader closes and applied to every item in the collection, including
            // any the caller had already put there.
            foreach (WgsContact contact in contacts)
                contact.ContactProvider = this;
        }

        public override WgsContactCollection GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd, WgsContactCollection collection)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Counts all contacts in a folder.
        /// </summary>
        public override int GetItemCount(int folderId)
        {
            using (OdbcCommand command = createGetItemCountCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)GetItemCountParameter.Folder, folderId);
                object result = command.ExecuteScalar();
                // The cast expects the count to arrive as an Int32.
                return (int)result;
            }
        }

        /// <summary>
        /// Counts contacts in a folder created at or after rangeStart; the bound is inclusive,
        /// unlike the strict "greater than" in GetModifiedItems.
        /// </summary>
        public override int GetItemCount(int folderId, DateTime rangeStart)
        {
            using (OdbcCommand command = createGetItemCountDateCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                // Binding is by ordinal, so setting Create before Folder still puts folderId in
                // slot 0 and rangeStart in slot 1.
                source.SetRequiredParameter(command, (int)GetItemCountParameter.Create, rangeStart);
                source.SetRequiredParameter(command, (int)GetItemCountParameter.Folder, folderId);
                object result = command.ExecuteScalar();
                return (int)result;
            }
        }

        /// <summary>
        /// Returns the stored picture text for a contact, or null when the contact has no picture
        /// row.
        /// </summary>
        public override string GetContactImageData(int ownerId)
        {
            using (OdbcCommand command = createGetContactImageCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)GetContactImageParameters.OwnerId, ownerId);
                object result = command.ExecuteScalar();

                // ExecuteScalar gives null when no attachment row matches, and casting null to
                // string keeps it null.
                string data = (string)result;

                return data;

            }
        }
         
        /// <summary>
        /// Writes the picture for a contact: null removes it, a first picture is inserted and an
        /// existing one is overwritten; every path then updates the contact's Modified date and its
        /// folder's LastItemUpdate.
        /// </summary>
        public override void UpdateContactImageData(int ownerId, string imageData)
        {
            // A null picture means "no picture", so the attachment row is deleted instead.
            if (imageData == null)
            {
                DeleteContactImageData(ownerId);
                return;
            }

            // Decides between insert and update by looking for an existing picture row for this
            // owner.
            using (OdbcCommand command = createContactImageExistsCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)ContactImageExistsParameters.OwnerId, ownerId);

                // No row found means the scalar was null. AddContactImageData runs while this
                // connection is still held, so two pooled connections are in use at once.
                if (((int?)command.ExecuteScalar()).HasValue == false)
                {
                    // The add path stamps the modified dates itself, hence the immediate return.
                    AddContactImageData(ownerId, imageData);
                    return;
                }
            }
            
            // Overwrites the picture text and size in the existing row.
            using (OdbcCommand command = createUpdateContactImageCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                
                DateTime now = DateTime.Now;
                if (now.IsDaylightSavingTime())
                    now = now.ToUniversalTime().AddHours(1);
                else
                    now = now.ToUniversalTime();

                source.SetRequiredParameter(command, (int)UpdateContactImageParameters.AttachData, imageData);
                // The size is the string's character count, so a 1,000-character picture string
                // records 1000.
                source.SetRequiredParameter(command, (int)UpdateContactImageParameters.AttachSize, imageData.Length);
                source.SetRequiredParameter(command, (int)UpdateContactImageParameters.OwnerId, ownerId);
                command.ExecuteNonQuery();
            }

            // Stamps the contact and its folder with the current adjusted time.
            SetContactModifiedDate(ownerId);
        }

        /// <summary>
        /// Inserts a new picture row for the contact; imageData must not be null because its Length
        /// is read.
        /// </summary>
        public override void AddContactImageData(int ownerId, string imageData)
        {
            using (OdbcCommand command = createAddContactImageCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;

                // Only data, size and owner are parameters; every other column gets a fixed
                // literal from createAddContactImageCommand.
                source.SetRequiredParameter(command, (int)AddContactImageParameters.AttachData, imageData);
                source.SetRequiredParameter(command, (int)AddContactImageParameters.AttachSize, imageData.Length);
                source.SetRequiredParameter(command, (int)AddContactImageParameters.OwnerId, ownerId);
                command.ExecuteNonQuery();
            }

            // A new picture counts as a change to the contact, so its Modified date and folder
            // timestamp move forward.
            SetContactModifiedDate(ownerId);
        }

        /// <summary>
        /// Removes any picture row for the contact; when there is none, the delete changes nothing
        /// but the dates are still stamped.
        /// </summary>
        public override void DeleteContactImageData(int ownerId)
        {
            using (OdbcCommand command = createDeleteContactImageCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;
                source.SetRequiredParameter(command, (int)DeleteContactImageParameters.OwnerId, ownerId);
                command.ExecuteNonQuery();
            }

            // Deleting the picture also counts as a change to the contact.
            SetContactModifiedDate(ownerId);
        }

        /// <summary>
        /// Stamps one contact and its folder with the same adjusted timestamp.
        /// </summary>
        private void SetContactModifiedDate(int id)
        {
            DateTime now = DateTime.Now;
            if (now.IsDaylightSavingTime())
                now = now.ToUniversalTime().AddHours(1);
            else
                now = now.ToUniversalTime();

            // The contact's Modified column is set first.
            SetContactModifiedDate(id, now);
            // The folder is found through the contact row's Folder column, so the row must still
            // exist for this to hit a folder.
            SetContactFolderModifiedDate(id, now);
        }

        /// <summary>
        /// Sets only the Modified column of one contact row; the in-memory object is not changed.
        /// </summary>
        private void SetContactModifiedDate(int id, DateTime date)
        {
            using (OdbcCommand command = createUpdateContactModifiedCommand())
            using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
            {
                command.Connection = acquiredConnection.Item;

                source.SetRequiredParameter(command, (int)UpdateContactModifiedParameters.Modified, date);

                source.SetRequiredParameter(command, (int)UpdateContactModifiedParameters.ID, id);
                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Sets LastItemUpdate on whichever folder the contact row currently points at; a contact
        /// with no folder or no row updates nothing.
        /// </summary>
        private void SetContactFolderModifiedDate(int id, DateTime date)
        {
            using (OdbcCommand command = createUpdateContactFolderModifiedCommand())
            {
                // The date is bound before the connection is acquired; binding and connection are
                // independent, so the order has no effect.
                source.SetRequiredParameter(command, (int)UpdateContactModifiedParameters.Modified, date);

                using (PoolAcquisition<OdbcConnection> acquiredConnection = source.Connections.AcquireDisposable())
                {
                    command.Connection = acquiredConnection.Item;
                    source.SetRequiredParameter(command, (int)UpdateContactModifiedParameters.ID, id);
                    command.ExecuteNonQuery();
                }
            }

        }

        //addtional methods

        private OdbcCommand createDeleteContactImageCommand()
        {
            // Deletes every attachment row owned by the contact in the Contacts table; the
            // owner-table filter keeps attachments of other item kinds with the same ID untouched.
            OdbcCommand command = new OdbcCommand("DELETE FROM Attachments " +
               "WHERE ([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            source.AddParameter(command, "OwnerID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetContactImageCommand()
        {
            // Selects the picture text for a contact; ExecuteScalar in GetContactImageData takes
            // only the first column of the first row.
            OdbcCommand command = new OdbcCommand("select [AttachData] from Attachments where " +
                "([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            source.AddParameter(command, "OwnerID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateContactImageCommand()
        {
            // Updates data and size for every Contacts-owned attachment of this owner; the tab
            // characters inside the SQL text are whitespace only.
            OdbcCommand command = new OdbcCommand("UPDATE Attachments " +
                "\tSET [AttachData] = ? " +
                "\t  , [AttachSize] = ? " +
                "\tWHERE " +
                "\t\t[OwnerTable] = 'Contacts' " +
                "\tAND\t[OwnerID] = ? ");

            source.AddParameter(command, "AttachData", OdbcType.NVarChar);
            source.AddParameter(command, "AttachSize", OdbcType.Int);
            source.AddParameter(command, "OwnerID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createAddContactImageCommand()
        {
            // Inserts a picture row in which only data, size and owner come from parameters; the
            // path, type, encoding, owner table, display name, position, attachment ID, flags,
            // MIME type and content ID are fixed literals.
            OdbcCommand command = new OdbcCommand("INSERT INTO Attachments " +
                "(AttachData, AttachSize, OwnerID, " +
                " AttachPath, AttachType, Encoding, OwnerTable, DisplayName, " +
                " [Position], AttachID, AttachFlags, MimeType, ContentID) VALUES (" +
                "?, ?, ?, " +
                " NULL, 1, 'base64', 'Contacts', 'ContactPicture.jpg', 0, 1, 4096, NULL, NULL)");

            // The parameter order must match the three placeholders at the start of the values
            // list.
            source.AddParameter(command, "AttachData", OdbcType.NVarChar);
            source.AddParameter(command, "AttachSize", OdbcType.Int);
            source.AddParameter(command, "OwnerID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createContactImageExistsCommand()
        {
            // Existence probe for a contact picture; the caller needs only whether any ID comes
            // back.
            OdbcCommand command = new OdbcCommand("select [ID] from Attachments where " +
                "([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            source.AddParameter(command, "OwnerID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateContactModifiedCommand()
        {
            // Sets one contact's Modified column; the placeholders are date then ID.
            OdbcCommand command = new OdbcCommand("UPDATE Contacts " +
                "\tSET [Modified] = ? " +
                "\tWHERE [ID] = ?");

            source.AddParameter(command, "Modified", OdbcType.DateTime);
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createUpdateContactFolderModifiedCommand()
        {
            // Sets LastItemUpdate on the folder that the contact row references, found by a
            // subquery on Contacts; the placeholders are date then contact ID.
            OdbcCommand command = new OdbcCommand("UPDATE Folders " +
                "\tSET [LastItemUpdate] = ? " +
                "\tWHERE ID = (SELECT Folder FROM Contacts WHERE [ID] = ?)");

            source.AddParameter(command, "LastItemUpdate", OdbcType.DateTime);
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createAddCommand()
        {
            // Positional insert whose column list, placeholder count and the following
            // AddParameter calls must all follow the AddParameters order.
            OdbcCommand command = new OdbcCommand("insert into Contacts (Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, FreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, Anniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, Suffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
            // Each call declares the ODBC type of one placeholder, in placeholder order; the
            // values are bound later by Add.
            source.AddParameter(command, "Name", OdbcType.NVarChar);
            source.AddParameter(command, "Owner", OdbcType.Int);
            source.AddParameter(command, "Folder", OdbcType.Int);
            source.AddParameter(command, "Created", OdbcType.DateTime);
            source.AddParameter(command, "Modified", OdbcType.DateTime);
            source.AddParameter(command, "JobTitle", OdbcType.NVarChar);
            source.AddParameter(command, "Company", OdbcType.NVarChar);
            source.AddParameter(command, "WebPageAddress", OdbcType.NVarChar);
            source.AddParameter(command, "IMAddress", OdbcType.NVarChar);
            source.AddParameter(command, "Private", OdbcType.Bit);
            source.AddParameter(command, "Categories", OdbcType.NVarChar);
            source.AddParameter(command, "FileAs", OdbcType.NVarChar);
            source.AddParameter(command, "FreeBusyAddress", OdbcType.NVarChar);
            source.AddParameter(command, "Department", OdbcType.NVarChar);
            source.AddParameter(command, "Office", OdbcType.NVarChar);
            source.AddParameter(command, "ManagersName", OdbcType.NVarChar);
            source.AddParameter(command, "AssistantsName", OdbcType.NVarChar);
            source.AddParameter(command, "Profession", OdbcType.NVarChar);
            source.AddParameter(command, "Spouse", OdbcType.NVarChar);
            source.AddParameter(command, "NetMeetingAlias", OdbcType.NVarChar);
            source.AddParameter(command, "NetMeetingServer", OdbcType.NVarChar);
            source.AddParameter(command, "Anniversary", OdbcType.DateTime);
            source.AddParameter(command, "Birthday", OdbcType.DateTime);
            source.AddParameter(command, "Nickname", OdbcType.NVarChar);
            // MailingAddress is declared as an integer, not text, and readContact reads it with
            // GetInt32.
            source.AddParameter(command, "MailingAddress", OdbcType.Int);
            source.AddParameter(command, "User1", OdbcType.NVarChar);
            source.AddParameter(command, "User2", OdbcType.NVarChar);
            source.AddParameter(command, "User3", OdbcType.NVarChar);
            source.AddParameter(command, "User4", OdbcType.NVarChar);
            source.AddParameter(command, "DistList", OdbcType.Bit);
            source.AddParameter(command, "Title", OdbcType.NVarChar);
            source.AddParameter(command, "FirstName", OdbcType.NVarChar);
            source.AddParameter(command, "MiddleName", OdbcType.NVarChar);
            source.AddParameter(command, "LastName", OdbcType.NVarChar);
            source.AddParameter(command, "Suffix", OdbcType.NVarChar);
            source.AddParameter(command, "MessageClass", OdbcType.NVarChar);
            source.AddParameter(command, "Contacts", OdbcType.NVarChar);
            source.AddParameter(command, "OrgIDNo", OdbcType.NVarChar);
            source.AddParameter(command, "GovIDNo", OdbcType.NVarChar);
            source.AddParameter(command, "FlagDueBy", OdbcType.DateTime);
            source.AddParameter(command, "FlagCompleteTime", OdbcType.DateTime);
            source.AddParameter(command, "FlagRequest", OdbcType.NVarChar);
            source.AddParameter(command, "FlagStatus", OdbcType.Int);
            source.AddParameter(command, "FormDescription", OdbcType.NVarChar);
            source.AddParameter(command, "FormDescription2", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            // Deletes one contact row by ID; child rows are removed separately through
            // deleteContactRelatedRecords.
            OdbcCommand command = new OdbcCommand("delete from Contacts where (ID = ?)");
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteAllCommand()
        {
            // Deletes all contact rows in a folder; DeleteAll removes their child rows first.
            OdbcCommand command = new OdbcCommand("delete from Contacts where (Folder = ?)");
            source.AddParameter(command, "Folder", OdbcType.Int);

            return command;
        }

        private OdbcCommand createExistsCommand()
        {
            // Returns the ID when the row exists, or no row at all, which Exists turns into a
            // bool.
            OdbcCommand command = new OdbcCommand("select [ID] from Contacts where ([ID] = ?)");
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            // Null-aware match on Owner, Folder and Name, returning the highest matching ID. Each
            // column uses a pair of placeholders so that a NULL value matches a NULL column, which
            // plain "=" would not.
            OdbcCommand command = new OdbcCommand("select max([ID]) from Contacts where ((Owner = ? or (? is null and Owner is null)) and (Folder = ? or (? is null and Folder is null)) and (Name = ? or (? is null and Name is null)))");
            source.AddParameter(command, "Owner", OdbcType.Int);
            source.AddParameter(command, "OwnerIsNull", OdbcType.Int);
            source.AddParameter(command, "Folder", OdbcType.Int);
            source.AddParameter(command, "FolderIsNull", OdbcType.Int);
            source.AddParameter(command, "Name", OdbcType.NVarChar);
            source.AddParameter(command, "NameIsNull", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            // Rewrites every column except ID and Created. The set list order, ending with the
            // where clause ID, must stay equal to the UpdateParameters order and to these
            // AddParameter calls.
            OdbcCommand command = new OdbcCommand("update Contacts set Name = ?, Owner = ?, Folder = ?, Modified = ?, JobTitle = ?, Company = ?, WebPageAddress = ?, IMAddress = ?, Private = ?, Categories = ?, FileAs = ?, FreeBusyAddress = ?, Department = ?, Office = ?, ManagersName = ?, AssistantsName = ?, Profession = ?, Spouse = ?, NetMeetingAlias = ?, NetMeetingServer = ?, Anniversary = ?, Birthday = ?, Nickname = ?, MailingAddress = ?, User1 = ?, User2 = ?, User3 = ?, User4 =?, DistList = ?, Title = ?, FirstName = ?, MiddleName = ?, LastName = ?, Suffix = ?, MessageClass = ?, Contacts = ?, OrgIDNo = ?, GovIDNo = ?, FlagCompleteTime = ?, FlagRequest = ?, FlagStatus = ?, FlagDueBy = ?, FormDescription = ?, FormDescription2 = ? where ([ID] = ? )");
            source.AddParameter(command, "Name", OdbcType.NVarChar);
            source.AddParameter(command, "Owner", OdbcType.Int);
            source.AddParameter(command, "Folder", OdbcType.Int);
            source.AddParameter(command, "Modified", OdbcType.DateTime);
            source.AddParameter(command, "JobTitle", OdbcType.NVarChar);
            source.AddParameter(command, "Company", OdbcType.NVarChar);
            source.AddParameter(command, "WebPageAddress", OdbcType.NVarChar);
            source.AddParameter(command, "IMAddress", OdbcType.NVarChar);
            source.AddParameter(command, "Private", OdbcType.Bit);
            source.AddParameter(command, "Categories", OdbcType.NVarChar);
            source.AddParameter(command, "FileAs", OdbcType.NVarChar);
            source.AddParameter(command, "FreeBusyAddress", OdbcType.NVarChar);
            source.AddParameter(command, "Department", OdbcType.NVarChar);
            source.AddParameter(command, "Office", OdbcType.NVarChar);
            source.AddParameter(command, "ManagersName", OdbcType.NVarChar);
            source.AddParameter(command, "AssistantsName", OdbcType.NVarChar);
            source.AddParameter(command, "Profession", OdbcType.NVarChar);
            source.AddParameter(command, "Spouse", OdbcType.NVarChar);
            source.AddParameter(command, "NetMeetingAlias", OdbcType.NVarChar);
            source.AddParameter(command, "NetMeetingServer", OdbcType.NVarChar);
            source.AddParameter(command, "Anniversary", OdbcType.DateTime);
            source.AddParameter(command, "Birthday", OdbcType.DateTime);
            source.AddParameter(command, "Nickname", OdbcType.NVarChar);
            source.AddParameter(command, "MailingAddress", OdbcType.Int);
            source.AddParameter(command, "User1", OdbcType.NVarChar);
            source.AddParameter(command, "User2", OdbcType.NVarChar);
            source.AddParameter(command, "User3", OdbcType.NVarChar);
            source.AddParameter(command, "User4", OdbcType.NVarChar);
            source.AddParameter(command, "DistList", OdbcType.Bit);
            source.AddParameter(command, "Title", OdbcType.NVarChar);
            source.AddParameter(command, "FirstName", OdbcType.NVarChar);
            source.AddParameter(command, "MiddleName", OdbcType.NVarChar);
            source.AddParameter(command, "LastName", OdbcType.NVarChar);
            source.AddParameter(command, "Suffix", OdbcType.NVarChar);
            source.AddParameter(command, "MessageClass", OdbcType.NVarChar);
            source.AddParameter(command, "Contacts", OdbcType.NVarChar);
            source.AddParameter(command, "OrgIDNo", OdbcType.NVarChar);
            source.AddParameter(command, "GovIDNo", OdbcType.NVarChar);
            source.AddParameter(command, "FlagCompleteTime", OdbcType.DateTime);
            source.AddParameter(command, "FlagRequest", OdbcType.NVarChar);
            source.AddParameter(command, "FlagStatus", OdbcType.Int);
            source.AddParameter(command, "FlagDueBy", OdbcType.DateTime);
            source.AddParameter(command, "FormDescription", OdbcType.NVarChar);
            source.AddParameter(command, "FormDescription2", OdbcType.NVarChar);
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetContactCommand()
        {
            // Selects one contact by ID. The column order is what ContactField relies on; the
            // embedded carriage returns, line feeds and tabs are whitespace only.
            OdbcCommand command = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, \r" +
					"\n\t\t\t\t\tFreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, \r" +
					"\n\t\t\t\t\tAnniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, \r" +
					"\n\t\t\t\t\tSuffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 \r" +
					"\n\t\t\t\t\tfrom Contacts where ([ID] = ?)");
            source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetContactsCommand()
        {
            // Same column list as the single-contact select, filtered by folder; it also backs
            // DeleteAll's listing of IDs.
            OdbcCommand command = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, \r" +
					"\n\t\t\t\t\tFreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, \r" +
					"\n\t\t\t\t\tAnniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, \r" +
					"\n\t\t\t\t\tSuffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 \r" +
					"\n\t\t\t\t\tfrom Contacts where (Folder = ?)");
            source.AddParameter(command, "Folder", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetModifiedItemsCommand()
        {
            // Same column list, filtered by folder and by a strictly later Modified date.
            OdbcCommand command = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, \r" +
					"\n\t\t\t\t\tFreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, \r" +
					"\n\t\t\t\t\tAnniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, \r" +
					"\n\t\t\t\t\tSuffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 \r" +
					"\n\t\t\t\t\tfrom Contacts where (Folder = ? AND Modified > ?)");
            source.AddParameter(command, "Folder", OdbcType.Int);
            source.AddParameter(command, "Modified", OdbcType.DateTime);

            return command;
        }

        private OdbcCommand createGetItemCountCommand()
        {
            // Counts contact rows in a folder.
            OdbcCommand command = new OdbcCommand("select count(ID) from Contacts " +
                " where (Folder = ?)");
            source.AddParameter(command, "Folder", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetItemCountDateCommand()
        {
            // Counts contact rows in a folder created at or after the given date.
            OdbcCommand command = new OdbcCommand("select count(ID) from Contacts " +
                " where (Folder = ? and Created >= ?)");
            source.AddParameter(command, "Folder", OdbcType.Int);
            source.AddParameter(command, "Created", OdbcType.DateTime);

            return command;
        }

        /// <summary>
        /// Copies one row onto a contact by ContactField ordinals. Nullable fields (Owner, Folder,
        /// dates, FlagStatus) are explicitly set to null when the column is NULL, but string fields
        /// and MailingAddress are only assigned when a value is present, so a reused object keeps
        /// its earlier values for those.
        /// </summary>
        private void readContact(OdbcDataReader reader, WgsContact contact)
        {
            // Id is read without a NULL check; it is the row key.
            contact.Id = reader.GetInt32((int) ContactField.Id);
            if (!reader.IsDBNull((int) ContactField.Name))
                contact.Name = reader.GetString((int) ContactField.Name);
            // Owner and Folder are nullable on the object, so a NULL column clears them rather
            // than leaving an old value.
            if (!reader.IsDBNull((int) ContactField.Owner))
                contact.Owner = reader.GetInt32((int) ContactField.Owner);
            else
                contact.Owner = null;
            if (!reader.IsDBNull((int) ContactField.Folder))
                contact.Folder = reader.GetInt32((int) ContactField.Folder);
            else
                contact.Folder = null;
            // Created and Modified pass through Utility.FixUTC_DST before being stored on the
            // object.
            if (!reader.IsDBNull((int) ContactField.Created))
                contact.Created = Utility.FixUTC_DST(reader.GetDateTime((int) ContactField.Created));
            else
                contact.Created = null;
            if (!reader.IsDBNull((int) ContactField.Modified)) 
                contact.Modified = Utility.FixUTC_DST(reader.GetDateTime((int) ContactField.Modified));
            else
                contact.Modified = null;
            // A NULL string column leaves the property as it was; on a fresh WgsContact that is
            // whatever its constructor sets.
            if (!reader.IsDBNull((int) ContactField.JobTitle))
                contact.JobTitle = reader.GetString((int) ContactField.JobTitle);
            if (!reader.IsDBNull((int) ContactField.Company))
                contact.Company = reader.GetString((int) ContactField.Company);
            if (!reader.IsDBNull((int) ContactField.WebPageAddress))
                contact.WebPageAddress = reader.GetString((int) ContactField.WebPageAddress);
            if (!reader.IsDBNull((int) ContactField.IMAddress))
                contact.IMAddress = reader.GetString((int) ContactField.IMAddress);
            // GetBoolean is called without an IsDBNull check, so this column is expected never to
            // be NULL.
            contact.Private = reader.GetBoolean((int) ContactField.Private);
            if (!reader.IsDBNull((int) ContactField.Categories))
                contact.Categories = reader.GetString((int) ContactField.Categories);
            if (!reader.IsDBNull((int) ContactField.FileAs))
                contact.FileAs = reader.GetString((int) ContactField.FileAs);
            if (!reader.IsDBNull((int) ContactField.FreeBusyAddress))
                contact.FreeBusyAddress = reader.GetString((int) ContactField.FreeBusyAddress);
            if (!reader.IsDBNull((int) ContactField.Department))
                contact.Department = reader.GetString((int) ContactField.Department);
            if (!reader.IsDBNull((int) ContactField.Office))
                contact.Office = reader.GetString((int) ContactField.Office);
            if (!reader.IsDBNull((int) ContactField.ManagersName))
                contact.ManagersName = reader.GetString((int) ContactField.ManagersName);
            if (!reader.IsDBNull((int) ContactField.AssistantsName))
                contact.AssistantsName = reader.GetString((int) ContactField.AssistantsName);
            if (!reader.IsDBNull((int) ContactField.Profession))
                contact.Profession = reader.GetString((int) ContactField.Profession);
            if (!reader.IsDBNull((int) ContactField.Spouse))
                contact.Spouse = reader.GetString((int) ContactField.Spouse);
            if (!reader.IsDBNull((int) ContactField.NetMeetingAlias))
                contact.NetMeetingAlias = reader.GetString((int) ContactField.NetMeetingAlias);
            if (!reader.IsDBNull((int) ContactField.NetMeetingServer))
                contact.NetMeetingServer = reader.GetString((int) ContactField.NetMeetingServer);
            // Anniversary, Birthday and the flag dates are taken as read, without the FixUTC_DST
            // step used for Created and Modified.
            if (!reader.IsDBNull((int) ContactField.Anniversary)) 
                contact.Anniversary = reader.GetDateTime((int) ContactField.Anniversary);
            else
                contact.Anniversary = null;
            if (!reader.IsDBNull((int) ContactField.Birthday)) 
                contact.Birthday = reader.GetDateTime((int) ContactField.Birthday);
            else
                contact.Birthday = null;
            if (!reader.IsDBNull((int) ContactField.Nickname))
                contact.Nickname = reader.GetString((int) ContactField.Nickname);
            if (!reader.IsDBNull((int) ContactField.MailingAddress))
                contact.MailingAddress = reader.GetInt32((int) ContactField.MailingAddress);
            if (!reader.IsDBNull((int) ContactField.User1))
                contact.User1 = reader.GetString((int) ContactField.User1);
            if (!reader.IsDBNull((int) ContactField.User2))
                contact.User2 = reader.GetString((int) ContactField.User2);
            if (!reader.IsDBNull((int) ContactField.User3))
                contact.User3 = reader.GetString((int) ContactField.User3);
            if (!reader.IsDBNull((int) ContactField.User4))
                contact.User4 = reader.GetString((int) ContactField.User4);
            // The DistList column maps onto DistributionList and, like Private, is read without a
            // NULL check.
            contact.DistributionList = reader.GetBoolean((int) ContactField.DistList);
            if (!reader.IsDBNull((int) ContactField.Title))
                contact.Title = reader.GetString((int) ContactField.Title);
            if (!reader.IsDBNull((int) ContactField.FirstName))
                contact.FirstName = reader.GetString((int) ContactField.FirstName);
            if (!reader.IsDBNull((int) ContactField.MiddleName))
                contact.MiddleName = reader.GetString((int) ContactField.MiddleName);
            if (!reader.IsDBNull((int) ContactField.LastName))
                contact.LastName = reader.GetString((int) ContactField.LastName);
            if (!reader.IsDBNull((int) ContactField.Suffix))
                contact.Suffix = reader.GetString((int) ContactField.Suffix);
            if (!reader.IsDBNull((int) ContactField.MessageClass))
                contact.MessageClass = reader.GetString((int) ContactField.MessageClass);
            if (!reader.IsDBNull((int) ContactField.Contacts))
                contact.Contacts = reader.GetString((int) ContactField.Contacts);
            if (!reader.IsDBNull((int) ContactField.OrgIDNo))
                contact.OrganizationId = reader.GetString((int) ContactField.OrgIDNo);
            if (!reader.IsDBNull((int) ContactField.GovIDNo))
                contact.GovernmentId = reader.GetString((int) ContactField.GovIDNo);
            if (!reader.IsDBNull((int) ContactField.FlagDueBy)) 
                contact.FlagDueBy = reader.GetDateTime((int) ContactField.FlagDueBy);
            else
                contact.FlagDueBy = null;
            if (!reader.IsDBNull((int) ContactField.FlagCompleteTime)) 
                contact.FlagCompleteTime = reader.GetDateTime((int) ContactField.FlagCompleteTime);
            else
                contact.FlagCompleteTime = null;
            if (!reader.IsDBNull((int) ContactField.FlagRequest))
                contact.FlagRequest = reader.GetString((int) ContactField.FlagRequest);
            if (!reader.IsDBNull((int) ContactField.FlagStatus))
                contact.FlagStatus = reader.GetInt32((int) ContactField.FlagStatus);
            else
                contact.FlagStatus = null;
            if (!reader.IsDBNull((int) ContactField.FormDescription))
                contact.FormDescription = reader.GetString((int) ContactField.FormDescription);
            if (!reader.IsDBNull((int) ContactField.FormDescription2))
                contact.FormDescription2 = reader.GetString((int) ContactField.FormDescription2);
        }

        /// <summary>
        /// Exposes the child providers to other code in the assembly; their Source is whatever this
        /// class last assigned to them.
        /// </summary>
        internal WgsSqlAddressProvider AddressProvider
        {
            get { return addressProvider; }
        }

        internal WgsSqlEmailAddressProvider EmailAddressProvider
        {
            get { return emailAddressProvider; }
        }

        internal WgsSqlRecipientProvider RecipientProvider
        {
            get { return recipientProvider; }
        }

        internal WgsSqlNoteProvider NoteProvider
        {
            get { return noteProvider; }
        }

        internal WgsSqlPhoneNumberProvider PhoneNumberProvider
        {
            get { return phoneNumberProvider; }
        }

        /// <summary>
        /// Deletes every address, e-mail address, recipient, note and phone number owned by the
        /// contact ID under the "Contacts" owner table. Each provider gets this Source just before
        /// its call.
        /// </summary>
        private void deleteContactRelatedRecords(int id)
        {
            addressProvider.Source = source;
            addressProvider.DeleteAll(id, "Contacts");
            emailAddressProvider.Source = source;
            emailAddressProvider.DeleteAll(id, "Contacts");
            recipientProvider.Source = source;
            recipientProvider.DeleteAll(id, "Contacts");
            noteProvider.Source = source;
            noteProvider.DeleteAll(id, "Contacts");
            phoneNumberProvider.Source = source;
            phoneNumberProvider.DeleteAll(id, "Contacts");
        }

        /// <summary>
        /// Synchronises the contact's child collections with the database: items marked as deleted
        /// are removed, the deleted list is cleared, and each remaining item is stamped with this
        /// contact as its owner and saved. contact.Id must already be the real row ID.
        /// </summary>
        private void updateContactRelatedRecords(WgsContact contact)
        {
            // Addresses
            addressProvider.Source = source;
            // Deleted items are removed first, so an item that was re-added is written back by the
            // loop that follows.
            foreach (WgsAddress address in contact.Addresses.DeletedItems)
                addressProvider.Delete(address);
            // Clearing the deleted list keeps a later save from issuing the same deletes again.
            contact.Addresses.ClearDeletedItems();
            foreach (WgsAddress address in contact.Addresses)
            {
                // The owner is stamped on every save, so items created before the contact had an
                // ID pick up the new ID here.
                address.OwnerId = contact.Id;
                address.OwnerTable = "Contacts";
                addressProvider.Update(address);
            }

            // EmailAddresses
            emailAddressProvider.Source = source;
            // Same delete, clear and save sequence as for addresses.
            foreach (WgsEmailAddress emailAddress in contact.EmailAddresses.DeletedItems)
                emailAddressProvider.Delete(emailAddress);
            contact.EmailAddresses.ClearDeletedItems();
            foreach (WgsEmailAddress emailAddress in contact.EmailAddresses)
            {
                emailAddress.OwnerId = contact.Id;
                emailAddress.OwnerTable = "Contacts";
                emailAddressProvider.Update(emailAddress);
            }

            // Recipients
            recipientProvider.Source = source;
            // Same sequence for recipients.
            foreach (WgsRecipient recipient in contact.Recipients.DeletedItems)
                recipientProvider.Delete(recipient);
            contact.Recipients.ClearDeletedItems();
            foreach (WgsRecipient recipient in contact.Recipients)
            {
                recipient.OwnerId = contact.Id;
                recipient.OwnerTable = "Contacts";
                recipientProvider.Update(recipient);
            }

            // PhoneNumbers
            phoneNumberProvider.Source = source;
            // Same sequence for phone numbers.
            foreach (WgsPhoneNumber phoneNumber in contact.PhoneNumbers.DeletedItems)
                phoneNumberProvider.Delete(phoneNumber);
            contact.PhoneNumbers.ClearDeletedItems();
            foreach (WgsPhoneNumber phoneNumber in contact.PhoneNumbers)
            {
                phoneNumber.OwnerId = contact.Id;
                phoneNumber.OwnerTable = "Contacts";
                phoneNumberProvider.Update(phoneNumber);
            }

            // Notes
            noteProvider.Source = source;
            // Notes are saved last; the sequence is the same as for the other collections.
            foreach (WgsNote note in contact.Notes.DeletedItems)
                noteProvider.Delete(note);
            contact.Notes.ClearDeletedItems();
            foreach (WgsNote note in contact.Notes)
            {
                note.OwnerId = contact.Id;
                note.OwnerTable = "Contacts";
                noteProvider.Update(note);
            }
        }
    }
}
