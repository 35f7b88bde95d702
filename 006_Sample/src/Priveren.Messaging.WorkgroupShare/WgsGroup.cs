using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a user group under the Priveren Collaboration Suite framework.
    /// </summary>
    public class WgsGroup : WgsObject
    {
        /// <summary>
        /// Nullable fields keep a value never set apart from zero or a minimum date.
        /// </summary>
        private string name;
        private int?  wmGroupId;
        private string adGuid;
        private string sid;
        private DateTime? created;
        private DateTime? modified;

        /// <summary>
        /// Name of the group.  Maximum recommended length is 250 characters.
        /// </summary>
        public string Name
        {
            // The recommended 250-character limit is not enforced by this setter.
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// ID to the Priveren user management framework object.
        /// </summary>
        public int? WMGroupId
        {
            get { return wmGroupId; }
            set { wmGroupId = value; }
        }

        /// <summary>
        /// Active Directory unique id for the group (for use with Workgroup Share's directory sync features).
        /// </summary>
        public string ADGuid
        {
            // ADGuid and SID are stored as text with no format check. Any string, including an
            // empty one, is accepted.
            get { return adGuid; }
            set { adGuid = value; }
        }

        /// <summary>
        /// Security identifier attached to the Windows security principal tied to the given group (Windows Server 2000 of higher).
        /// </summary>
        public string SID
        {
            get { return sid; }
            set { sid = value; }
        }

        /// <summary>
        /// Time the group was created.
        /// </summary>
        public DateTime? Created
        {
            get { return created; }
            set { created = value; }
        }

        /// <summary>
        /// Time that the group was last modified.
        /// </summary>
        public DateTime? Modified
        {
            get { return modified; }
            set { modified = value; }
        }
    }
}
