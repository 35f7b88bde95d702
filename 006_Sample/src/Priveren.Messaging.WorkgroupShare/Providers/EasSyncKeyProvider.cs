namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class EasSyncKeyProvider : WgsProvider<EasSyncKey> {
        /// <summary>
        /// Passed by ref so an implementation may replace the caller's instance, not only fill its
        /// fields.
        /// </summary>
        public abstract void GetItem(ref EasSyncKey item);
        public abstract bool Exists(EasSyncKey item);

        /// <summary>
        /// Deletes all this type of object for a particular Device
        /// </summary>
        /// <param name="deviceId"></param>
        public abstract void DeleteAllKeys(int deviceId);
    }
}
