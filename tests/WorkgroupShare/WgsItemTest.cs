using System;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    /// <summary>
    /// Base of tests of the item providers (tasks, journal, note items): items live in a folder owned by a user.
    /// </summary>
    public abstract class WgsItemTest : WgsDatabaseTest
    {
        /// <summary>
        /// OpenFolder sets this. It stays null until a test calls OpenFolder.
        /// </summary>
        protected WgsProviderSource Source;

        /// <summary>
        /// The folder of the items under test, owned by user "ann".
        /// </summary>
        protected WgsFolder Folder;

        /// <summary>
        /// Opens a source of the given type and adds the folder of the items under test.
        /// </summary>
        protected void OpenFolder(Type sourceType, string folderType)
        {
            this.Source = Open(sourceType);
            this.Folder = AddFolder(folderType, "ann");
        }

        /// <summary>
        /// Adds a user of the given login and a root folder of his, through their providers.
        /// </summary>
        protected WgsFolder AddFolder(string folderType, string login)
        {
            // Every call adds a new user, and the folder is owned by that user's id.
            int owner = this.Source.GetProvider<WgsUserProvider>().AddUser(new WgsUser { Name = login, LoginName = login, Email = login + "@example.com" });
            // A Parent of 0 makes this a root folder.
            var folder = new WgsFolder { Name = folderType, FolderType = folderType, Owner = owner, Parent = 0 };
            // The tests pass this object's Id on as the items' folder, so Add must set it.
            this.Source.GetProvider<WgsFolderProvider>().Add(folder);
            return folder;
        }

        /// <summary>
        /// Reads the notes (sub-items) stored for a record of the given table.
        /// </summary>
        protected WgsNoteCollection NotesOf(int ownerId, string ownerTable)
        {
            // The table name separates owners that share an id across different tables.
            return this.Source.GetProvider<WgsNoteProvider>().GetItems(ownerId, ownerTable);
        }
    }
}
