/*
 * Table-provider base typed to journal entries and their collection; adds nothing.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsJournalEntryProvider : WgsTableProvider<WgsJournalEntry, WgsJournalEntryCollection>
	{
	}
}
