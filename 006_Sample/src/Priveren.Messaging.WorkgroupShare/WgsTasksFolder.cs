using System.Linq;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents tasks folder information. Inherits from <see cref="WgsFolder"/>.
    /// </summary>
    public class WgsTasksFolder : WgsFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WgsTasksFolder"/> class.
        /// </summary>
        public WgsTasksFolder() : base() { this.FolderType = "Tasks"; }
    }
}
