using System;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Base contract for group storage. Every member is abstract, so a concrete provider must
    /// supply all of them. Groups are fetched by Id or all at once, either into a new collection or
    /// into an empty one the caller supplies. GroupExists checks by name rather than Id.
    /// UpdateGroup is documented to add a group whose Id is zero, so implementations must not
    /// reject a zero Id there.
    /// </summary>
    public abstract class WgsGroupProvider : WgsProvider
    {
        /// <summary>
        /// Fetches a group by its identifier.
        /// </summary>
        /// <param name="id">The Id of the group you are looking for.</param>
        /// <returns>
        /// A WgsGroup object that matches the identifier passed in.
        /// </returns>
        public abstract WgsGroup GetItem(Int32 id);

        /// <summary>
        /// Fetches a list of groups.
        /// </summary>
        /// <returns>
        /// A WgsGroup collection.
        /// </returns>
        public abstract WgsGroupCollection GetItems();

        /// <summary>
        /// Fetches a list of groups.
        /// </summary>
        /// <param name="groups">An empty WgsGroup collection to fill with group data.</param>
        public abstract void GetItems(WgsGroupCollection groups);

        /// <summary>
        /// Adds a group.
        /// </summary>
        /// <param name="group">The group to add.</param>
        /// <returns>The Id of the group as added by the provider.</returns>
        [CLSCompliant(false)]
        public abstract Int32 AddGroup(WgsGroup group);

        /// <summary>
        /// Updates the information associated with a group.
        /// </summary>
        /// <param name="group">The group to update.  If the object does
        /// not have a non-zero identifier then the group is simply added.</param>
        public abstract void UpdateGroup(WgsGroup group);

        /// <summary>
        /// Determines if a group exists.
        /// </summary>
        /// <param name="name">The name of the group to check.</param>
        /// <returns>True if the group exists, false otherwise.</returns>
        public abstract Boolean GroupExists(String name);

        /// <summary>
        /// Removes a group by its identifier.
        /// </summary>
        /// <param name="id">The Id of the group to delete.</param>
        [CLSCompliant(false)]
        public abstract void DeleteGroup(Int32 id);

        /// <summary>
        /// Removes a group.
        /// </summary>
        /// <param name="group">The group to delete.</param>
        public abstract void DeleteGroup(WgsGroup group);
    }
}
