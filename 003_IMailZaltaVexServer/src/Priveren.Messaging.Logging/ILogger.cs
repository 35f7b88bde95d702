using System;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// Allows log messages to be of various types, allowing filtering of messages.
  /// </summary>
  [Flags]
  public enum LogMessageType : int
  {
    /// <summary>
    /// Do not log anything
    /// </summary>
    None = 0x00000000,
    /// <summary>
    /// Log only error messages
    /// </summary>
    Error = 0x00000001,
    /// <summary>
    /// Log only warning messages
    /// </summary>
    Warning = 0x00000002,
    /// <summary>
    /// Log only informational messages
    /// </summary>
    Informational = 0x00000004,
    /// <summary>
    /// Log only success messages
    /// </summary>
    Success = 0x00000008,
    /// <summary>
    /// Log only debug messages
    /// </summary>
    Debug = 0x00000010,
    /// <summary>
    /// Log all except Debug messages
    /// </summary>
    All = Error | Warning | Informational | Success,
    /// <summary>
    /// Log all messages including Debug
    /// </summary>
    AllWithDebug = None | Error | Warning | Informational | Success | Debug
  }

  /// <summary>
  /// Interface defining how this shared class library will write log messages to
  /// the host application.
  /// </summary>
  public interface ILogger
  {
    /// <summary>
    /// The type of messages the host wants to log.
    /// </summary>
    LogMessageType LoggingLevel { get; }

    /// <summary>
    /// Write the message string out to the host application log.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string to write out.</param>
    void Write(LogMessageType type, string message);

    /// <summary>
    /// Write the message string out to the host application log, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="messageFormat">The string that needs formatting.</param>
    /// <param name="args">params to pass to the formatter.</param>
    void Write(LogMessageType type, string messageFormat, params object[] args);

    /// <summary>
    /// Writes an exception to the host application log.
    /// </summary>
    /// <param name="fail">The exception.</param>
    /// <param name="message">Message to write before exception</param>
    /// <param name="param">params to pass to the formatter.</param>
    void WriteException(Exception fail, string message, params object[] param);
  }
}
