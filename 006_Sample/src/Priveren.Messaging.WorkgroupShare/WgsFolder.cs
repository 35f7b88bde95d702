using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a work group share folder.
    /// </summary>
    public class WgsFolder : WgsObject
    {
        /// <summary>
        /// Nullable fields keep a value never set apart from zero. The bool flags default to false.
        /// </summary>
        private string name;
        private int? parent;
        private int? owner;
        /// <summary>
        /// A free string with no fixed list. WgsAppointmentsFolder below sets "Appointments", the
        /// same owner name the note lookup uses.
        /// </summary>
        private string folderType;
        private bool systemFolder;
        public bool inheritParentAccess;
        private DateTime? created;
        private DateTime? modified;
        private short? specialType;
        private DateTime? lastItemUpdate;
        private bool syncFolder;
        private short? rule;
        private int? moveToPublic;
        private int? minutes;
        private int? validity;
        private bool subscribed;
        private bool noSelect;

        /// <summary>
        /// Name of the work group share folder.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Work group share container parent id.
        /// </summary>
        public int? Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// User id of the given folder's owner.
        /// </summary>
        public int? Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// String type identifier (e.g. Contacts, Appointments, Messages).
        /// </summary>
        public string FolderType
        {
            get { return folderType; }
            set { folderType = value; }
        }

        /// <summary>
            /// If set to true, folder is a system-critical folder.
            /// </summary>
            /// <remarks>System-critical folders cannot be deleted.</remarks>
            public bool SystemFolder
            {
                // Only a flag. This class does not block deletion itself.
                get { return systemFolder; }
                set { systemFolder = value; }
            }

            /// <summary>
            /// If set to true, folder will inherit the access permissions of its parent folder.
            /// </summary>
            public bool InheritParentAccess
            {
                // Only stores the flag. Nothing in this class resolves the parent folder's
                // permissions.
                get { return inheritParentAccess; }
                set { inheritParentAccess = value; }
            }

        /// <summary>
        /// Date the given folder was created.
        /// </summary>
        public DateTime? Created
        {
            get { return created; }
            set { created = value; }
        }

        /// <summary>
        /// Date the given folder was last modified.
        /// </summary>
        public DateTime? Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Special flag constant. Unknown purpose, leave at default.
        /// </summary>
        public short? SpecialType
        {
            get { return specialType; }
            set { specialType = value; }
        }

        /// <summary>
        /// Time that the specific folder experienced an update.
        /// </summary>
        public DateTime? LastItemUpdate
        {
            get { return lastItemUpdate; }
            set { lastItemUpdate = value; }
        }

        /// <summary>
        /// Syncronization flag. Unknown purpose, leave at default.
        /// </summary>
        public bool SyncFolder
        {
            get { return syncFolder; }
            set { syncFolder = value; }
        }

        /// <summary>
        /// Unknown purpose, leave at default.
        /// </summary>
        public short? Rule
        {
            get { return rule; }
            set { rule = value; }
        }

        /// <summary>
        /// Unknown purpose, leave at default.
        /// </summary>
        public int? MoveToPublicFolder
        {
            get { return moveToPublic; }
            set { moveToPublic = value; }
        }

        /// <summary>
        /// Unknown purpose, leave at default.
        /// </summary>
        public int? Minutes
        {
            get { return minutes; }
            set { minutes = value; }
        }

        /// <summary>
        /// Unknown purpose, leave at default.
        /// </summary>
        public int? Validity
        {
            get { return validity; }
            set { validity = value; }
        }

        /// <summary>
        /// Unknown purpose, leave at default.
        /// </summary>
        public bool Subscribed
        {
            get { return subscribed; }
            set { subscribed = value; }
        }

        /// <summary>
        /// If true, folder will not appear on client machines.
        /// </summary>
        public bool NoSelect
        {
            get { return noSelect; }
            set { noSelect = value; }
        }

        /// <summary>
        /// Access level for the given folder.
        /// </summary>
        public WgsFolderAccessLevel AccessLevel
        {
            // Not backed by a field above, so it holds the enum's zero value until set.
            get;
            set;
        }

        /// <summary>
        /// Name of the owner of the given folder.
        /// </summary>
        public string OwnerName
        {
            // Kept apart from Owner, and nothing here keeps the two in step.
            get;
            set;
        }

        /// <summary>
        /// Number of subfolders attached to the given folder.
        /// </summary>
        public int SubfolderCount
        {
            // The setter is protected internal, so only this assembly or a derived class can set
            // the count. Other callers can only read it, and it defaults to 0.
            get;
            protected internal set;
        }
    }

    /// <summary>
    /// Represents a folder for appointments under the Priveren Collaboration Suite framework.
    /// </summary>
    public class WgsAppointmentsFolder : WgsFolder
    {
        /// <summary>
        /// Only the type name is fixed. Every other field keeps its default.
        /// </summary>
        public WgsAppointmentsFolder()
        {
            // Set through the property, so a caller can still change FolderType afterwards.
            FolderType = "Appointments";
        }
    }
}
