namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a collection of attachment objects.
    /// </summary>
    public class WgsAttachmentCollection : WgsListWithDeletedCache<WgsAttachment>
    {        
        /// <summary>
        /// This collection has only a parameterless constructor, unlike the other Wgs collections.
        /// </summary>
        public WgsAttachmentCollection()
        {
        }        
    }
}
