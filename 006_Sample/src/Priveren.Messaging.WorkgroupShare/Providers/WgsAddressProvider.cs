/*
 * Base for address stores, using owner-keyed sub-table operations with WgsAddressCollection.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class WgsAddressProvider : WgsSubTableProvider<WgsAddress, WgsAddressCollection> { }
}
