/*
 * Declares the ID-based add, delete, exists, read and update operations for typed stores; the
 * non-generic base gives all of them one common type.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class WgsProvider { }

    public abstract class WgsProvider<T> : WgsProvider where T : WgsObject, new() {
        public abstract void Add(T item);
        public abstract void Delete(T item);
        public abstract void Delete(int id);
		public abstract bool Exists(int id);
		public abstract T GetItem(int id);
        public abstract void GetItem(int id, T item);
        public abstract void Update(T item);
    }
}
