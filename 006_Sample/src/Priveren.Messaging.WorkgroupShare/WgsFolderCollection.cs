using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare
{
	/// <summary>
	/// A collection of folder items.
	/// </summary>
	public class WgsFolderCollection : WgsListWithDeletedCache<WgsFolder>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WgsFolderCollection"/> class.
		/// </summary>
		public WgsFolderCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsFolderCollection"/> class.
		/// </summary>
		/// <param name="folders">A collection whose elements are copied to the new list.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// 	<paramref name="folders"/> is null.
		/// </para>
		/// </exception>
		public WgsFolderCollection(IEnumerable<WgsFolder> folders)
			: base(folders)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WgsFolderCollection"/> class.
		/// </summary>
		/// <param name="capactity">The number of elements that the new list can initially store (ignored).</param>
		public WgsFolderCollection(int capactity)
			: base(capactity)
		{
		}
	}
}
