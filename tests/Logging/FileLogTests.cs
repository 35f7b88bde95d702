/*
 * Tests FileLog: lines go to a file named by base name and date, are filtered by the level mask,
 * and start with an optional time stamp in a given format and a level tag; exceptions are written
 * as message, exception text and indented stack trace.
 */
using Priveren.Messaging.Logging;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    public class FileLogTests : LogFileTest
    {
        [Fact]
        public void Write_AppendsStampedLinesToDatedFile()
        {
            var log = new FileLog(this.Dir, "smtp", ".log", LogMessageType.All, true, "yyyy-MM-dd HH:mm:ss");
            log.Write(LogMessageType.Error, "disk {0} full", "D:");
            log.Write(LogMessageType.Informational, "started");

            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[Error\] disk D: full\r\n\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[Info\] started\r\n$", this.ReadLog("smtp"));
        }

        [Fact]
        public void Write_KeepsOnlyLoggedLevelsAndNamesTheirTypes()
        {
            var log = new FileLog(this.Dir, messageLogLevel: LogMessageType.Error | LogMessageType.Warning | LogMessageType.Success);
            foreach (LogMessageType type in new[] { LogMessageType.Error, LogMessageType.Warning, LogMessageType.Informational, LogMessageType.Success, LogMessageType.Debug })
            {
                log.Write(type, type.ToString());
            }

            // Informational and Debug fall outside the mask, and Success is written with the tag
            // [Other].
            Assert.Equal("[Error] Error\r\n[Warn] Warning\r\n[Other] Success\r\n", this.ReadLog("log"));
        }

        [Fact]
        public void WriteException_WritesMessageAndStackTraceWhenErrorsAreLogged()
        {
            // With only warnings logged this exception is dropped, so the one dated file holds
            // just the second logger's output.
            new FileLog(this.Dir, messageLogLevel: LogMessageType.Warning).WriteException(Thrown("boom"), "ignored");
            new FileLog(this.Dir).WriteException(Thrown("boom"), "step {0} failed", 7);

            string text = this.ReadLog("log");
            Assert.StartsWith("[Error] step 7 failed - boom\r\n\t", text);
            // The stack trace names the Thrown helper, where the exception was raised.
            Assert.Contains(nameof(Thrown), text);
        }
    }
}
