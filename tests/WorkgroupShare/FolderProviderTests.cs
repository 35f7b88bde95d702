/*
 * Tests the folder provider on both the Sql and the Access source. Each test points the folders
 * field at a fresh database and adds folders through Add, which by default makes a root folder for
 * owner 1. AddTree builds a small tree with two owners and three item types. The tests cover
 * rename and move, root and subfolder listings with and without an item-type filter, the
 * default-folder rule, the LastItemUpdate stamp, and recursive delete.
 */
using System;
using System.Linq;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;
using Xunit;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    public class FolderProviderTests : WgsDatabaseTest
    {
        private WgsFolderProvider folders;

        /// <summary>
        /// Parent 0 marks a root folder. Add sets folder.Id, which the callers use as a parent or
        /// lookup key.
        /// </summary>
        private WgsFolder Add(string name, string type, int parent = 0, int owner = 1)
        {
            var folder = new WgsFolder { Name = name, FolderType = type, Parent = parent, Owner = owner };
            this.folders.Add(folder);
            return folder;
        }

        /// <summary>
        /// Owner 1: root folders Contacts (holding Friends and the Tasks folder Calls), Tasks and the Messages folder
        /// Inbox; owner 2: Mine. Returns Contacts.
        /// </summary>
        private WgsFolder AddTree(Type sourceType)
        {
            this.folders = Open(sourceType).GetProvider<WgsFolderProvider>();
            WgsFolder contacts = Add("Contacts", "Contacts");
            Add("Tasks", "Tasks");
            Add("Inbox", "Messages");
            Add("Friends", "Contacts", contacts.Id);
            Add("Calls", "Tasks", contacts.Id);
            Add("Mine", "Contacts", 0, 2);
            return contacts;
        }

        private static string[] Names(WgsFolderCollection collection)
        {
            // The names are sorted so the assertions do not depend on the order a query returns.
            return collection.Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedFolderIsReadBackById(Type sourceType)
        {
            this.folders = Open(sourceType).GetProvider<WgsFolderProvider>();

            int id = Add("Friends", "Contacts").Id;

            WgsFolder read = this.folders.GetItem(id);
            Assert.Equal("Friends", read.Name);
            Assert.Equal("Contacts", read.FolderType);
            // Owner 1 comes from Add's default.
            Assert.Equal(1, read.Owner);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateRenamesAndMovesTheFolder(Type sourceType)
        {
            this.folders = Open(sourceType).GetProvider<WgsFolderProvider>();
            WgsFolder parent = Add("Work", "Contacts");
            WgsFolder folder = Add("Friends", "Contacts");

            folder.Name = "Clients";
            // Moving a folder means setting Parent. GetSubFolders on the new parent then lists it.
            folder.Parent = parent.Id;
            this.folders.Update(folder);

            Assert.Equal("Clients", this.folders.GetItem(folder.Id).Name);
            Assert.Equal(new[] { "Clients" }, Names(this.folders.GetSubFolders(parent)));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void RootAndSubFoldersFollowTheParentAndSkipOtherItemTables(Type sourceType)
        {
            WgsFolder contacts = AddTree(sourceType);

            // Inbox (a Messages folder) and Mine (owner 2) are both missing, so unfiltered lists
            // leave out Messages folders and other owners' folders.
            Assert.Equal(new[] { "Contacts", "Tasks" }, Names(this.folders.GetRootFolders(1)));
            Assert.Equal(new[] { "Calls", "Friends" }, Names(this.folders.GetSubFolders(contacts)));
            // GetItems lists every owner-1 folder at any depth, still without Inbox.
            Assert.Equal(new[] { "Calls", "Contacts", "Friends", "Tasks" }, Names(this.folders.GetItems(1)));
            // SubfolderCount counts Friends and Calls, regardless of their item types.
            Assert.Equal(2, this.folders.GetItem(contacts.Id).SubfolderCount);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ItemTableFiltersTheFolderLists(Type sourceType)
        {
            WgsFolder contacts = AddTree(sourceType);

            // With a filter only that item type is listed, and Inbox now appears under "Messages".
            Assert.Equal(new[] { "Contacts", "Friends" }, Names(this.folders.GetItems(1, "Contacts")));
            Assert.Equal(new[] { "Inbox" }, Names(this.folders.GetItems(1, "Messages")));
            Assert.Equal(new[] { "Tasks" }, Names(this.folders.GetRootFolders(1, "Tasks")));
            // The type filter also applies to subfolders: only Calls is a Tasks folder under
            // Contacts.
            Assert.Equal(new[] { "Calls" }, Names(this.folders.GetSubFolders(contacts, "Tasks")));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void FirstFolderOfATypeBecomesTheDefaultFolder(Type sourceType)
        {
            this.folders = Open(sourceType).GetProvider<WgsFolderProvider>();

            WgsFolder first = Add("Contacts", "Contacts");
            WgsFolder second = Add("Friends", "Contacts");

            // The first Contacts folder for owner 1 becomes the default. The second one does not.
            Assert.True(this.folders.IsDefaultFolder(first.Id));
            Assert.False(this.folders.IsDefaultFolder(second.Id));
            // When the last argument is true, only the default folder matches. That is why Friends
            // gives 0 at 658 but is found by name with false at 657.
            Assert.Equal(first.Id, this.folders.GetFolderId("Contacts", 1, 0, "Contacts", true));
            Assert.Equal(second.Id, this.folders.GetFolderId("Friends", 1, 0, "Contacts", false));
            Assert.Equal(0, this.folders.GetFolderId("Friends", 1, 0, "Contacts", true));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void SetLastItemUpdateIsReadBack(Type sourceType)
        {
            this.folders = Open(sourceType).GetProvider<WgsFolderProvider>();
            int id = Add("Contacts", "Contacts").Id;
            // The stamp carries 890 milliseconds. The equality check passes only if the store
            // keeps milliseconds.
            var stamp = new DateTime(2021, 3, 4, 5, 6, 7, 890);

            this.folders.SetLastItemUpdate(id, stamp);

            Assert.Equal(stamp, this.folders.GetItem(id).LastItemUpdate);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteRemovesSubFoldersAndTheirItems(Type sourceType)
        {
            WgsProviderSource source = Open(sourceType);
            this.folders = source.GetProvider<WgsFolderProvider>();
            var contacts = source.GetProvider<WgsContactProvider>();
            var noteItems = source.GetProvider<WgsNoteItemProvider>();
            WgsFolder top = Add("Contacts", "Contacts");
            WgsFolder sub = Add("Friends", "Contacts", top.Id);
            // A NoteItems folder under the top folder shows that Delete reaches items kept in
            // other item tables too.
            WgsFolder notesFolder = Add("Notes", "NoteItems", top.Id);
            var inTop = new WgsContact { Name = "Ann", Owner = 1, Folder = top.Id };
            var inSub = new WgsContact { Name = "Bob", Owner = 1, Folder = sub.Id };
            var inNotes = new WgsNoteItem { Name = "Call Bob", OwnerId = 1, Folder = notesFolder.Id };
            contacts.Add(inTop);
            contacts.Add(inSub);
            noteItems.Add(inNotes);

            // Deleting the top folder removes every folder beneath it and the contacts and note
            // items inside them.
            this.folders.Delete(top.Id);

            Assert.False(this.folders.Exists(top.Id));
            Assert.False(this.folders.Exists(sub.Id));
            Assert.False(this.folders.Exists(notesFolder.Id));
            Assert.False(contacts.Exists(inTop.Id));
            Assert.False(contacts.Exists(inSub.Id));
            Assert.False(noteItems.Exists(inNotes.Id));
        }
    }
}
