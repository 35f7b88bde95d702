using System.CodeDom.Compiler;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents the Workgroup Shared Edition journal folder that contains journal entries for corresponding users/groups.
	/// </summary>
	public class WgsJournalFolder : WgsFolder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsJournalFolder"/> class.
		/// </summary>
		public WgsJournalFolder()
		{
			// Each folder subclass fixes its own FolderType in its constructor. This one marks the
			// folder as holding journal entries.
			FolderType = "Journal";
		}
	}
}
