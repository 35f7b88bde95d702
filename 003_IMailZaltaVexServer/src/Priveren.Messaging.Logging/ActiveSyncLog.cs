using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// Custom instance of FileLog special for ActiveSync.
  /// </summary>
  /// <param name="logDir">Log Directory to write to.</param>
  /// <param name="sessionId">The ActiveSync session ID.</param>
  /// <param name="User">The user account ActiveSync is running under or 'NULL' if not known</param>
  [ExcludeFromCodeCoverage]
  public class ActiveSyncLog : FileLog
  {
    /// <summary>
    /// Custom instance of FileLog special for ActiveSync.
    /// </summary>
    /// <param name="logDir">Log Directory to write to.</param>
    /// <param name="sessionId">The ActiveSync session ID.</param>
    /// <param name="User">The user account ActiveSync is running under or 'NULL' if not known</param>
    public ActiveSyncLog(string logDir, string sessionId, string User)
      : base(logDir, "sync", ".log", LogMessageType.All, true, "HH:mm:ss.fff")
    {
      this.SessionId = sessionId;
      this.User = User;
      // Every ActiveSyncLog shares this one static locker, so writes from concurrent sessions into
      // the same daily "sync" file are serialized instead of interleaving.
      this.WriteLocker = activeSyncWriteLocker;

      // Initialize device ID, which is assigned later.
      this.DeviceId = string.Empty;
    }
    /// <summary>
    /// Static and initialized before any instance constructor runs, so the constructor never
    /// assigns a null locker.
    /// </summary>
    private static object activeSyncWriteLocker = new object();

    /// <summary>
    /// The ActiveSync session ID.
    /// </summary>
    public string SessionId { get; private set; }

    /// <summary>
    /// The user for this session.
    /// </summary>
    private string User { get; set; }

    /// <summary>
    /// The device ID for this session.
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// Overrides basic write, to add Device ID.
    /// </summary>
    /// <param name="type">Type of message to log</param>
    /// <param name="message">Message to log</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public override void Write(LogMessageType type, string message)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // A message passes only when every bit of type is also set in LoggingLevel. A combined
        // type such as Error | Debug is dropped unless both bits are enabled, and with the default
        // All every Debug message is dropped.
        return;
      }

      // Pass to main Write logic
      base.Write(type, string.Format("[{0}] [{2}] [{3}] {1}", this.SessionId, message, this.User, this.DeviceId));
    }

    /// <summary>
    /// Write the message string out to the host application log, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string that needs formatting.</param>
    /// <param name="param">params to pass to the formatter.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public override void Write(LogMessageType type, string message, params object[] param)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // Returning here skips string.Format for filtered messages, which also avoids a
        // FormatException from a message whose placeholders exceed the number of param values.
        return;
      }

      // Format the output text
      string newmsg = string.Format(message, param);

      // Pass to main Write logic
      base.Write(type, string.Format("[{0}] [{2}] [{3}] {1}", this.SessionId, newmsg, this.User, this.DeviceId));
    }

    /// <summary>
    /// Write the message string out to the host application log, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="command">The ActiveSync command being executed this request.</param>
    /// <param name="message">The string that needs formatting.</param>
    /// <param name="param">params to pass to the formatter.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void WriteCommand(LogMessageType type, string command, string message, params object[] param)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // Output order is session, user, device, command, then text, e.g. "[s1] [u1] [d1] [Sync]
        // text". The formatted text goes to the single-string Write, so braces in it are not
        // parsed again.
        return;
      }

      // Format the output text
      string newmsg = string.Format(message, param);

      // Pass to main Write logic
      base.Write(type, string.Format("[{0}] [{3}] [{4}] [{1}] {2}", this.SessionId, command, newmsg, this.User, this.DeviceId));
    }

    /// <summary>
    /// Writes an exception to the log.
    /// </summary>
    /// <param name="message">The helper text prepending the exception message and stack trace.</param>
    /// <param name="fail">The exception.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void WriteException(string message, Exception fail)
    {
      // Now fill in the exception string
      StringBuilder buildExceptionMsg = new StringBuilder();
      // The trace is split on CRLF only, empty entries are dropped, and each frame is written on
      // its own tab-indented line.
      string[] stackTraceLines = new[] { "\r\n" };
      buildExceptionMsg.AppendFormat("[{0}] [{3}] [{4}] {1} - {2}\r\n", this.SessionId, message, fail.Message, this.User, this.DeviceId);
      // fail must have been thrown. An exception that was created but never thrown has a null
      // StackTrace, and this Split call then throws.
      foreach (string line in fail.StackTrace.Split(stackTraceLines, StringSplitOptions.RemoveEmptyEntries))
      {
        buildExceptionMsg.AppendFormat("\t{0}\r\n", line);
      }
      // No level check is made here; base.Write drops the entry unless Error is enabled.
      // base.Write appends another CRLF after the trailing one, so the entry ends with a blank
      // line.
      base.Write(LogMessageType.Error, buildExceptionMsg.ToString());
    }

    /// <summary>
    /// Writes an exception to the log.
    /// </summary>
    /// <param name="message">The helper text prepending the exception message and stack trace.</param>
    /// <param name="command">The ActiveSync command being executed this request.</param>
    /// <param name="fail">The exception.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Priveren.Messaging.Logging.FileLog.Write(Priveren.Messaging.Logging.LogMessageType,System.String)")]
    public void WriteException(string message, string command, Exception fail)
    {
      // Now fill in the exception string
      StringBuilder buildExceptionMsg = new StringBuilder();
      string[] stackTraceLines = new[] { "\r\n" };
      // DeviceId stays empty until a caller assigns it, so early entries show "[]" in that slot.
      buildExceptionMsg.AppendFormat("[{0}] [{4}] [{5}] [{1}] {2} - {3}\r\n", this.SessionId, command, message, fail.Message, this.User, this.DeviceId);
      foreach (string line in fail.StackTrace.Split(stackTraceLines, StringSplitOptions.RemoveEmptyEntries))
      {
        buildExceptionMsg.AppendFormat("\t{0}\r\n", line);
      }
      base.Write(LogMessageType.Error, buildExceptionMsg.ToString());
    }
  }
}
