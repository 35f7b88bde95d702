/*
 * Holds one cached text value for a device, looked up by device, item type and folder.
 */
using System;

namespace Priveren.Messaging.WorkgroupShare
{
    public class EasCacheItem : WgsObject
    {
        public int DeviceId { get; set; }
        public EasCacheItemType ItemType { get; set; }
        public Guid FolderId { get; set; }
        public string Value { get; set; }
    }
}
