using System.CodeDom.Compiler;
using Priveren.Messaging.WorkgroupShare.Providers;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents the Workgroup Shared Edition note folder that contains notes for corresponding users/groups.
	/// </summary>
	internal class WgsNotesFolder : WgsFolder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsNotesFolder"/> class.
		/// </summary>
		public WgsNotesFolder()
		{
			// The class is internal, so only this assembly can create a notes folder. Its
			// FolderType is fixed to "Notes".
			FolderType = "Notes";
		}
	}
}
