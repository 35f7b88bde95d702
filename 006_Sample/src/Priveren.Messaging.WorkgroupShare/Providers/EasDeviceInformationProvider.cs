/*
 * Abstract provider that adds lookups of device information by a device id with an owner number,
 * and of all items for one owner.
 */
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class EasDeviceInformationProvider : WgsProvider<EasDeviceInformation> {
        public abstract EasDeviceInformation GetItem(string deviceId, int owner);
        public abstract List<EasDeviceInformation> GetItems(int owner);
    }
}
