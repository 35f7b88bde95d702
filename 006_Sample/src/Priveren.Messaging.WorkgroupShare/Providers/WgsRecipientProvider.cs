/*
 * Abstract base for recipient providers, a sub-table provider of WgsRecipient items.
 */
using System.Data.Odbc;
using System.Data.SqlClient;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsRecipientProvider : WgsSubTableProvider<WgsRecipient, WgsRecipientCollection>
	{
		protected WgsRecipientProvider()
			: base()
		{
		}
	}
}
