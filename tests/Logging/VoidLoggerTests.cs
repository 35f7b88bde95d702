/*
 * Checks that VoidLogger takes writes, even with a null exception and message, without throwing
 * and reports a logging level of None.
 */
using Priveren.Messaging.Logging;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    public class VoidLoggerTests
    {
        [Fact]
        public void Logs_Nothing()
        {
            ILogger logger = new VoidLogger();
            logger.Write(LogMessageType.Error, "x");
            logger.Write(LogMessageType.Error, "{0}", 1);
            logger.WriteException(null, null);

            Assert.Equal(LogMessageType.None, logger.LoggingLevel);
        }
    }
}
