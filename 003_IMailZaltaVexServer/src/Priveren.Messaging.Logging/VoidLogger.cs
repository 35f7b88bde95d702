using System;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// The VoidLogger class which discards all logging requests.
  /// </summary>
  public class VoidLogger : ILogger
  {
    #region ILogger Members

    /// <summary>
    /// Dummy write message handler which does nothing.
    /// </summary>
    public void Write(LogMessageType type, string message)
    {
    }

    /// <summary>
    /// Dummy write message with parameters handler which does nothing.
    /// </summary>
    public void Write(LogMessageType type, string messageFormat, params object[] args)
    {
    }

    /// <summary>
    /// Dummy write exception handler which does nothing.
    /// </summary>
    public void WriteException(Exception fail, string message, params object[] param)
    {
    }

    /// <summary>
    /// Dummy log level which disables all logging.
    /// </summary>
    public LogMessageType LoggingLevel
    {
      // With None, (type & None) != type holds for every nonzero type, so wrappers such as
      // LoggerWithSessionId drop messages before formatting them.
      get { return LogMessageType.None; }
    }

    #endregion
  }
}
