/*
 * Stores and loads contact records in an Access database over ODBC, along with each contact's
 * addresses, e-mail addresses, recipients, phone numbers, notes and one picture kept in the
 * Attachments table. Each public operation takes a timed lock on the shared Source.Connection and
 * builds its OdbcCommand on first use, caching it in a field. It then reassigns the connection,
 * fills positional parameters through Source using the private enums as indexes, and executes.
 * Writes stamp a Modified time and pass the same time to the owning folder's LastItemUpdate
 * through the folder provider. Child rows go to sub-providers, which receive the current Source
 * before every use.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Odbc;
using Priveren.Messaging.Utilities;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
    /// <summary>
    /// Work is guarded by TimedLock.Lock on Source.Connection rather than on this instance. The
    /// instance itself holds only cached commands and sub-provider objects, so its state is shared
    /// by every call made on it.
    /// </summary>
    public class WgsAccessContactProvider : WgsContactProvider
    {
        #region Enumerations
        /// <summary>
        /// Positional indexes for the attachment insert, in the order AttachData, AttachSize,
        /// OwnerID that createAddContactImageCommand adds its parameters and names its columns.
        /// ODBC binds "?" markers by position, not by name, so these values, the AddParameter order
        /// and the SQL column order must all move together.
        /// </summary>
        private enum AddContactImageParameters
        {
            AttachData = 0,
            AttachSize,
            OwnerId
        }

        /// <summary>
        /// Indexes of the 45 insert parameters, one for one with the column list and the
        /// AddParameter calls in createAddCommand: Name is 0 and FormDescription2 is 44. FlagDueBy
        /// comes before FlagCompleteTime here, which is not the order used by UpdateParameters, so
        /// the two enums cannot be swapped for each other.
        /// </summary>
        private enum AddParameters
        {
            Name = 0,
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
        /// Column ordinals of the select list shared by createGetContactCommand,
        /// createGetContactsCommand and createGetModifiedItemsCommand: Id is 0 and FormDescription2
        /// is 45. readContact reads every column by these ordinals, so all three select strings
        /// must keep exactly this column order.
        /// </summary>
        private enum ContactField
        {
            Id = 0,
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
        /// The single OwnerID marker of the picture existence query.
        /// </summary>
        private enum ContactImageExistsParameters
        {
            OwnerId = 0
        }

        /// <summary>
        /// The single OwnerID marker of the picture delete statement.
        /// </summary>
        private enum DeleteContactImageParameters
        {
            OwnerId = 0
        }

        /// <summary>
        /// The single ID marker of the contact delete statement.
        /// </summary>
        private enum DeleteParameters
        {
            Id = 0
        }

        /// <summary>
        /// The single ID marker of the existence query.
        /// </summary>
        private enum ExistsParameters
        {
            Id = 0
        }

        private enum GetContactImageParameters
        {
            OwnerId = 0
        }

        /// <summary>
        /// Index 0 of the single-row read. GetItems also uses this value for its Folder marker,
        /// which works only because both commands have exactly one parameter at index 0.
        /// </summary>
        private enum GetContactParameters
        {
            Id = 0
        }

        /// <summary>
        /// Order of the three markers in the ID lookup's WHERE clause: Owner, then Folder, then
        /// Name.
        /// </summary>
        private enum GetIdParameters
        {
            Owner = 0,
            Folder,
            Name
        }

        /// <summary>
        /// Folder is 0 and Create is 1, matching "Folder = ? and Created &gt;= ?" in
        /// createGetItemCountDateCommand. The single-argument GetItemCount does not use this enum
        /// and passes a literal 0 for its only marker.
        /// </summary>
        private enum GetItemCountParameter
        {
            Folder = 0,
            Create
        }
        
        /// <summary>
        /// Folder is 0 and Modified is 1, matching "Folder = ? AND Modified &gt; ?" in
        /// createGetModifiedItemsCommand.
        /// </summary>
        private enum GetModifiedItemsParameters
        {
            Folder = 0,
            Modified
        }

        /// <summary>
        /// ContactId is index 0 because its marker sits in the inner WHERE clause, which appears in
        /// the SQL text before the four SET markers. Positional binding follows text order, not the
        /// order in which values are assigned.
        /// </summary>
        private enum UpdateContactImageParameters
        {
            ContactId = 0,
            AttachData,
            AttachSize,
            Modified,
            LastItemUpdate
        }

        /// <summary>
        /// ID comes first because its marker is in the inner WHERE clause. Modified and
        /// LastItemUpdate follow in the order of the SET clause.
        /// </summary>
        private enum UpdateContactModifiedParameters
        {
            ID = 0,
            Modified,
            LastItemUpdate
        }

        /// <summary>
        /// Follows the SET list of createUpdateCommand, not AddParameters. Created is absent, so an
        /// update never rewrites the creation time. FlagDueBy sits after FlagStatus, and Id is last
        /// because it belongs to the trailing WHERE clause.
        /// </summary>
        private enum UpdateParameters
        {
            Name = 0,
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
        #endregion

        #region Variables
        /// <summary>
        /// Each command is created on first use by its matching create method and then reused for
        /// the life of this instance. Its parameter collection persists, and only the values and
        /// the Connection change between calls.
        /// </summary>
        private OdbcCommand addCommand;
        private OdbcCommand deleteCommand;
        private OdbcCommand deleteAllCommand;
        private OdbcCommand existsCommand;
        private OdbcCommand getIdCommand;
        private OdbcCommand getContactCommand;
        private OdbcCommand getContactsCommand;
        private OdbcCommand getModifiedItemsCommand;
        private OdbcCommand updateCommand;
        private OdbcCommand getItemCountDateCommand;
        private OdbcCommand getItemCountCommand;
        private OdbcCommand getContactImageCommand;
        private OdbcCommand updateContactImageCommand;
        private OdbcCommand addContactImageCommand;
        private OdbcCommand contactImageExistsCommand;
        private OdbcCommand updateContactModifiedCommand;
        private OdbcCommand deleteContactImageCommand;

        /// <summary>
        /// Supplies the connection, the parameter helpers and IncrementUsedTables. It is null until
        /// set through the constructor or the Source property.
        /// </summary>
        private WgsAccessProviderSource source;
        /// <summary>
        /// The sub-providers are built eagerly but receive no Source here. Every method that uses
        /// one first copies this.Source into it, so they always follow the Source this provider
        /// currently holds.
        /// </summary>
        private WgsAccessAddressProvider addressProvider = new WgsAccessAddressProvider();
        private WgsAccessEmailAddressProvider emailAddressProvider = new WgsAccessEmailAddressProvider();
        private WgsAccessRecipientProvider recipientProvider = new WgsAccessRecipientProvider();
        private WgsAccessNoteProvider noteProvider = new WgsAccessNoteProvider();
        private WgsAccessPhoneNumberProvider phoneNumberProvider = new WgsAccessPhoneNumberProvider();

        /// <summary>
        /// Used only to stamp a folder's LastItemUpdate after a contact in that folder is added,
        /// updated or deleted.
        /// </summary>
        private WgsAccessFolderProvider folderProvider = new WgsAccessFolderProvider();
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Source null. Source must be assigned before any other member is called, because
        /// every operation dereferences Source.Connection.
        /// </summary>
        public WgsAccessContactProvider()
            : base()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor and then stores the given source.
        /// </summary>
        public WgsAccessContactProvider(WgsAccessProviderSource accessSource)
            : this()
        {
            this.Source = accessSource;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Replacing the source does not discard cached commands. Each call reassigns Connection
        /// from the current Source, so the existing commands run against the new connection.
        /// </summary>
        public WgsAccessProviderSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }
        #endregion

        #region Methods
        #region Overrides
        /// <summary>
        /// Inserts the contact row, reads back its new ID, writes the child collections under that
        /// ID, and then stamps the folder. Created, Modified, MessageClass and Id are written back
        /// onto the passed object, so the caller sees what was stored. All steps run inside one
        /// lock on the connection.
        /// </summary>
        public override void Add(WgsContact contact)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                // Builds and caches the insert command on first use only. Later calls reuse it
                // with new values.
                if (addCommand == null)
                {
                    createAddCommand();
                }

                // In a zone whose daylight saving shift is one hour, this stores local time
                // converted with the standard offset all year. For a zone at UTC+1 (UTC+2 in
                // summer), 14:00 in summer gives 12:00 UTC plus 1 = 13:00, and 14:00 in winter
                // gives 13:00 as well.
                DateTime currentTime = DateTime.Now;
                if (currentTime.IsDaylightSavingTime())
                {
                    currentTime = currentTime.ToUniversalTime().AddHours(1);
                }
                else
                {
                    currentTime = currentTime.ToUniversalTime();
                }

                // Set on every call so a cached command follows the current Source.
                addCommand.Connection = Source.Connection;

                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Name, contact.Name);
                Source.SetOptionalParameter<int?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Owner, contact.Owner);
                Source.SetOptionalParameter<int?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Folder, contact.Folder);
                // The computed time is written to the object first and then read back into the
                // parameter, so the row and the in-memory contact hold the same Created value.
                contact.Created = currentTime;
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Created, contact.Created);
                contact.Modified = currentTime;
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Modified, contact.Modified);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.JobTitle, contact.JobTitle);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Company, contact.Company);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.WebPageAddress, contact.WebPageAddress);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.IMAddress, contact.IMAddress);
                // Private and DistList are non-nullable bools passed through SetRequiredParameter.
                // Every other field goes through SetOptionalParameter with its nullable or
                // reference type.
                Source.SetRequiredParameter<bool>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Private, contact.Private);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Categories, contact.Categories);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FileAs, contact.FileAs);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FreeBusyAddress, contact.FreeBusyAddress);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Department, contact.Department);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Office, contact.Office);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.ManagersName, contact.ManagersName);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.AssistantsName, contact.AssistantsName);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Profession, contact.Profession);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Spouse, contact.Spouse);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.NetMeetingAlias, contact.NetMeetingAlias);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.NetMeetingServer, contact.NetMeetingServer);
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Anniversary, contact.Anniversary);
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Birthday, contact.Birthday);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Nickname, contact.Nickname);
                Source.SetOptionalParameter<int?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.MailingAddress, contact.MailingAddress);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.User1, contact.User1);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.User2, contact.User2);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.User3, contact.User3);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.User4, contact.User4);
                Source.SetRequiredParameter<bool>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.DistList, contact.DistributionList);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Title, contact.Title);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FirstName, contact.FirstName);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.MiddleName, contact.MiddleName);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.LastName, contact.LastName);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Suffix, contact.Suffix);
                // Every insert overwrites the caller's MessageClass with this fixed value before
                // binding it.
                contact.MessageClass = "IPM.Contact";
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.MessageClass, contact.MessageClass);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.Contacts, contact.Contacts);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.OrgIDNo, contact.OrganizationId);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.GovIDNo, contact.GovernmentId);
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FlagDueBy, contact.FlagDueBy);
                Source.SetOptionalParameter<DateTime?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FlagCompleteTime, contact.FlagCompleteTime);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FlagRequest, contact.FlagRequest);
                Source.SetOptionalParameter<int?>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FlagStatus, contact.FlagStatus);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FormDescription, contact.FormDescription);
                Source.SetOptionalParameter<string>(this.addCommand, (int)WgsAccessContactProvider.AddParameters.FormDescription2, contact.FormDescription2);

                // Each statement execution in this class is preceded by one IncrementUsedTables
                // call on the source.
                Source.IncrementUsedTables(1);
                this.addCommand.ExecuteNonQuery();

                // The insert returns no key, so the new ID is fetched with a separate query on the
                // same owner, folder and name.
                if (getIdCommand == null)
                {
                    createGetIdCommand();
                }

                getIdCommand.Connection = Source.Connection;

                // These three values match the row just inserted under the same lock, so the
                // maximum ID lookup finds at least that row.
                Source.SetOptionalParameter<int?>(this.getIdCommand, (int)WgsAccessContactProvider.GetIdParameters.Owner, contact.Owner);
                Source.SetOptionalParameter<int?>(this.getIdCommand, (int)WgsAccessContactProvider.GetIdParameters.Folder, contact.Folder);
                Source.SetOptionalParameter<string>(this.getIdCommand, (int)WgsAccessContactProvider.GetIdParameters.Name, contact.Name);

                Source.IncrementUsedTables(1);
                // If another contact already has the same owner, folder and name, the query
                // returns the larger ID of the matching rows.
                contact.Id = (int)getIdCommand.ExecuteScalar();

                // Must follow the ID lookup, because updateContactRelatedRecords stamps contact.Id
                // onto every child row.
                updateContactRelatedRecords(contact);
                // Contacts without a folder skip the folder stamp. Otherwise the folder gets the
                // same time written to Created and Modified.
                if (contact.Folder != null)
                {
                    folderProvider.Source = Source;
                    folderProvider.SetLastItemUpdate(contact.Folder.Value, currentTime);
                }
            }
        }

        /// <summary>
        /// Deletes the contact row by Id, then removes all child rows owned by that Id, and then
        /// stamps the folder with the current time. Only contact.Id and contact.Folder are read
        /// from the passed object.
        /// </summary>
        public override void Delete(WgsContact contact)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                if (deleteCommand == null)
                {
                    createDeleteCommand();
                }

                deleteCommand.Connection = Source.Connection;
                Source.SetRequiredParameter<int>(this.deleteCommand, (int)WgsAccessContactProvider.DeleteParameters.Id, contact.Id);

                Source.IncrementUsedTables(1);
                deleteCommand.ExecuteNonQuery();
                // The child rows are removed by owner ID after the contact row is gone. The
                // contact's own Id value still identifies them.
                deleteContactRelatedRecords(contact.Id);
                if (contact.Folder != null)
                {
                    folderProvider.Source = Source;
                    // Same daylight saving adjustment as in Add, computed only when there is a
                    // folder to stamp.
                    DateTime currentTime = DateTime.Now;
                    if (currentTime.IsDaylightSavingTime())
                    {
                        currentTime = currentTime.ToUniversalTime().AddHours(1);
                    }
                    else
                    {
                        currentTime = currentTime.ToUniversalTime();
                    }

                    folderProvider.SetLastItemUpdate(contact.Folder.Value, currentTime);
                }
            }
        }

        /// <summary>
        /// Loads the stored row first so that Delete(WgsContact) knows the folder to stamp. The
        /// load and the delete each take the lock separately.
        /// </summary>
        public override void Delete(int id)
        {
            WgsContact contact = this.GetItem(id);

            this.Delete(contact);
        }

        /// <summary>
        /// Removes every contact in a folder, together with their child rows, and then stamps the
        /// folder once.
        /// </summary>
        public override void DeleteAll(int folderId)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                if (deleteAllCommand == null)
                {
                    createDeleteAllCommand();
                }

                // Contacts are read before the bulk delete. Their IDs are needed to remove child
                // rows, and no contact would be found by folder once the rows are gone. GetItems
                // takes the lock again while this one is held.
                WgsContactCollection contacts = this.GetItems(folderId);
                foreach (WgsContact contact in contacts)
                {
                    deleteContactRelatedRecords(contact.Id);
                }

                deleteAllCommand.Connection = Source.Connection;
                // Literal index 0 is the single Folder marker of "delete from Contacts where
                // (Folder = ?)".
                Source.SetRequiredParameter<int>(this.deleteAllCommand, 0, folderId);

                Source.IncrementUsedTables(1);
                deleteAllCommand.ExecuteNonQuery();

                folderProvider.Source = Source;
                DateTime currentTime = DateTime.Now;
                if (currentTime.IsDaylightSavingTime())
                {
                    currentTime = currentTime.ToUniversalTime().AddHours(1);
                }
                else
                {
                    currentTime = currentTime.ToUniversalTime();
                }

                // The folder is stamped even when it held no contacts and nothing was deleted.
                folderProvider.SetLastItemUpdate(folderId, currentTime);
            }
        }

        /// <summary>
        /// Looks up the ID and reports whether any row came back.
        /// </summary>
        public override bool Exists(int id)
        {
            bool exists = false;

            using (TimedLock.Lock(Source.Connection))
            {
                if (existsCommand == null)
                {
                    createExistsCommand();
                }

                existsCommand.Connection = Source.Connection;
                Source.SetRequiredParameter<int>(this.existsCommand, (int)WgsAccessContactProvider.ExistsParameters.Id, id);

                Source.IncrementUsedTables(1);
                // ExecuteScalar returns null when the query yields no row, so the cast gives null
                // and exists stays false. A found row yields its ID, which is non-null.
                int? existsId = (int?)existsCommand.ExecuteScalar();
                exists = (existsId != null);
            }

            return exists;
        }

        /// <summary>
        /// Rewrites every stored column except Created for an existing contact, then syncs the
        /// child collections and stamps the folder. A contact with Id 0 is treated as new and
        /// routed to Add instead.
        /// </summary>
        public override void Update(WgsContact contact)
        {
            using (TimedLock.Lock(this.Source.Connection))
            {
                // Id 0 means the contact has not been stored yet. Add runs inside this lock and
                // takes it again, and it sets Created, Modified and Id itself.
                if (contact.Id == 0)
                {
                    this.Add(contact);
                    return;
                }

                if (updateCommand == null)
                {
                    createUpdateCommand();
                }

                // Same daylight saving adjustment as in Add. The result is used for both Modified
                // and the folder stamp.
                DateTime currentTime = DateTime.Now;
                if (currentTime.IsDaylightSavingTime())
                {
                    currentTime = currentTime.ToUniversalTime().AddHours(1);
                }
                else
                {
                    currentTime = currentTime.ToUniversalTime();
                }

                updateCommand.Connection = Source.Connection;
                // Id is bound first in code but sits at index 44, the last marker, because the
                // WHERE clause ends the statement. Values are placed by index, so the order of
                // these calls does not matter.
                Source.SetRequiredParameter<int>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Id, contact.Id);

                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Name, contact.Name);
                Source.SetOptionalParameter<int?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Owner, contact.Owner);
                Source.SetOptionalParameter<int?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Folder, contact.Folder);
                // Only Modified is refreshed. The Created value on the object is neither changed
                // nor sent.
                contact.Modified = currentTime;
                Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Modified, contact.Modified);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.JobTitle, contact.JobTitle);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Company, contact.Company);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.WebPageAddress, contact.WebPageAddress);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.IMAddress, contact.IMAddress);
                Source.SetRequiredParameter<bool>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Private, contact.Private);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Categories, contact.Categories);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FileAs, contact.FileAs);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FreeBusyAddress, contact.FreeBusyAddress);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Department, contact.Department);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Office, contact.Office);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.ManagersName, contact.ManagersName);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.AssistantsName, contact.AssistantsName);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Profession, contact.Profession);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Spouse, contact.Spouse);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.NetMeetingAlias, contact.NetMeetingAlias);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.NetMeetingServer, contact.NetMeetingServer);
                Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Anniversary, contact.Anniversary);
                Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Birthday, contact.Birthday);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Nickname, contact.Nickname);
                Source.SetOptionalParameter<int?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.MailingAddress, contact.MailingAddress);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.User1, contact.User1);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.User2, contact.User2);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.User3, contact.User3);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.User4, contact.User4);
                Source.SetRequiredParameter<bool>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.DistList, contact.DistributionList);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Title, contact.Title);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FirstName, contact.FirstName);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.MiddleName, contact.MiddleName);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.LastName, contact.LastName);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Suffix, contact.Suffix);
                // As in Add, MessageClass is forced to this value on every update.
                contact.MessageClass = "IPM.Contact";
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.MessageClass, contact.MessageClass);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.Contacts, contact.Contacts);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.OrgIDNo, contact.OrganizationId);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.GovIDNo, contact.GovernmentId);
                Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FlagDueBy, contact.FlagDueBy);
                Source.SetOptionalParameter<DateTime?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FlagCompleteTime, contact.FlagCompleteTime);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FlagRequest, contact.FlagRequest);
                Source.SetOptionalParameter<int?>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FlagStatus, contact.FlagStatus);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FormDescription, contact.FormDescription);
                Source.SetOptionalParameter<string>(this.updateCommand, (int)WgsAccessContactProvider.UpdateParameters.FormDescription2, contact.FormDescription2);

                Source.IncrementUsedTables(1);
                this.updateCommand.ExecuteNonQuery();
                // Runs after the row update so that deleted children are removed and remaining
                // children are written under this contact's Id.
                this.updateContactRelatedRecords(contact);

                // The folder stamp uses the Folder value just written. If the contact moved
                // folders, only the new folder is stamped.
                if (contact.Folder != null)
                {
                    this.folderProvider.Source = this.Source;
                    folderProvider.SetLastItemUpdate(contact.Folder.Value, currentTime);
                }
            }
        }

        /// <summary>
        /// Wraps the filling overload with a new contact. If no row has that ID, the returned
        /// object keeps its constructor defaults apart from ContactProvider.
        /// </summary>
        public override WgsContact GetItem(int id)
        {
            WgsContact contact = new WgsContact();
            this.GetItem(id, contact);

            return contact;
        }

        /// <summary>
        /// Fills the given contact from the row with this ID. When no row matches, the contact is
        /// left unchanged except that ContactProvider is set to this instance.
        /// </summary>
        public override void GetItem(int id, WgsContact contact)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                if (getContactCommand == null)
                {
                    createGetContactCommand();
                }

                getContactCommand.Connection = Source.Connection;
                Source.SetRequiredParameter<int>(this.getContactCommand, (int)WgsAccessContactProvider.GetContactParameters.Id, id);

                Source.IncrementUsedTables(1);
                using (OdbcDataReader reader = getContactCommand.ExecuteReader())
                {
                    // At most one row is read. Additional rows, if the ID were not unique, are
                    // ignored.
                    if (reader.Read())
                    {
                        readContact(reader, contact);
                    }
                }
                contact.ContactProvider = this;
            }
        }

        /// <summary>
        /// Returns a new collection holding every contact whose Folder equals folderId. An empty
        /// folder gives an empty collection.
        /// </summary>
        public override WgsContactCollection GetItems(int folderId)
        {
            WgsContactCollection contacts = new WgsContactCollection();
            this.GetItems(folderId, contacts);

            return contacts;
        }

        /// <summary>
        /// Appends to the passed collection without clearing it first. After reading, every item in
        /// the collection gets this provider, including items that were already there.
        /// </summary>
        public override void GetItems(int folderId, WgsContactCollection contacts)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                if (getContactsCommand == null)
                {
                    createGetContactsCommand();
                }

                getContactsCommand.Connection = Source.Connection;
                // The GetContactParameters.Id value is 0, the index of the only marker, which here
                // is Folder.
                Source.SetRequiredParameter<int>(this.getContactsCommand, (int)WgsAccessContactProvider.GetContactParameters.Id, folderId);

                Source.IncrementUsedTables(1);
                using (OdbcDataReader reader = getContactsCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        WgsContact contact = new WgsContact();
                        readContact(reader, contact);
                        contacts.Add(contact);
                    }
                }

                // Done after the reader is disposed, so setting ContactProvider does not run while
                // the reader is open.
                foreach (WgsContact contact in contacts)
                {
                    contact.ContactProvider = this;
                }
            }
        }

        /// <summary>
        /// Returns a new collection of contacts in the folder modified strictly after rangeStart.
        /// </summary>
        public override WgsContactCollection GetModifiedItems(int folderId, DateTime rangeStart)
        {
            WgsContactCollection contacts = new WgsContactCollection();
            this.GetModifiedItems(folderId, rangeStart, contacts);

            return contacts;
        }

        /// <summary>
        /// Appends matching contacts to the passed collection. The comparison is "Modified &gt; ?",
        /// so a contact stamped exactly at rangeStart is not returned.
        /// </summary>
        public override void GetModifiedItems(int folderId, DateTime rangeStart, WgsContactCollection contacts)
        {
            using (TimedLock.Lock(Source.Connection))
            {
                if (getModifiedItemsCommand == null)
                {
                    createGetModifiedItemsCommand();
                }

                getModifiedItemsCommand.Connection = Source.Connection;
                Source.SetRequiredParameter<int>(this.getModifiedItemsCommand, (int)WgsAccessContactProvider.GetModifiedItemsParameters.Folder, folderId);
                // Floors the lower bound. For example, DateTime.MinValue (year 1) is replaced with
                // 1 January 1753 before binding, while any later rangeStart is passed unchanged.
                DateTime seed = new DateTime(1753, 1, 1, 0, 0, 0);
                if (rangeStart < seed)
                {
                    Source.SetRequiredParameter<DateTime>(this.getModifiedItemsCommand, (int)WgsAccessContactProvider.GetModifiedItemsParameters.Modified, seed);
                }
                else
                {
                    Source.SetRequiredParameter<DateTime>(this.getModifiedItemsCommand, (int)WgsAccessContactProvider.GetModifiedItemsParameters.Modified, rangeStart);
                }

                Source.IncrementUsedTables(1);
                using (OdbcDataReader reader = getModifiedItemsCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        WgsContact contact = new WgsContact();
                        readContact(reader, contact);
                        contacts.Add(contact);
                    }
                }

                foreach (WgsContact contact in contacts)
                {
                    contact.ContactProvider = this;
                }
            }
        }

        /// <summary>
        /// Both date-range overloads throw on every call.
        /// </summary>
        public override WgsContactCollection GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd, WgsContactCollection collection)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Counts all contacts whose Folder equals folderId by running count(ID) as a scalar.
        /// </summary>
        public override int GetItemCount(int folderId)
        {
            int count = 0;

            using (TimedLock.Lock(Source.Connection))
            {
                if (getItemCountCommand == null)
                {
                    createGetItemCountCommand();
                }

                getItemCountCommand.Connection = Source.Connection;
                // Literal index 0 is the only marker, Folder.
                Source.SetRequiredParameter<int>(this.getItemCountCommand, 0, folderId);

                Source.IncrementUsedTables(1);
                count = (int)getItemCountCommand.ExecuteScalar();
            }

            return count;
        }

        /// <summary>
        /// Counts contacts in the folder whose Created time is at or after rangeStart. This is an
        /// inclusive comparison, unlike the strict one in GetModifiedItems, and it filters on
        /// Created rather than Modified.
        /// </summary>
        public override int GetItemCount(int folderId, DateTime rangeStart)
        {
            int count = 0;

            using (TimedLock.Lock(Source.Connection))
            {
                if (getItemCountDateCommand == null)
                {
                    createGetItemCountDateCommand();
                }

                getItemCountDateCommand.Connection = Source.Connection;
                // Bound by index, so setting Create (index 1) before Folder (index 0) still
                // matches the SQL order.
                Source.SetRequiredParameter<DateTime>(this.getItemCountDateCommand, (int)WgsAccessContactProvider.GetItemCountParameter.Create, rangeStart);
                Source.SetRequiredParameter<int>(this.getItemCountDateCommand, (int)WgsAccessContactProvider.GetItemCountParameter.Folder, folderId);

                Source.IncrementUsedTables(1);
                count = (int)getItemCountDateCommand.ExecuteScalar();
            }

            return count;
        }

        /// <summary>
        /// Returns the AttachData text of the contact's picture attachment. When no attachment row
        /// exists, ExecuteScalar returns null, so the result is null.
        /// </summary>
        public override string GetContactImageData(int ownerId)
        {
            string stream;

            using (TimedLock.Lock(this.Source.Connection))
            {
                if (this.getContactImageCommand == null)
                {
                    createGetContactImageCommand();
                }

                this.getContactImageCommand.Connection = this.Source.Connection;
                this.Source.SetRequiredParameter<int>(this.getContactImageCommand, (int)WgsAccessContactProvider.GetContactImageParameters.OwnerId, ownerId);

                Source.IncrementUsedTables(1);
                stream = (string) this.getContactImageCommand.ExecuteScalar();
            }
            return stream;
        }

        /// <summary>
        /// Sets a contact's picture. Null data deletes the picture. Otherwise the existing
        /// attachment is updated, or a new one is inserted if none exists. Every path also moves
        /// the contact's Modified time.
        /// </summary>
        public override void UpdateContactImageData(int ownerId, string imageData)
        {
            using (TimedLock.Lock(this.Source.Connection))
            {
                // DeleteContactImageData runs inside this lock and takes it again, and it stamps
                // the contact's Modified time itself.
                if (imageData == null)
                {
                    this.DeleteContactImageData(ownerId);
                    return;
                }

                if (this.contactImageExistsCommand == null)
                {
                    createContactImageExistsCommand();
                }

                this.contactImageExistsCommand.Connection = this.Source.Connection;
                this.Source.SetRequiredParameter<int>(this.contactImageExistsCommand, (int)WgsAccessContactProvider.ContactImageExistsParameters.OwnerId, ownerId);

                Source.IncrementUsedTables(1);
                // Only the presence of a row matters here. The returned attachment ID is used only
                // for the null test.
                int? findId = (int?)this.contactImageExistsCommand.ExecuteScalar();
                if (findId == null)
                {
                    // The insert path stamps Modified through SetContactModifiedDate inside
                    // AddContactImageData.
                    this.AddContactImageData(ownerId, imageData);
                }
                else
                {
                    if (updateContactImageCommand == null)
                    {
                        createUpdateContactImageCommand();
                    }

                    updateContactImageCommand.Connection = Source.Connection;

                    // Same daylight saving adjustment as in Add. One value is written to both the
                    // contact's Modified and the folder's LastItemUpdate.
                    DateTime currentTime = DateTime.Now;
                    if (currentTime.IsDaylightSavingTime())
                    {
                        currentTime = currentTime.ToUniversalTime().AddHours(1);
                    }
                    else
                    {
                        currentTime = currentTime.ToUniversalTime();
                    }

                    // ownerId is the contact ID. It fills the Contacts.ID marker of the joined
                    // update, which also matches Attachments.OwnerID in that query.
                    Source.SetRequiredParameter<int>(this.updateContactImageCommand, (int)WgsAccessContactProvider.UpdateContactImageParameters.ContactId, ownerId);
                    Source.SetRequiredParameter<string>(this.updateContactImageCommand, (int)WgsAccessContactProvider.UpdateContactImageParameters.AttachData, imageData);
                    // AttachSize is the character count of the string. For example, a
                    // 1,024-character value stores 1024.
                    Source.SetRequiredParameter<int>(this.updateContactImageCommand, (int)WgsAccessContactProvider.UpdateContactImageParameters.AttachSize, imageData.Length);
                    Source.SetRequiredParameter<DateTime?>(this.updateContactImageCommand, (int)WgsAccessContactProvider.UpdateContactImageParameters.Modified, currentTime);
                    Source.SetRequiredParameter<DateTime?>(this.updateContactImageCommand, (int)WgsAccessContactProvider.UpdateContactImageParameters.LastItemUpdate, currentTime);

                    Source.IncrementUsedTables(1);
                    this.updateContactImageCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a picture attachment for the contact and then stamps the contact and its folder.
        /// imageData must not be null, since its Length is read.
        /// </summary>
        public override void AddContactImageData(int ownerId, string imageData)
        {
            using (TimedLock.Lock(this.Source.Connection))
            {
                if (this.addContactImageCommand == null)
                {
                    createAddContactImageCommand();
                }

                this.addContactImageCommand.Connection = this.Source.Connection;
                Source.SetRequiredParameter<string>(this.addContactImageCommand, (int)WgsAccessContactProvider.AddContactImageParameters.AttachData, imageData);
                // Stores the string length, the same measure the update path uses.
                Source.SetRequiredParameter<int>(this.addContactImageCommand, (int)WgsAccessContactProvider.AddContactImageParameters.AttachSize, imageData.Length);
                Source.SetRequiredParameter<int>(this.addContactImageCommand, (int)WgsAccessContactProvider.AddContactImageParameters.OwnerId, ownerId);

                this.Source.IncrementUsedTables(1);
                this.addContactImageCommand.ExecuteNonQuery();

                // Runs after the insert and inside the same lock. It updates both
                // Contacts.Modified and the folder's LastItemUpdate with one time value.
                this.SetContactModifiedDate(ownerId);
            }
        }

        /// <summary>
        /// Removes every contact-owned attachment row for this contact, then stamps Modified. The
        /// stamp happens even when no attachment existed.
        /// </summary>
        public override void DeleteContactImageData(int ownerId)
        {
            using (TimedLock.Lock(this.Source.Connection))
            {
                if (this.deleteContactImageCommand == null)
                {
                    createDeleteContactImageCommand();
                }

                this.deleteContactImageCommand.Connection = this.Source.Connection;
                Source.SetRequiredParameter<int>(this.deleteContactImageCommand, (int)WgsAccessContactProvider.DeleteContactImageParameters.OwnerId, ownerId);

                Source.IncrementUsedTables(1);
                this.deleteContactImageCommand.ExecuteNonQuery();

                this.SetContactModifiedDate(ownerId);
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// Computes the adjusted current time, using the same daylight saving rule as Add, and
        /// passes it to the two-argument overload.
        /// </summary>
        private void SetContactModifiedDate(int id)
        {
            DateTime currentTime = DateTime.Now;

            if (currentTime.IsDaylightSavingTime())
            {
                currentTime = currentTime.ToUniversalTime().AddHours(1);
            }
            else
            {
                currentTime = currentTime.ToUniversalTime();
            }

            this.SetContactModifiedDate(id, currentTime);
        }

        /// <summary>
        /// Takes no lock of its own. In this class it is called only from AddContactImageData and
        /// DeleteContactImageData, which already hold the connection lock.
        /// </summary>
        private void SetContactModifiedDate(int id, DateTime date)
        {
            if (this.updateContactModifiedCommand == null)
            {
                createUpdateContactModifiedCommand();
            }

            // The joined update writes the contact's Modified time and its folder's LastItemUpdate
            // in one statement, both set to the same date.
            this.updateContactModifiedCommand.Connection = this.Source.Connection;
            Source.SetRequiredParameter<int>(this.updateContactModifiedCommand, (int) WgsAccessContactProvider.UpdateContactModifiedParameters.ID, id);
            Source.SetRequiredParameter<DateTime>(this.updateContactModifiedCommand, (int) WgsAccessContactProvider.UpdateContactModifiedParameters.Modified, date);
            Source.SetRequiredParameter<DateTime>(this.updateContactModifiedCommand, (int) WgsAccessContactProvider.UpdateContactModifiedParameters.LastItemUpdate, date);

            Source.IncrementUsedTables(1);
            this.updateContactModifiedCommand.ExecuteNonQuery();
        }
        #endregion

        #region Create commands
        /// <summary>
        /// Builds the delete for attachments owned by a contact. The OwnerTable literal keeps rows
        /// belonging to other owner tables with the same ID untouched.
        /// </summary>
        private void createDeleteContactImageCommand()
        {
            this.deleteContactImageCommand = new OdbcCommand("DELETE " +
                "FROM Attachments " +
                "WHERE ([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            this.Source.AddParameter(this.deleteContactImageCommand, "OwnerID", OdbcType.Int);
        }

        /// <summary>
        /// Selects the attachment data for one contact. ExecuteScalar takes the first row if
        /// several match.
        /// </summary>
        private void createGetContactImageCommand()
        {
            this.getContactImageCommand = new OdbcCommand("select [AttachData] " +
                "from Attachments " +
                "where ([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            this.Source.AddParameter(this.getContactImageCommand, "OwnerID", OdbcType.Int);
        }

        /// <summary>
        /// Builds an update over a join of Contacts, Attachments and Folders, so one statement
        /// changes the picture data, the contact's Modified time and the folder's LastItemUpdate.
        /// </summary>
        private void createUpdateContactImageCommand()
        {
            // The join requires Contacts.Folder to equal a Folders.ID. A contact whose Folder is
            // null matches no row, so the statement changes nothing for it.
            this.updateContactImageCommand = new OdbcCommand("UPDATE " +
                "(SELECT Attachments.AttachData, Attachments.AttachSize, " +
                "        Contacts.Modified, Folders.LastItemUpdate " +
                " FROM Contacts, Attachments, Folders " +
                " WHERE (Contacts.ID = Attachments.OwnerID " +
                "    AND  Contacts.Folder = Folders.ID " +
                "    AND  Contacts.ID = ?) " +
                "    AND  Attachments.OwnerTable = 'Contacts') " +
                "SET AttachData = ?, AttachSize = ?, Modified = ?, LastItemUpdate = ?");
            // Parameters are added in the text order of the markers: the inner ID first, then the
            // four SET values.
            this.Source.AddParameter(this.updateContactImageCommand, "ContactID", OdbcType.Int);
            this.Source.AddParameter(this.updateContactImageCommand, "AttachData", OdbcType.NVarChar);
            this.Source.AddParameter(this.updateContactImageCommand, "AttachSize", OdbcType.Int);
            this.Source.AddParameter(this.updateContactImageCommand, "Modified", OdbcType.DateTime);
            this.Source.AddParameter(this.updateContactImageCommand, "LastItemUpdate", OdbcType.DateTime);
        }

        /// <summary>
        /// Builds the picture insert. Only data, size and owner are parameters; the other columns
        /// get fixed literal values.
        /// </summary>
        private void createAddContactImageCommand()
        {
            // Every inserted picture carries the same literal display name, encoding label, type
            // and flag values, with OwnerTable fixed to Contacts.
            this.addContactImageCommand = new OdbcCommand("INSERT " +
                "INTO Attachments (AttachData, AttachSize, OwnerID, " +
                " AttachPath, AttachType, Encoding, OwnerTable, DisplayName, " +
                " [Position], AttachID, AttachFlags, MimeType, ContentID) " +
                "VALUES (?, ?, ?, " +
                " NULL, 1, 'base64', 'Contacts', 'ContactPicture.jpg', 0, 1, 4096, NULL, NULL)");
            this.Source.AddParameter(this.addContactImageCommand, "AttachData", OdbcType.NVarChar);
            this.Source.AddParameter(this.addContactImageCommand, "AttachSize", OdbcType.Int);
            this.Source.AddParameter(this.addContactImageCommand, "OwnerID", OdbcType.Int);
        }

        /// <summary>
        /// Returns an attachment ID for the contact when a contact-owned attachment exists, and no
        /// row otherwise.
        /// </summary>
        private void createContactImageExistsCommand()
        {
            this.contactImageExistsCommand = new OdbcCommand("select [ID] " +
                "from Attachments " +
                "where ([OwnerTable] = 'Contacts' AND [OwnerID] = ?)");
            this.Source.AddParameter(this.contactImageExistsCommand, "OwnerID", OdbcType.Int);
        }

        /// <summary>
        /// Builds the joined update that refreshes a contact's Modified time together with its
        /// folder's LastItemUpdate.
        /// </summary>
        private void createUpdateContactModifiedCommand()
        {
            // As in the image update, the inner join on Folders means a contact without a matching
            // folder row is not updated.
            this.updateContactModifiedCommand = new OdbcCommand("UPDATE " +
                "(SELECT Contacts.Modified, Folders.LastItemUpdate " +
                " FROM Contacts, Folders " +
                " WHERE (Contacts.ID = ? AND Contacts.Folder = Folders.ID)) " +
                " SET Modified = ?, LastItemUpdate = ? ");
            this.Source.AddParameter(this.updateContactModifiedCommand, "ID", OdbcType.Int);
            this.Source.AddParameter(this.updateContactModifiedCommand, "Modified", OdbcType.DateTime);
            this.Source.AddParameter(this.updateContactModifiedCommand, "LastItemUpdate", OdbcType.DateTime);
        }

        /// <summary>
        /// Builds the full-row insert. The column list, the markers and the AddParameter calls
        /// below must all follow AddParameters in order.
        /// </summary>
        private void createAddCommand()
        {
            this.addCommand = new OdbcCommand("insert into Contacts (Name, Owner, Folder, Created, " +
                "Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, " +
                "Categories, FileAs, FreeBusyAddress, Department, Office, ManagersName, " +
                "AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, " +
                "Anniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, " +
                "DistList, Title, FirstName, MiddleName, LastName, Suffix, MessageClass, Contacts, " +
                "OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, " +
                "FormDescription, FormDescription2) " +
                "values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
            // Free-text columns are bound as NText. MessageClass and FlagRequest are bound as
            // NVarChar, and the numeric columns as Int, Bit or DateTime.
            this.Source.AddParameter(this.addCommand, "Name", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Owner", OdbcType.Int);
            this.Source.AddParameter(this.addCommand, "Folder", OdbcType.Int);
            this.Source.AddParameter(this.addCommand, "Created", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "Modified", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "JobTitle", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Company", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "WebPageAddress", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "IMAddress", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Private", OdbcType.Bit);
            this.Source.AddParameter(this.addCommand, "Categories", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "FileAs", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "FreeBusyAddress", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Department", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Office", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "ManagersName", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "AssistantsName", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Profession", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Spouse", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "NetMeetingAlias", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "NetMeetingServer", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Anniversary", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "Birthday", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "Nickname", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "MailingAddress", OdbcType.Int);
            this.Source.AddParameter(this.addCommand, "User1", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "User2", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "User3", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "User4", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "DistList", OdbcType.Bit);
            this.Source.AddParameter(this.addCommand, "Title", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "FirstName", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "MiddleName", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "LastName", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "Suffix", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "MessageClass", OdbcType.NVarChar);
            this.Source.AddParameter(this.addCommand, "Contacts", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "OrgIDNo", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "GovIDNo", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "FlagDueBy", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "FlagCompleteTime", OdbcType.DateTime);
            this.Source.AddParameter(this.addCommand, "FlagRequest", OdbcType.NVarChar);
            this.Source.AddParameter(this.addCommand, "FlagStatus", OdbcType.Int);
            this.Source.AddParameter(this.addCommand, "FormDescription", OdbcType.NText);
            this.Source.AddParameter(this.addCommand, "FormDescription2", OdbcType.NText);
        }

        /// <summary>
        /// Deletes one contact row by ID. Child rows are not touched here.
        /// </summary>
        private void createDeleteCommand()
        {
            this.deleteCommand = new OdbcCommand("delete from Contacts where (ID = ?)");
            this.Source.AddParameter(this.deleteCommand, "ID", OdbcType.Int);
        }

        /// <summary>
        /// Deletes all contact rows in one folder. DeleteAll removes their child rows beforehand.
        /// </summary>
        private void createDeleteAllCommand()
        {
            this.deleteAllCommand = new OdbcCommand("delete from Contacts where (Folder = ?)");
            this.Source.AddParameter(this.deleteAllCommand, "Folder", OdbcType.Int);
        }

        /// <summary>
        /// Selects the ID itself so that a missing row gives a null scalar.
        /// </summary>
        private void createExistsCommand()
        {
            this.existsCommand = new OdbcCommand("select [ID] from Contacts where ([ID] = ?)");
            this.Source.AddParameter(this.existsCommand, "ID", OdbcType.Int);
        }

        /// <summary>
        /// Builds the lookup that recovers a just-inserted contact's ID from its owner, folder and
        /// name.
        /// </summary>
        private void createGetIdCommand()
        {
            // In Access, & joins values as text and treats Null as an empty string. So (Owner &
            // '') = (? & '') also matches when both the column and the parameter are null, where a
            // plain "=" would never match a Null. Max picks the largest ID among the matching
            // rows.
            this.getIdCommand = new OdbcCommand("select max([ID]) from Contacts " +
                "where ((Owner & '') = (? & '') and (Folder & '') = (? & '') and (Name & '') = (? & ''))");
            this.Source.AddParameter(this.getIdCommand, "Owner", OdbcType.Int);
            this.Source.AddParameter(this.getIdCommand, "Folder", OdbcType.Int);
            this.Source.AddParameter(this.getIdCommand, "Name", OdbcType.NText);
        }

        /// <summary>
        /// Builds the full-row update. The SET order, the markers and the AddParameter calls must
        /// follow UpdateParameters, with ID last for the WHERE clause.
        /// </summary>
        private void createUpdateCommand()
        {
            this.updateCommand = new OdbcCommand("update Contacts set Name = ?, Owner = ?, " +
                "Folder = ?, Modified = ?, JobTitle = ?, Company = ?, WebPageAddress = ?, " +
                "IMAddress = ?, Private = ?, Categories = ?, FileAs = ?, FreeBusyAddress = ?, " +
                "Department = ?, Office = ?, ManagersName = ?, AssistantsName = ?, Profession = ?, " +
                "Spouse = ?, NetMeetingAlias = ?, NetMeetingServer = ?, Anniversary = ?, " +
                "Birthday = ?, Nickname = ?, MailingAddress = ?, User1 = ?, User2 = ?, " +
                "User3 = ?, User4 =?, DistList = ?, Title = ?, FirstName = ?, MiddleName = ?, " +
                "LastName = ?, Suffix = ?, MessageClass = ?, Contacts = ?, " +
                "OrgIDNo = ?, GovIDNo = ?, FlagCompleteTime = ?, FlagRequest = ?, FlagStatus = ?, " +
                "FlagDueBy = ?, FormDescription = ?, FormDescription2 = ? " +
                "where ([ID] = ? )");
            this.Source.AddParameter(this.updateCommand, "Name", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Owner", OdbcType.Int);
            this.Source.AddParameter(this.updateCommand, "Folder", OdbcType.Int);
            this.Source.AddParameter(this.updateCommand, "Modified", OdbcType.DateTime);
            this.Source.AddParameter(this.updateCommand, "JobTitle", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Company", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "WebPageAddress", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "IMAddress", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Private", OdbcType.Bit);
            this.Source.AddParameter(this.updateCommand, "Categories", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "FileAs", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "FreeBusyAddress", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Department", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Office", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "ManagersName", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "AssistantsName", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Profession", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Spouse", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "NetMeetingAlias", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "NetMeetingServer", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Anniversary", OdbcType.DateTime);
            this.Source.AddParameter(this.updateCommand, "Birthday", OdbcType.DateTime);
            this.Source.AddParameter(this.updateCommand, "Nickname", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "MailingAddress", OdbcType.Int);
            this.Source.AddParameter(this.updateCommand, "User1", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "User2", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "User3", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "User4", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "DistList", OdbcType.Bit);
            this.Source.AddParameter(this.updateCommand, "Title", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "FirstName", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "MiddleName", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "LastName", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "Suffix", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "MessageClass", OdbcType.NVarChar);
            this.Source.AddParameter(this.updateCommand, "Contacts", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "OrgIDNo", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "GovIDNo", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "FlagCompleteTime", OdbcType.DateTime);
            this.Source.AddParameter(this.updateCommand, "FlagRequest", OdbcType.NVarChar);
            this.Source.AddParameter(this.updateCommand, "FlagStatus", OdbcType.Int);
            this.Source.AddParameter(this.updateCommand, "FlagDueBy", OdbcType.DateTime);
            this.Source.AddParameter(this.updateCommand, "FormDescription", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "FormDescription2", OdbcType.NText);
            this.Source.AddParameter(this.updateCommand, "ID", OdbcType.Int);
        }

        /// <summary>
        /// Builds the single-row read. Its column list must keep the ContactField order that
        /// readContact depends on.
        /// </summary>
        private void createGetContactCommand()
        {
            this.getContactCommand = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, " +
                "					FreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, " +
                "					Anniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, " +
                "					Suffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 " +
                "					from Contacts where ([ID] = ?)");
            this.Source.AddParameter(this.getContactCommand, "ID", OdbcType.Int);
        }

        /// <summary>
        /// Same column list as the single-row read, filtered by folder instead of by ID.
        /// </summary>
        private void createGetContactsCommand()
        {
            this.getContactsCommand = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, " +
                "					FreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, " +
                "					Anniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, " +
                "					Suffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 " +
                "					from Contacts where (Folder = ?)");
            this.Source.AddParameter(this.getContactsCommand, "Folder", OdbcType.Int);
        }

        /// <summary>
        /// Same column list again, filtered by folder and by a strict lower bound on Modified.
        /// </summary>
        private void createGetModifiedItemsCommand()
        {
            this.getModifiedItemsCommand = new OdbcCommand("select Id, Name, Owner, Folder, Created, Modified, JobTitle, Company, WebPageAddress, IMAddress, Private, Categories, FileAs, " +
                "					FreeBusyAddress, Department, Office, ManagersName, AssistantsName, Profession, Spouse, NetMeetingAlias, NetMeetingServer, " +
                "					Anniversary, Birthday, Nickname, MailingAddress, User1, User2, User3, User4, DistList, Title, FirstName, MiddleName, LastName, " +
                "					Suffix, MessageClass, Contacts, OrgIDNo, GovIDNo, FlagDueBy, FlagCompleteTime, FlagRequest, FlagStatus, FormDescription, FormDescription2 " +
                "					from Contacts where (Folder = ? AND Modified > ?)");
            this.Source.AddParameter(this.getModifiedItemsCommand, "Folder", OdbcType.Int);
            this.Source.AddParameter(this.getModifiedItemsCommand, "Modified", OdbcType.DateTime);
        }

        /// <summary>
        /// Counts all contacts in one folder.
        /// </summary>
        private void createGetItemCountCommand()
        {
            this.getItemCountCommand = new OdbcCommand("select count(ID) from Contacts " +
                " where (Folder = ?)");
            this.Source.AddParameter(this.getItemCountCommand, "Folder", OdbcType.Int);
        }

        /// <summary>
        /// Counts contacts in one folder created at or after a given time. Folder is the first
        /// marker and Created the second.
        /// </summary>
        private void createGetItemCountDateCommand()
        {
            this.getItemCountDateCommand = new OdbcCommand("select count(ID) from Contacts " +
                " where (Folder = ? and Created >= ?)");
            this.Source.AddParameter(this.getItemCountDateCommand, "Folder", OdbcType.Int);
            this.Source.AddParameter(this.getItemCountDateCommand, "Created", OdbcType.DateTime);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Copies one reader row into the contact by ordinal. String columns and MailingAddress are
        /// assigned only when the column is non-null, so a reused object keeps its old value in
        /// that case. Owner, Folder, the date fields and FlagStatus are reset to null explicitly.
        /// </summary>
        private void readContact(OdbcDataReader reader, WgsContact contact)
        {
            // Id is read without a null check, so the Id column must never be null.
            contact.Id = reader.GetInt32((int)WgsAccessContactProvider.ContactField.Id);

            // A null Name leaves contact.Name as it was. A new contact keeps its default, while an
            // object reused through GetItem(id, contact) keeps its previous value.
            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Name))
            {
                contact.Name = reader.GetString((int)WgsAccessContactProvider.ContactField.Name);
            }

            // Nullable columns like this one are cleared to null when the database value is null,
            // so no previous value carries over.
            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Owner))
            {
                contact.Owner = reader.GetInt32((int)WgsAccessContactProvider.ContactField.Owner);
            }
            else
            {
                contact.Owner = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Folder))
            {
                contact.Folder = reader.GetInt32((int)WgsAccessContactProvider.ContactField.Folder);
            }
            else
            {
                contact.Folder = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Created))
            {
                contact.Created = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.Created);
            }
            else
            {
                contact.Created = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Modified))
            {
                contact.Modified = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.Modified);
            }
            else
            {
                contact.Modified = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.JobTitle))
            {
                contact.JobTitle = reader.GetString((int)WgsAccessContactProvider.ContactField.JobTitle);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Company))
            {
                contact.Company = reader.GetString((int)WgsAccessContactProvider.ContactField.Company);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.WebPageAddress))
            {
                contact.WebPageAddress = reader.GetString((int)WgsAccessContactProvider.ContactField.WebPageAddress);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.IMAddress))
            {
                contact.IMAddress = reader.GetString((int)WgsAccessContactProvider.ContactField.IMAddress);
            }

            // Read without a null check, so a null Private column would throw. The write paths
            // always bind a bool here.
            contact.Private = reader.GetBoolean((int)WgsAccessContactProvider.ContactField.Private);

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Categories))
            {
                contact.Categories = reader.GetString((int)WgsAccessContactProvider.ContactField.Categories);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FileAs))
            {
                contact.FileAs = reader.GetString((int)WgsAccessContactProvider.ContactField.FileAs);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FreeBusyAddress))
            {
                contact.FreeBusyAddress = reader.GetString((int)WgsAccessContactProvider.ContactField.FreeBusyAddress);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Department))
            {
                contact.Department = reader.GetString((int)WgsAccessContactProvider.ContactField.Department);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Office))
            {
                contact.Office = reader.GetString((int)WgsAccessContactProvider.ContactField.Office);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.ManagersName))
            {
                contact.ManagersName = reader.GetString((int)WgsAccessContactProvider.ContactField.ManagersName);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.AssistantsName))
            {
                contact.AssistantsName = reader.GetString((int)WgsAccessContactProvider.ContactField.AssistantsName);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Profession))
            {
                contact.Profession = reader.GetString((int)WgsAccessContactProvider.ContactField.Profession);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Spouse))
            {
                contact.Spouse = reader.GetString((int)WgsAccessContactProvider.ContactField.Spouse);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.NetMeetingAlias))
            {
                contact.NetMeetingAlias = reader.GetString((int)WgsAccessContactProvider.ContactField.NetMeetingAlias);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.NetMeetingServer))
            {
                contact.NetMeetingServer = reader.GetString((int)WgsAccessContactProvider.ContactField.NetMeetingServer);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Anniversary))
            {
                contact.Anniversary = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.Anniversary);
            }
            else
            {
                contact.Anniversary = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Birthday))
            {
                contact.Birthday = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.Birthday);
            }
            else
            {
                contact.Birthday = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Nickname))
            {
                contact.Nickname = reader.GetString((int)WgsAccessContactProvider.ContactField.Nickname);
            }

            // MailingAddress is bound as an int on write. A null column leaves the property
            // untouched rather than clearing it.
            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.MailingAddress))
            {
                contact.MailingAddress = reader.GetInt32((int)WgsAccessContactProvider.ContactField.MailingAddress);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.User1))
            {
                contact.User1 = reader.GetString((int)WgsAccessContactProvider.ContactField.User1);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.User2))
            {
                contact.User2 = reader.GetString((int)WgsAccessContactProvider.ContactField.User2);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.User3))
            {
                contact.User3 = reader.GetString((int)WgsAccessContactProvider.ContactField.User3);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.User4))
            {
                contact.User4 = reader.GetString((int)WgsAccessContactProvider.ContactField.User4);
            }

            // Like Private, DistList is read without a null check and written as a required bool.
            contact.DistributionList = reader.GetBoolean((int)WgsAccessContactProvider.ContactField.DistList);

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Title))
            {
                contact.Title = reader.GetString((int)WgsAccessContactProvider.ContactField.Title);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FirstName))
            {
                contact.FirstName = reader.GetString((int)WgsAccessContactProvider.ContactField.FirstName);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.MiddleName))
            {
                contact.MiddleName = reader.GetString((int)WgsAccessContactProvider.ContactField.MiddleName);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.LastName))
            {
                contact.LastName = reader.GetString((int)WgsAccessContactProvider.ContactField.LastName);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Suffix))
            {
                contact.Suffix = reader.GetString((int)WgsAccessContactProvider.ContactField.Suffix);
            }

            // Overwritten only when the column holds a value. Rows written by this class always
            // hold the literal set in Add and Update.
            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.MessageClass))
            {
                contact.MessageClass = reader.GetString((int)WgsAccessContactProvider.ContactField.MessageClass);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.Contacts))
            {
                contact.Contacts = reader.GetString((int)WgsAccessContactProvider.ContactField.Contacts);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.OrgIDNo))
            {
                contact.OrganizationId = reader.GetString((int)WgsAccessContactProvider.ContactField.OrgIDNo);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.GovIDNo))
            {
                contact.GovernmentId = reader.GetString((int)WgsAccessContactProvider.ContactField.GovIDNo);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FlagDueBy))
            {
                contact.FlagDueBy = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.FlagDueBy);
            }
            else
            {
                contact.FlagDueBy = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FlagCompleteTime))
            {
                contact.FlagCompleteTime = reader.GetDateTime((int)WgsAccessContactProvider.ContactField.FlagCompleteTime);
            }
            else
            {
                contact.FlagCompleteTime = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FlagRequest))
            {
                contact.FlagRequest = reader.GetString((int)WgsAccessContactProvider.ContactField.FlagRequest);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FlagStatus))
            {
                contact.FlagStatus = reader.GetInt32((int)WgsAccessContactProvider.ContactField.FlagStatus);
            }
            else
            {
                contact.FlagStatus = null;
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FormDescription))
            {
                contact.FormDescription = reader.GetString((int)WgsAccessContactProvider.ContactField.FormDescription);
            }

            if (!reader.IsDBNull((int)WgsAccessContactProvider.ContactField.FormDescription2))
            {
                contact.FormDescription2 = reader.GetString((int)WgsAccessContactProvider.ContactField.FormDescription2);
            }
        }

        /// <summary>
        /// Removes all addresses, e-mail addresses, recipients, notes and phone numbers owned by
        /// the contact ID. Each sub-provider's DeleteAll receives the owner table name "Contacts"
        /// so that rows of other owner types are kept.
        /// </summary>
        private void deleteContactRelatedRecords(int id)
        {
            this.addressProvider.Source = this.Source;
            this.addressProvider.DeleteAll(id, "Contacts");

            this.emailAddressProvider.Source = this.Source;
            this.emailAddressProvider.DeleteAll(id, "Contacts");

            this.recipientProvider.Source = this.Source;
            this.recipientProvider.DeleteAll(id, "Contacts");

            this.noteProvider.Source = this.Source;
            this.noteProvider.DeleteAll(id, "Contacts");

            this.phoneNumberProvider.Source = this.Source;
            this.phoneNumberProvider.DeleteAll(id, "Contacts");
        }

        /// <summary>
        /// Syncs the five child collections with the database. For each kind, items the collection
        /// lists as deleted are removed and that list is cleared; then every remaining item is
        /// stamped with this contact's ID and table and passed to the sub-provider's Update.
        /// contact.Id must already be set.
        /// </summary>
        private void updateContactRelatedRecords(WgsContact contact)
        {
            this.addressProvider.Source = this.Source;
            // The Source is handed over before any call, since the sub-providers are built without
            // one.
            foreach (WgsAddress address in contact.Addresses.DeletedItems)
            {
                this.addressProvider.Delete(address);
            }
            // Cleared only after the deletes succeed. If a delete throws, the pending list is kept
            // for a later attempt.
            contact.Addresses.ClearDeletedItems();
            foreach (WgsAddress address in contact.Addresses)
            {
                // The owner ID and table are stamped on every item, including items already
                // stored, so a child always points at this contact's current ID.
                address.OwnerId = contact.Id;
                address.OwnerTable = "Contacts";
                this.addressProvider.Update(address);
            }

            // Same delete-then-write sequence for e-mail addresses.
            this.emailAddressProvider.Source = this.Source;
            foreach (WgsEmailAddress email in contact.EmailAddresses.DeletedItems)
            {
                this.emailAddressProvider.Delete(email);
            }
            contact.EmailAddresses.ClearDeletedItems();
            foreach (WgsEmailAddress email in contact.EmailAddresses)
            {
                email.OwnerId = contact.Id;
                email.OwnerTable = "Contacts";
                this.emailAddressProvider.Update(email);
            }

            // Same delete-then-write sequence for recipients.
            this.recipientProvider.Source = this.Source;
            foreach (WgsRecipient recipient in contact.Recipients.DeletedItems)
            {
                this.recipientProvider.Delete(recipient);
            }
            contact.Recipients.ClearDeletedItems();
            foreach (WgsRecipient recipient in contact.Recipients)
            {
                recipient.OwnerId = contact.Id;
                recipient.OwnerTable = "Contacts";
                this.recipientProvider.Update(recipient);
            }

            // Same delete-then-write sequence for phone numbers.
            this.phoneNumberProvider.Source = this.Source;
            foreach (WgsPhoneNumber phoneNumber in contact.PhoneNumbers.DeletedItems)
            {
                this.phoneNumberProvider.Delete(phoneNumber);
            }
            contact.PhoneNumbers.ClearDeletedItems();
            foreach (WgsPhoneNumber phoneNumber in contact.PhoneNumbers)
            {
                phoneNumber.OwnerId = contact.Id;
                phoneNumber.OwnerTable = "Contacts";
                this.phoneNumberProvider.Update(phoneNumber);
            }

            // Notes are handled last, with the same delete-then-write sequence.
            this.noteProvider.Source = this.Source;
            foreach (WgsNote note in contact.Notes.DeletedItems)
            {
                this.noteProvider.Delete(note);
            }
            contact.Notes.ClearDeletedItems();
            foreach (WgsNote note in contact.Notes)
            {
                note.OwnerId = contact.Id;
                note.OwnerTable = "Contacts";
                this.noteProvider.Update(note);
            }
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the cached sub-provider to the same assembly. Its Source holds whatever this
        /// provider last assigned, or null before first use.
        /// </summary>
        internal WgsAccessAddressProvider AddressProvider
        {
            get { return this.addressProvider; }
        }

        /// <summary>
        /// Exposes the e-mail address sub-provider. Its Source is set only when this provider last
        /// used it.
        /// </summary>
        internal WgsAccessEmailAddressProvider EmailAddressProvider
        {
            get { return this.emailAddressProvider; }
        }

        /// <summary>
        /// Exposes the recipient sub-provider. Its Source is set only when this provider last used
        /// it.
        /// </summary>
        internal WgsAccessRecipientProvider RecipientProvider
        {
            get { return this.recipientProvider; }
        }

        /// <summary>
        /// Exposes the note sub-provider. Its Source is set only when this provider last used it.
        /// </summary>
        internal WgsAccessNoteProvider NoteProvider
        {
            get { return this.noteProvider; }
        }

        /// <summary>
        /// Exposes the phone number sub-provider. Its Source is set only when this provider last
        /// used it.
        /// </summary>
        internal WgsAccessPhoneNumberProvider PhoneNumberProvider
        {
            get { return this.phoneNumberProvider; }
        }
        #endregion
    }
}
