namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Identifies the Eas cache item.
    /// </summary>
    public enum EasCacheItemType
    {
        /// <summary>
        /// Identifies as the Ping heartBeat interval.
        /// </summary>
        Ping_HeartBeatInterval = 1,

        /// <summary>
        /// Identifies as the Supported header.
        /// </summary>
        Supported = 2,

        /// <summary>
        /// Identifies as the Sync command.
        /// </summary>
        SyncCommand = 3,

        /// <summary>
        /// Identifies as the Sync options.
        /// </summary>
        SyncCommandOptions = 4,

        /// <summary>
        /// Identifies as the Ping Folders sync key.
        /// </summary>
        Ping_Folders = 5,

        /// <summary>
        /// Identifies as the FolderSync sync key.
        /// </summary>
        FolderSync = 6
    }
}
