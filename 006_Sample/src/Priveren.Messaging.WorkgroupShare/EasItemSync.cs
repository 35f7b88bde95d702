/*
 * Links an item and a folder to a device, with a timestamp, email flags and a sync key.
 */
using System;
namespace Priveren.Messaging.WorkgroupShare {
    public class EasItemSync : WgsObject {
		public int DeviceId { get; set; }
		public Guid ItemId { get; set; }
		public Guid FolderId { get; set; }
		public DateTimeOffset TimeStamp { get; set; }
		public int EmailFlags { get; set; }
		public long SyncKey { get; set; }
    }
}
