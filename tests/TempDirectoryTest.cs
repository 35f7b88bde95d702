using System;
using System.IO;

namespace Priveren.Messaging.Tests
{
    /// <summary>
    /// Base of tests that work in a temporary directory of their own, deleted with its content afterwards.
    /// </summary>
    public abstract class TempDirectoryTest : IDisposable
    {
        /// <summary>
        /// The random name keeps test classes apart. The full path compares equal to what GetFiles
        /// returns.
        /// </summary>
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public virtual void Dispose()
        {
            // Recursive, so whatever the test left inside goes too.
            Directory.Delete(this.Dir, true);
        }
    }
}
