namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents an individual access control list item for a given object.
    /// </summary>
    public class WgsAccessControlItem : WgsObject
    {
        /// <summary>
        /// Every field is nullable, so a value never set stays apart from zero. ShareRecipientType
        /// and ShareType give the record type that ShareRecipient and Share point to.
        /// </summary>
        private int? shareRecipientType;
        private int? shareRecipient;
        private int? shareType;
        private int? share;
        /// <summary>
        /// Held as a raw int, with no range enforced here.
        /// </summary>
        private int? accessLevel;
        /// <summary>
        /// The record type of the ShareRecipient field (most likely type WgsUser or WgsGroup).
        /// </summary>
        public int? ShareRecipientType
        {
            get { return shareRecipientType; }
            set { shareRecipientType = value; }
        }

        /// <summary>
        /// The ID of a user or group record (the target of this access control item)
        /// </summary>
        public int? ShareRecipient
        {
            get { return shareRecipient; }
            set { shareRecipient = value; }
        }

        /// <summary>
        /// The record type of the Share field.
        /// </summary>
        public int? ShareType
        {
            get { return shareType; }
            set { shareType = value; }
        }

        /// <summary>
        /// The ID of the shared record.
        /// </summary>
        public int? Share
        {
            get { return share; }
            set { share = value; }
        }

        /// <summary>
        /// The access level granted by this access control item.
        /// </summary>
        public int? AccessLevel
        {
            get { return accessLevel; }
            set { accessLevel = value; }
        }
    }
}
