/*
 * Tests ActiveSyncLog lines tagged with level, session id, user and device id, plus the command
 * name in the WriteCommand forms; debug lines are not written, and both WriteException forms write
 * message, exception text and a tab-indented continuation.
 */
using Priveren.Messaging.Logging;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    public class ActiveSyncLogTests : LogFileTest
    {
        [Fact]
        public void Writes_TagLinesWithSessionUserAndDevice()
        {
            var log = new ActiveSyncLog(this.Dir, "s1", "joe@example.com");
            log.Write(LogMessageType.Informational, "ping");
            // DeviceId is set after the first write, so that line shows empty brackets and the
            // later ones show DEV9.
            log.DeviceId = "DEV9";
            log.Write(LogMessageType.Warning, "{0} retries", 2);
            log.WriteCommand(LogMessageType.Error, "Sync", "{0} items", 3);
            log.Write(LogMessageType.Debug, "hidden");
            log.WriteCommand(LogMessageType.Debug, "Sync", "hidden");

            // Untimed strips the time stamp from each line so the expected text can be matched
            // exactly.
            Assert.Equal(
                "[Info] [s1] [joe@example.com] [] ping\r\n" +
                "[Warn] [s1] [joe@example.com] [DEV9] 2 retries\r\n" +
                "[Error] [s1] [joe@example.com] [DEV9] [Sync] 3 items\r\n",
                Untimed(this.ReadLog("sync")));
        }

        [Fact]
        public void WriteException_BothFormsTagTheErrorLine()
        {
            var log = new ActiveSyncLog(this.Dir, "s1", "joe@example.com") { DeviceId = "DEV9" };
            log.WriteException("ping failed", Thrown("boom"));
            log.WriteException("sync failed", "FolderSync", Thrown("bad"));

            string text = Untimed(this.ReadLog("sync"));
            Assert.StartsWith("[Error] [s1] [joe@example.com] [DEV9] ping failed - boom\r\n\t", text);
            Assert.Contains("\r\n[Error] [s1] [joe@example.com] [DEV9] [FolderSync] sync failed - bad\r\n\t", text);
        }
    }
}
