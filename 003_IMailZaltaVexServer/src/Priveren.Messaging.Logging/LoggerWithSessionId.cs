using System;
using System.Diagnostics.CodeAnalysis;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// Adds a session ID to Any logging that is performed.
  /// The logging is performed by chaining to another ILogger implemenation.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class LoggerWithSessionId : ILogger
  {
    /// <summary>
    /// Underlying logger which writes the logging out.
    /// </summary>
    private ILogger baseLogger;

    /// <summary>
    /// Generates a GUID and store it for the write logic.
    /// </summary>
    /// 
    /// <param name="BaseLogger">Underlying logger which writes the logging out.</param>
    public LoggerWithSessionId(ILogger BaseLogger)
    {
      // No null check is made; a null logger throws on the first LoggingLevel read.
      this.baseLogger = BaseLogger;
      // The "N" format gives 32 hex digits with no hyphens or braces.
      this.SessionId = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Uses the supplied session ID and stores it for the write logic.
    /// </summary>
    /// 
    /// <param name="BaseLogger">Underlying logger which writes the logging out.</param>
    /// <param name="CustomSessionId">The session ID to use with messages.</param>
    public LoggerWithSessionId(ILogger BaseLogger, string CustomSessionId)
    {
      this.baseLogger = BaseLogger;
      this.SessionId = CustomSessionId;
    }

    /// <summary>
    /// The session ID which has been bound to this logger.
    /// </summary>
    public string SessionId { get; private set; }

    #region ILogger Members

    /// <summary>
    /// Looks up the level of log messages.
    /// </summary>
    public LogMessageType LoggingLevel
    {
      // The level is read from the wrapped logger on each call, so filtering follows any later
      // change to it.
      get { return this.baseLogger.LoggingLevel; }
    }

    /// <summary>
    /// Passes the message out to the host application log.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string to write out.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void Write(LogMessageType type, string message)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // The wrapped logger repeats this check; returning here only saves building the prefixed
        // string.
        return;
      }

      // Format the text
      baseLogger.Write(type, string.Format("[{0}] {1}", SessionId, message));
    }

    /// <summary>
    /// Write the message string out to the host application log, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="messageFormat">The string that needs formatting.</param>
    /// <param name="args">params to pass to the formatter.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void Write(LogMessageType type, string messageFormat, params object[] args)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // The session ID is written into the format string itself, so a custom ID must not contain
        // braces or the wrapped logger's string.Format will parse them.
        return;
      }

      // Format the text
      baseLogger.Write(type, string.Format("[{0}] {1}", SessionId, messageFormat), args);
    }

    /// <summary>
    /// Passes the exception out to the log.
    /// </summary>
    /// <param name="fail">The exception.</param>
    /// <param name="message">Message to write before exception</param>
    /// <param name="param">Params to pass to the formatter.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void WriteException(Exception fail, string message, params object[] param)
    {
      // Stop if not logging exceptions
      if (((int)LogMessageType.Error & (int)this.LoggingLevel) != (int)LogMessageType.Error)
      {
        // The prefix is added before formatting, so the same brace rule applies to a custom
        // session ID here.
        return;
      }

      // Format the text
      baseLogger.WriteException(fail, string.Format("[{0}] {1}", SessionId, message), param);
    }

    #endregion
  }
}
