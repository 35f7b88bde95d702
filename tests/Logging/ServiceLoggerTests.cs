/*
 * Runs the same checks on MaintenanceServiceLogger and SslCertificatesLogger used as FileLog: each
 * writes its own dated file and puts the service name in brackets after the level tag.
 */
using Priveren.Messaging.Logging;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    public class ServiceLoggerTests : LogFileTest
    {
        [Theory]
        [InlineData("maint")]
        [InlineData("sslutil")]
        public void Writes_PrefixServiceNameInOwnDatedFile(string baseName)
        {
            FileLog log = baseName == "maint" ? (FileLog)new MaintenanceServiceLogger(this.Dir, "Purger") : new SslCertificatesLogger(this.Dir, "Purger");
            log.Write(LogMessageType.Warning, "low disk");
            // Braces in a message given without arguments are written as they are, not read as a
            // format item.
            log.Write(LogMessageType.Warning, "{quota}");
            log.Write(LogMessageType.Debug, "hidden");
            log.WriteException(Thrown("boom"), "purge of {0} failed", "box");

            Assert.StartsWith("[Warn] [Purger] low disk\r\n[Warn] [Purger] {quota}\r\n[Error] [Purger] purge of box failed - boom\r\n\t", Untimed(this.ReadLog(baseName)));
        }
    }
}
