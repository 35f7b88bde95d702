/*
 * Base for access control item stores; it adds nothing to WgsProvider.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
    public abstract class WgsAccessControlItemProvider : WgsProvider<WgsAccessControlItem>
    {
    }
}
