/*
 * Table-provider base typed to note items and their collection; adds nothing.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
	public abstract class WgsNoteItemProvider : WgsTableProvider<WgsNoteItem, WgsNoteItemCollection>
	{
	}
}
