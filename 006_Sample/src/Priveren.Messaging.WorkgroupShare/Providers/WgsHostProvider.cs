/*
 * Base for providers that rename a host across stored records.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
  public abstract class WgsHostProvider : WgsProvider
  {
    public abstract void RenameHost(string oldHost, string newHost);
  }
}
