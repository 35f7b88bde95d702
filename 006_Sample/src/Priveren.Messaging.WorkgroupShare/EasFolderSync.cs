/*
 * Records one folder for a device: its ID, its parent folder's ID and its name.
 */
using System;

namespace Priveren.Messaging.WorkgroupShare {
    public class EasFolderSync : WgsObject {
        public int DeviceId { get; set; }
        public Guid ItemUid { get; set; }
        public Guid ParentUid { get; set; }
        public string FolderName { get; set; }
    }
}
