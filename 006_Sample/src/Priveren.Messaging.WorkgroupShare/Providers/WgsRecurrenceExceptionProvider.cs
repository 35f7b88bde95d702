/*
 * Abstract base for recurrence exception providers, built on WgsTableProvider with
 * WgsRecurrenceException items.
 */
using System.Data.Odbc;
using System.Data.SqlClient;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsRecurrenceExceptionProvider : WgsTableProvider<WgsRecurrenceException, WgsRecurrenceExceptionCollection>
	{
		protected WgsRecurrenceExceptionProvider()
			: base()
		{
		}
	}
}
