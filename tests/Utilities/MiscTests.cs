/*
 * Tests that Misc.GetIMailLogDir returns the LogDir value stored under the Global key in
 * HKEY_LOCAL_MACHINE, and that it throws with a fixed message when the key is absent or the
 * directory does not exist. The constructor records whether the vendor key existed beforehand, and
 * Dispose uses that to decide how much of the registry to remove.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Priveren.Messaging.Utilities.Log_Parsing;
using Xunit;

namespace Priveren.Messaging.Tests.Utilities
{
    public class MiscTests : TempDirectoryTest
    {
        const string VendorKey = @"SOFTWARE\Priveren";
        const string GlobalKey = VendorKey + @"\IMail\Global";
        // removes what the test made: the vendor key, unless it was there before
        readonly bool hadVendorKey;

        public MiscTests()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VendorKey))
            {
                this.hadVendorKey = key != null;
            }
        }

        public override void Dispose()
        {
            // If the vendor key existed before the test, only the Global subtree is removed and
            // the rest of the vendor key stays. The false argument keeps the call from throwing
            // when the test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(this.hadVendorKey ? GlobalKey : VendorKey, false);
            base.Dispose();
        }

        [Fact]
        public void GetIMailLogDir_ReadsLogDirFromRegistry()
        {
            SetLogDir(this.Dir);
            Assert.Equal(this.Dir, Misc.GetIMailLogDir());
        }

        [Fact]
        public void GetIMailLogDir_FailsWithoutKeyOrExistingDirectory()
        {
            // The Global key is removed first so that the first assertion finds no LogDir value at
            // all.
            Registry.LocalMachine.DeleteSubKeyTree(GlobalKey, false);
            Assert.Equal("Could not find the LogDir value in the registry.", Assert.Throws<Exception>(() => Misc.GetIMailLogDir()).Message);

            // This path lies under the temporary directory but is never created, so the value
            // exists and the second failure message is expected.
            SetLogDir(Path.Combine(this.Dir, "missing"));
            Assert.Equal("IMail LogDir is not a valid path.", Assert.Throws<Exception>(() => Misc.GetIMailLogDir()).Message);
        }

        static void SetLogDir(string logDir)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GlobalKey))
            {
                key.SetValue("LogDir", logDir);
            }
        }
    }
}
