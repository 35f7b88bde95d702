/*
 * Adds reads and a bulk delete of the rows belonging to an owner, given by owner ID plus owner
 * table name, into new or supplied collections.
 */
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class WgsSubTableProvider<T, C> : WgsProvider<T> where T : WgsObject, new() where C : ICollection<T>, new() {
		public abstract C GetItems(int ownerId, string ownerTable);
		public abstract void GetItems(int ownerId, string ownerTable, C collection);
		public abstract void DeleteAll(int ownerId, string ownerTable);
    }
}
