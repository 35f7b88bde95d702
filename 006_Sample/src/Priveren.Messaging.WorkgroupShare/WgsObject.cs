/*
 * Supplies the integer Id that providers key rows by; its default of 0 marks an object not yet
 * stored.
 */
namespace Priveren.Messaging.WorkgroupShare {
    public abstract class WgsObject {
        private int id;

        public int Id {
            get { return id; }
            set { id = value; }
        }
    }
}
