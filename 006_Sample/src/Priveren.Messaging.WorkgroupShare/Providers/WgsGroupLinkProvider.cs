using System;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Base contract for group link storage. Every member is abstract, so a concrete provider must
    /// implement all of them. Links are read either singly by link Id or as the whole set for one
    /// group Id. Callers can get a new collection from GetItems, or pass in an empty one for it to
    /// fill. Deletion works by Id, by object, or for every link of a group at once.
    /// </summary>
    public abstract class WgsGroupLinkProvider : WgsProvider
    {
        /// <summary>
        /// Fetch a group link by its identifier.
        /// </summary>
        /// <param name="id">The Id of the link you are looking for.</param>
        /// <returns>
        /// A WgsGroupLink object that matches the identifier passed in.
        /// </returns>
        public abstract WgsGroupLink GetItem(Int32 id);

        /// <summary>
        /// Fetches a list of group links, for the group with the Id passed in.
        /// </summary>
        /// <param name="groupId">The Id of the group whose links will be fetched</param>
        /// <returns>
        /// A WgsGroupLink collection.
        /// </returns>
        public abstract WgsGroupLinkCollection GetItems(Int32 groupId);

        /// <summary>
        /// Fetches a list of group links, for the group with the Id passed in.
        /// </summary>
        /// <param name="groupId">The Id of the group whose links will be fetched</param>
        /// <param name="groupLinks">An empty WgsGroupLink collection to fill with group link data.</param>
        public abstract void GetItems(Int32 groupId, WgsGroupLinkCollection groupLinks);

        /// <summary>
        /// Adds a group link.
        /// </summary>
        /// <param name="groupLink">The group link to add.</param>
        /// <returns>
        /// The Id of the group link as added by the provider.
        /// </returns>
        [CLSCompliant(false)]
        public abstract Int32 AddGroupLink(WgsGroupLink groupLink);

        /// <summary>
        /// Updates the information associated with a group link.
        /// </summary>
        /// <param name="groupLink">The group link to update.</param>
        public abstract void UpdateGroupLink(WgsGroupLink groupLink);

        /// <summary>
        /// Removes a group link by its identifier.
        /// </summary>
        /// <param name="id">The Id of the group link to delete.</param>
        [CLSCompliant(false)]
        public abstract void DeleteGroupLink(Int32 id);

        /// <summary>
        /// Removes a group link.
        /// </summary>
        /// <param name="groupLink">The group link to delete.</param>
        public abstract void DeleteGroupLink(WgsGroupLink groupLink);

        /// <summary>
        /// Removes all links for a group.
        /// </summary>
        /// <param name="groupId">Id of the group to delete links.</param>
        [CLSCompliant(false)]
        public abstract void DeleteAllGroupLinks(Int32 groupId);
    }
}
