/*
 * Tests LoggerWithSessionId, which writes through a base logger with the session id in brackets
 * after the level tag; the base logger's mask still filters, and without a given id one of 32
 * lowercase hex digits is made.
 */
using Priveren.Messaging.Logging;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    public class LoggerWithSessionIdTests : LogFileTest
    {
        [Fact]
        public void Writes_PrefixSessionIdThroughBaseLogger()
        {
            var logger = new LoggerWithSessionId(new FileLog(this.Dir, messageLogLevel: LogMessageType.Error | LogMessageType.Informational), "abc");
            logger.Write(LogMessageType.Informational, "hello");
            logger.Write(LogMessageType.Error, "code {0}", 5);
            logger.Write(LogMessageType.Warning, "hidden");
            logger.WriteException(Thrown("boom"), "step {0}", 2);

            Assert.StartsWith("[Info] [abc] hello\r\n[Error] [abc] code 5\r\n[Error] [abc] step 2 - boom\r\n\t", this.ReadLog("log"));
            Assert.Matches("^[0-9a-f]{32}$", new LoggerWithSessionId(new VoidLogger()).SessionId);
        }
    }
}
