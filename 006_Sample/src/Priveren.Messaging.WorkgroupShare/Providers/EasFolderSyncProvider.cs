/*
 * Base for EasFolderSync stores, adding a per-device lookup of all records.
 */
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
	public abstract class EasFolderSyncProvider : WgsProvider<EasFolderSync> {
		public abstract List<EasFolderSync> GetItems( int deviceId );
	}
}
