/*
 * Pairs a device and an item with a current and a previous sync key value.
 */
using System;

namespace Priveren.Messaging.WorkgroupShare {
    public class EasSyncKey : WgsObject {
        public int DeviceId { get; set; } 
        public Guid ItemId { get; set; }
        public long SyncKey { get; set; }
        public long PreviousSyncKey { get; set; }
    }
}
