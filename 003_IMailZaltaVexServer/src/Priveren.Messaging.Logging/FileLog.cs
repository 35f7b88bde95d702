using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Priveren.Messaging.Logging
{
  /// <summary>
  /// The FileLog class which implements writing data to a disk file.
  /// </summary>
  /// 
  [ExcludeFromCodeCoverage]
  public class FileLog : ILogger
  {
    /// <summary>
    /// FileLog constructor specifying all properties.
    /// </summary>
    /// <param name="logDirectory">Directory where log files will be created.</param>
    /// <param name="logBaseFileName">Base log file name which date will be appended to</param>
    /// <param name="logFileNameExtension">Log file name extension</param>
    /// <param name="messageLogLevel">Level of messages to log -- DEBUG, ERROR, INFO, WARN or ALL</param>
    /// <param name="useDateTimeStamp">Should a date/timestep be written to the log file?</param>
    /// <param name="dateTimeStampFormat">The datetime format to write, when a timestamp is used.</param>
    public FileLog(string logDirectory, string logBaseFileName = "log", string logFileNameExtension = ".log",
      LogMessageType messageLogLevel = LogMessageType.All, bool useDateTimeStamp = false, string dateTimeStampFormat = "HH:mm:ss.fff")
    {
      // Nothing is validated here. A null directory makes Path.Combine throw in Write, outside the
      // try that swallows file errors.
      this.LogDirectory = logDirectory;
      this.LogBaseFileName = logBaseFileName;
      this.UseDateTimeStamp = useDateTimeStamp;
      this.DateTimeStampFormat = dateTimeStampFormat;
      this.LoggingLevel = messageLogLevel;
      this.LogFileNameExtension = logFileNameExtension;
    }

    /// <summary>
    /// Directory where log files will be created.
    /// </summary>
    public string LogDirectory { get; set; }

    /// <summary>
    /// Base log file name which date will be appended to
    /// </summary>
    [ExcludeFromCodeCoverage]
    public string LogBaseFileName { get; set; }

    /// <summary>
    /// Log file name extension
    /// </summary>
    public string LogFileNameExtension { get; set; }

    /// <summary>
    /// Should a date/timestep be written to the log file?
    /// </summary>
    [ExcludeFromCodeCoverage]
    public virtual bool UseDateTimeStamp { set; get; }

    /// <summary>
    /// The datetime format to write, when a timestamp is used.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public virtual string DateTimeStampFormat { set; get; }

    /// <summary>
    /// Level of messages to log -- DEBUG, ERROR, INFO, WARN or ALL
    /// </summary>
    [ExcludeFromCodeCoverage]
    public virtual LogMessageType LoggingLevel { set; get; }

    /// <summary>
    /// Locker object to protect file writes
    /// </summary>
    protected internal object WriteLocker { get; set; }

    /// <summary>
    /// Write the message string out to the log file.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="message">The string to write out.</param>
    [ExcludeFromCodeCoverage]
    public virtual void Write(LogMessageType type, string message)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // Same all-bits rule as elsewhere: (type & LoggingLevel) must equal type.
        return;
      }

      // Get the current datetime and reuse it
      DateTime now = DateTime.Now;

      // Calculate the final file name
      string logFileName = this.LogBaseFileName + now.ToString("yyyyMMdd") + this.LogFileNameExtension;

      // Format the type of the message
      string messageType = string.Empty;
      // Only the exact single flags Error, Informational and Warning get a name. Success, Debug
      // and any combined value are labelled "Other".
      switch (type)
      {
        case LogMessageType.Error:
          messageType = "Error";
          break;

        case LogMessageType.Informational:
          messageType = "Info";
          break;

        case LogMessageType.Warning:
          messageType = "Warn";
          break;

        default:
          messageType = "Other";
          break;
      }

      // Prepare the text line to write
      string logMessage;
      if (this.UseDateTimeStamp)
      {
        // Example line: "14:03:07.512 [Error] text" followed by CRLF. The file name uses the same
        // instant, so a line and its file always agree on the date.
        logMessage = string.Format("{0} [{2}] {1}\r\n", now.ToString(this.DateTimeStampFormat), message,
          messageType);
      }
      else
      {
        logMessage = string.Format("[{1}] {0}\r\n", message, messageType);
      }
      // Format the filename
      string filePath = Path.Combine(LogDirectory, logFileName);

      // Write to the log file
      if (this.WriteLocker != null)
      {
        // Obtain a lock to prevent multi-thread access to the file.
        lock (this.WriteLocker)
        {
          // WriteLocker is null unless a subclass sets it, so a plain FileLog writes without
          // locking. The lock covers only this process; FileShare.ReadWrite still lets other
          // writers append.
          writeToLogfile(logMessage, filePath); // Write the message
        }
      }
      else
      {
        // Log message without acquiring a lock.
        writeToLogfile(logMessage, filePath); // Write the message
      }
    }

    /// <summary>
    /// Passes the formatted text to the logfile
    /// </summary>
    /// <param name="logMessage">Complete message text to write to the logfile</param>
    /// <param name="logPath">Logfile path</param>
    private static void writeToLogfile(string logMessage, string logPath)
    {
      // Any failure (missing directory, denied access, file locked by another process) is
      // swallowed, so the message is lost and Write never throws from here.
      try
      {
        // Append creates the file if it is absent. Opening the file per message lets a new daily
        // name take effect without any rollover logic.
        using (FileStream fs = File.Open(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
        {
          using (StreamWriter sw = new StreamWriter(fs))
          {
            sw.AutoFlush = true;
            sw.Write(logMessage); // Write the message
          }
        }
      }
      catch // Kill any exceptions which are thrown.
      {
        // Kill any exceptions which are thrown.
      }
    }

    /// <summary>
    /// Write the message string out to the log file, format and params first.
    /// </summary>
    /// <param name="type">The type of message this log line is.</param>
    /// <param name="messageFormat">The string that needs formatting.</param>
    /// <param name="args">params to pass to the formatter.</param>
    [ExcludeFromCodeCoverage]
    public virtual void Write(LogMessageType type, string messageFormat, params object[] args)
    {
      // Stop if not logging this level of message text
      if ((type & this.LoggingLevel) != type)
      {
        // The early return skips formatting for filtered messages. The formatted text then goes
        // through the virtual single-string Write, so an override still applies.
        return;
      }

      // Create the message text first
      string message = string.Format(messageFormat, args);

      // Pass to main Write logic
      this.Write(type, message);
    }

    /// <summary>
    /// Writes an exception to the log.
    /// </summary>
    /// <param name="fail">The exception.</param>
    /// <param name="message">The string that needs formatting.</param>
    /// <param name="param">Params to pass to the formatter.</param>
    [ExcludeFromCodeCoverage]
    public virtual void WriteException(Exception fail, string message, params object[] param)
    {
      // Stop if not logging exceptions
      if (((int) LogMessageType.Error & (int) this.LoggingLevel) != (int) LogMessageType.Error)
      {
        // Only the Error bit decides whether exceptions are logged.
        return;
      }

      // First format the error message
      string errmsg = string.Format(message, param);

      // Now format the exception
      StringBuilder buildExceptionMsg = new StringBuilder();
      // fail must have been thrown, or its StackTrace is null and Split throws.
      string[] stackTraceLines = new[] {"\r\n"};
      buildExceptionMsg.AppendFormat("{0} - {1}\r\n", errmsg, fail.Message);
      foreach (string line in fail.StackTrace.Split(stackTraceLines, StringSplitOptions.RemoveEmptyEntries))
      {
        buildExceptionMsg.AppendFormat("\t{0}\r\n", line);
      }
      // Calling the virtual Write means a subclass such as ActiveSyncLog adds its own prefix to
      // this entry too.
      this.Write(LogMessageType.Error, buildExceptionMsg.ToString());
    }
  }
}
