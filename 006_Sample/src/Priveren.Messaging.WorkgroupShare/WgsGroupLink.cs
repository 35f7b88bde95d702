using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a user membership relationship under the Priveren Collaboration Suite framework.
    /// </summary>
    public class WgsGroupLink : WgsObject
    {
        /// <summary>
        /// Both ids are nullable, so a link can exist with either side unset. Nothing here checks
        /// that the group or user exists.
        /// </summary>
        private int? groupId;
        private int? userId;
        private string adGuid;

        /// <summary>
        /// ID of the group (WgsGroup) to which the WgsUser is being declared a member.
        /// </summary>
        public int? GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }

        /// <summary>
        /// ID of the user (WgsUser) who is being declared a member of the WgsGroup.
        /// </summary>
        public int? UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// Guid of the members being linked.
        /// </summary>
        public string ADGuid
        {
            // Held as a string, with no format check.
            get { return adGuid; }
            set { adGuid = value; }
        }
    }
}
