/*
 * Abstract task provider: WgsTableProvider specialised to WgsTask and WgsTaskCollection.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsTaskProvider : WgsTableProvider<WgsTask, WgsTaskCollection>
	{
		protected WgsTaskProvider()
		{
		}
	}
}
