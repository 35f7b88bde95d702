using System;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Contract for user stores. The two GetItem overloads are chosen by argument type: a string
    /// looks up by login name, an int by id.
    /// </summary>
    public abstract class WgsUserProvider : WgsProvider
    {
        /// <summary>
        /// Fetches a user by login name.
        /// </summary>
        /// <param name="loginName">The login name of the user you are looking for.</param>
        /// <returns>
        /// The matching WgsUser object, or null if there is none.
        /// </returns>
        public abstract WgsUser GetItem(String loginName);

        /// <summary>
        /// Fetches a user by its identifier.
        /// </summary>
        /// <param name="id">The Id of the user you are looking for.</param>
        /// <returns>
        /// The matching WgsUser object, or null if there is none.
        /// </returns>
        public abstract WgsUser GetItem(Int32 id);

        /// <summary>
        /// Fetches all users.
        /// </summary>
        /// <returns>
        /// A WgsUser collection.
        /// </returns>
        public abstract WgsUserCollection GetItems();

        /// <summary>
        /// Adds a user.
        /// </summary>
        /// <param name="user">The user to add.</param>
        /// <returns>The Id of the user as added by the provider.</returns>
        public abstract Int32 AddUser(WgsUser user);

        /// <summary>
        /// Updates the name, login name and, when set, the password of a user.
        /// </summary>
        /// <param name="user">The user to update.</param>
        public abstract void UpdateUser(WgsUser user);
    }
}
