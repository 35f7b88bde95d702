using System;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents information about a user.
    /// </summary>
    public class WgsUser : WgsObject
    {
        #region Fields
        // Common fields
        int? wmUserId;
        String name;
        String email;
        String loginName;
        #endregion

        /// <summary>
        /// Gets or sets the Workgroup Manager ID of this user.  This corresponds to
        /// the WGS_WMUserID field of the WGSUser table in the database.
        /// </summary>
        public Int32? WMUserID
        {
            // Null means no Workgroup Manager ID is recorded. This is not the same as an ID of 0.
            get { return this.wmUserId; }
            set { this.wmUserId = value; }
        }

        /// <summary>
        /// Gets or sets the name of this user.
        /// </summary>
        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the email address of this user.
        /// </summary>
        public String Email
        {
            get { return this.email; }
            set { this.email = value; }
        }

        /// <summary>
        /// Gets or sets the login name of this user.
        /// </summary>
        public String LoginName
        {
            // LoginName, Name and Email are stored separately and independently, and none of them
            // is checked for format or uniqueness here.
            get { return this.loginName; }
            set { this.loginName = value; }
        }

        /// <summary>
        /// Gets or sets the logon password of this user. 
        /// </summary>
        /// <remarks> This property
        /// will never be set when using the data access providers (it will return an empty string);
        /// this is for security reasons.  However, it is present here and among the properties
        /// that the providers can alter; hence, passwords can be created and edited by unmerged
        /// systems using the WGS data access tools.</remarks>
        public String Password
        {
            // Unlike the other members, this has no backing field and no checks. Per the remarks,
            // reads through the providers leave it empty, so an empty value does not reflect the
            // stored password.
            get; set;
        }
    }
}
