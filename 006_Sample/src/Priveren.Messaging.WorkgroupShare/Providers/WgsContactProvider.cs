/*
 * Declares an abstract contact table provider with get, add, update and delete operations for
 * contact image data, each keyed by an owner id.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
    public abstract class WgsContactProvider : WgsTableProvider<WgsContact, WgsContactCollection>
    {
        /// <summary>
        /// Image data is passed as a string in both directions; each concrete subclass chooses how
        /// it is encoded and stored.
        /// </summary>
        public abstract string GetContactImageData(int ownerId);
        public abstract void UpdateContactImageData(int ownerId, string imageData);
        public abstract void AddContactImageData(int ownerId, string imageData);
        public abstract void DeleteContactImageData(int ownerId);
    }
}
