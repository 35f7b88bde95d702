/*
 * Base for EasCacheItem stores that address entries by device, cache item type and folder rather
 * than by one row ID. The inherited ID-based read, existence and delete members throw
 * NotImplementedException, so callers must use the three-part overloads or GetAll.
 */
using System;
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class EasCacheItemProvider : WgsProvider<EasCacheItem> {
        public override void Delete(int id) {
            throw new NotImplementedException();
        }

        public override bool Exists(int id) {
            throw new NotImplementedException();
        }

        public override EasCacheItem GetItem(int id) {
            throw new NotImplementedException();
        }

        public override void GetItem(int id, EasCacheItem item) {
            throw new NotImplementedException();
        }

        public abstract EasCacheItem GetItem(int deviceId, EasCacheItemType type, Guid folderId);

        public abstract List<EasCacheItem> GetAll(int deviceId);

        public abstract bool Exists(int deviceId, EasCacheItemType type, Guid folderId);
    }
}
