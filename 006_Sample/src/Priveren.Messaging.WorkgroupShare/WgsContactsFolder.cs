using System.CodeDom.Compiler;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// Represents the Workgroup Shared Edition contacts folder that contains contact data for corresponding users/groups. 
	/// </summary>
	public class WgsContactsFolder : WgsFolder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsContactsFolder"/> class.
		/// </summary>
		public WgsContactsFolder()
		{
			// The same literal that WgsContact passes as the owner table when loading child
			// collections.
			FolderType = "Contacts";
		}
	}
}
