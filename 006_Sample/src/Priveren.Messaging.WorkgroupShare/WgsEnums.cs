namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Indicates the level of access granted to a folder when it is shared.
    /// </summary>
    public enum WgsFolderAccessLevel
    {
        /// <summary>
        /// The user/group cannot access the folder at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// The user/group can read entries in the folder.
        /// </summary>
        Read = 1,

        /// <summary>
        /// the user/group can read and create new entries in the folder.
        /// </summary>
        ReadCreate = 2,

        /// <summary>
        /// The user/group can read, create, and edit existing entries in the folder.
        /// </summary>
        ReadCreateEdit = 3,

        /// <summary>
        /// The user/group can take all of the actions in <see cref="WgsFolderAccessLevel.ReadCreateEdit"/>,
        /// plus delete existing entries in the folder.
        /// </summary>
        ReadCreateEditDelete = 4
    }

    /// <summary>
    /// Represents the end type of <see cref="WgsRecurrence"/>.
    /// </summary>
    public enum WgsRecurrenceEndType
    {
        /// <summary>
        /// The recurrence never ends.
        /// </summary>
        NoEnd = 0,

        /// <summary>
        /// The recurrence ends after a predetermined number of occurrences.
        /// </summary>
        AfterNumberOfOccurrences = 1,

        /// <summary>
        /// The recurrence ends on a predetermined date.
        /// </summary>
        OnDate = 2
    }

    /// <summary>
    /// Represents the importance of a message.
    /// </summary>
    public enum WgsImportance
    {
        /// <summary>
        /// The message has low importance.
        /// </summary>
        Low = 0,

        /// <summary>
        /// The message has normal importance.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// the message has high importance.
        /// </summary>
        High = 2
    }

    /// <summary>
    /// Represents the type of recipient.
    /// </summary>
    public enum WgsShareRecipientType
    {
        /// <summary>
        /// The recipient is a group.
        /// </summary>
        Group = 0,

        /// <summary>
        /// The recipient is a user.
        /// </summary>
        User = 1
    }

    /// <summary>
    /// Represents the type of share. 
    /// </summary>
    public enum WgsShareType
    {
        /// <summary>
        /// The object is being shared by a group.
        /// </summary>
        Group = 0,

        /// <summary>
        /// The object is being shared by a user.
        /// </summary>
        User = 1,

        /// <summary>
        /// The object is being shared by a folder.
        /// </summary>
        Folder = 2
    }
}
