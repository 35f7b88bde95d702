/*
 * Abstract phone-number provider built on the generic sub-table provider.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsPhoneNumberProvider : WgsSubTableProvider<WgsPhoneNumber, WgsPhoneNumberCollection>
	{
		protected WgsPhoneNumberProvider()
		{
		}
	}
}
