/*
 * Gives WgsAddress items a named list type, passing empty, sequence-seeded and capacity
 * construction straight to WgsListWithDeletedCache.
 */
namespace Priveren.Messaging.WorkgroupShare
{
    public class WgsAddressCollection : WgsListWithDeletedCache<WgsAddress>
    {
        public WgsAddressCollection()
        {
        }
        public WgsAddressCollection(System.Collections.Generic.IEnumerable<WgsAddress> addresses)
            : base(addresses)
        {
        }
        public WgsAddressCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
