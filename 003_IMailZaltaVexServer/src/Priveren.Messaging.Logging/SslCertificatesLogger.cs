using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// Logger for custom certificate perl utility routines.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class SslCertificatesLogger : FileLog
  {
    /// <summary>
    /// A static object used for write locking throughout all logger instances.
    /// </summary>
    private static object logWriteLocker = new object();

    /// <summary>
    /// Service name, such as "Productive Status Checker Service" in debug output
    /// </summary>
    internal string ServiceName { get; private set; }

    /// <summary>
    /// SslCertificatesLogger constructor specifying all properties.
    /// </summary>
    /// <param name="logDir">Directory where log files will be created.</param>
    /// <param name="serviceName">Name of the service this logger instance is for</param>
    public SslCertificatesLogger(string logDir, string serviceName)
      : base(logDir, "sslutil", ".log", LogMessageType.All, true, "HH:mm:ss.fff")
    {
      this.ServiceName = serviceName;
      // This class has its own static lock, separate from the one used by the maintenance logger,
      // so the two logger types do not block each other.
      this.WriteLocker = SslCertificatesLogger.logWriteLocker;
    }

    /// <summary>
    /// Write the message string out to the log file.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string to write out.</param>
    [ExcludeFromCodeCoverage]
    public override void Write(LogMessageType type, string message)
    {
      // Execute with the message as the only parameter
      Write(type, "{0}", message);
    }

    /// <summary>
    /// Write the message string out to the log file, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string that needs formatting.</param>
    /// <param name="param">params to pass to the formatter.</param>
    [ExcludeFromCodeCoverage]
    public override void Write(LogMessageType type, string message, params object[] param)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // A type made of several flags is dropped unless every one of its flags is enabled in
        // LoggingLevel.
        return;
      }

      // Create the message text first
      string newmsg = string.Format(message, param);

      // Pass to main Write logic
      base.Write(type, string.Format("[{0}] {1}", this.ServiceName, newmsg));
    }

    /// <summary>
    /// Writes an exception to the log.
    /// </summary>
    /// <param name="fail">The exception.</param>
    /// <param name="message">The string that needs formatting.</param>
    /// <param name="param">Params to pass to the formatter.</param>
    [ExcludeFromCodeCoverage]
    public override void WriteException(Exception fail, string message, params object[] param)
    {
      // First format the error message
      string errmsg = string.Format(message, param);

      // Now format the exception
      StringBuilder buildExceptionMsg = new StringBuilder();
      string[] stackTraceLines = new[] { "\r\n" };
      // The first line reads "[ServiceName] formatted message - exception message".
      buildExceptionMsg.AppendFormat("[{0}] {1} - {2}\r\n", this.ServiceName, errmsg, fail.Message);
      foreach (string line in fail.StackTrace.Split(stackTraceLines, StringSplitOptions.RemoveEmptyEntries))
      {
        // Each frame goes on its own tab-indented line, so a trace of 3 frames adds 3 lines under
        // the header.
        buildExceptionMsg.AppendFormat("\t{0}\r\n", line);
      }
      // This calls base.Write directly, so the level check in this class's Write override is not
      // applied, and the entry is always typed as Error.
      base.Write(LogMessageType.Error, buildExceptionMsg.ToString());
    }
  }
}
