/*
 * Adds per-owner reads of all items, items modified since a given time, and items in a date range,
 * each into a new or supplied collection. It also adds item counts by folder ID and a per-owner
 * delete.
 */
using System;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class WgsTableProvider<T, C> : WgsProvider<T> where T : WgsObject, new() {
		public abstract C GetItems(int ownerId);
		public abstract C GetModifiedItems(int ownerId, DateTime rangeStart);
		public abstract C GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd);

		public abstract void GetItems(int ownerId, C collection);
		public abstract void GetModifiedItems(int ownerId, DateTime rangeStart, C collection);
		public abstract void GetItemsByDate(int ownerId, DateTime rangeStart, DateTime rangeEnd, C collection);

		public abstract int GetItemCount(int folderId);
		public abstract int GetItemCount(int folderId, DateTime rangeStart);

		public abstract void DeleteAll(int ownerId);
    }
}
