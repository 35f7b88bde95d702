using System;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Interface to a data provider for instances of <see cref="WgsFolder"/>. The members of <see cref="WgsTableProvider{T, C}"/> plus the overloads shown in this class collectively define a complete data provider for folders.
    /// </summary>
    public abstract class WgsFolderProvider : WgsTableProvider<WgsFolder, WgsFolderCollection>
    {
        /// <summary>
        /// Gets the ID of the first folder from the data source with the specified name, owner, parent, and flags. Returns 0 if no matches are found.
        /// </summary>
        public abstract int GetFolderId(string name, int owner, int parent, string folderType, bool systemFolder);

        /// <summary>
        /// Determines if the folder with the specified ID is a default folder.
        /// Returns true if the folder is a default folder.
        /// </summary>
        /// <remarks>
        /// A default folder is one with a fixed data type, such as Messages, Calendar, etc.
        /// </remarks>
        public abstract bool IsDefaultFolder(int id);

        /// <summary>
        /// Gets a collection of folders that are subfolders of the specified parent folder.
        /// </summary>
        public abstract WgsFolderCollection GetSubFolders(WgsFolder folder);

        /// <summary>
        /// Counterpart of the overload above that receives the collection from the caller instead
        /// of returning a new one. Whether existing entries are kept is up to each implementation.
        /// </summary>
        public abstract void GetSubFolders(WgsFolder folder, WgsFolderCollection subFolders);

        /// <summary>
        /// Gets a collection of folders from the specified table that are subfolders of the specified parent folder.
        /// </summary>
        public abstract WgsFolderCollection GetSubFolders(WgsFolder folder, string itemTableName);

        /// <summary>
        /// Same as the table-specific overload above, but takes the target collection from the
        /// caller rather than returning one.
        /// </summary>
        public abstract void GetSubFolders(WgsFolder folder, string itemTableName, WgsFolderCollection subFolders);

        /// <summary>
        /// Gets a collection of all root folders.
        /// </summary>
        public abstract WgsFolderCollection GetRootFolders(int ownerId);

        /// <summary>
        /// Caller-supplied collection form of GetRootFolders(int); no collection is returned.
        /// </summary>
        public abstract void GetRootFolders(int ownerId, WgsFolderCollection folders);

        /// <summary>
        /// Gets a collection of all root folders from the specified folder table.
        /// </summary>
        public abstract WgsFolderCollection GetRootFolders(int ownerId, string itemTableName);

        /// <summary>
        /// Caller-supplied collection form of the table-specific GetRootFolders overload.
        /// </summary>
        public abstract void GetRootFolders(int ownerId, string itemTableName, WgsFolderCollection folders);

        /// <summary>
        /// Gets all folders from the specified table.
        /// </summary>
        public abstract WgsFolderCollection GetItems(int ownerId, string itemTableName);

        /// <summary>
        /// Caller-supplied collection form of GetItems(int, string).
        /// </summary>
        public abstract void GetItems(int ownerId, string itemTableName, WgsFolderCollection folders);

        /// <summary>
        /// Sets the date and time stamp of the last update to items in the folder. This overrides the items in the folder to determine the last update date and time.
        /// </summary>
        public abstract void SetLastItemUpdate(int id, DateTime dateTime);

        /// <summary>
        /// Gets all folders shared by the specified user.
        /// </summary>
        public abstract WgsFolderCollection GetSharedFolders(int ownerId);

        /// <summary>
        /// Caller-supplied collection form of GetSharedFolders(int).
        /// </summary>
        public abstract void GetSharedFolders(int ownerId, WgsFolderCollection folders);


        /// <summary>
        /// Constructs an instance of this type.
        /// </summary>
        protected WgsFolderProvider()
        {
        }
    }
}
