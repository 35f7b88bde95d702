using System;
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class EasItemSyncProvider : WgsProvider<EasItemSync> {
        /// <summary>
        /// Reads are scoped to one device and folder; the delete overloads widen or narrow that
        /// scope.
        /// </summary>
        public abstract List<EasItemSync> GetItems(int deviceId, Guid folderId);

        /// <summary>
        /// Deletes all this type of object for a particular Device
        /// </summary>
        /// <param name="deviceId"></param>
        public abstract void DeleteFolderSyncInfo(int deviceId);

        /// <summary>
        /// Deletes all this type of object for a particular Device+FolderId combo
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="folderId"></param>
        public abstract void DeleteFolderSyncInfo(int deviceId, Guid folderId);
        
        /// <summary>
        /// Deletes all this type of object for a particular Device+FolderId combo after a certain point in time
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="folderId"></param>
        public abstract void DeleteFolderSyncInfoAfterSyncKey(int deviceId, Guid folderId, long syncKey);
    }
}
