using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Priveren.Messaging.Tests.Logging
{
    /// <summary>
    /// Base of the logger tests: reads the dated log file a logger wrote in the test's directory.
    /// </summary>
    public abstract class LogFileTest : TempDirectoryTest
    {
        /// <summary>
        /// Returns the text of the only file in the directory, which must be named base name + yyyyMMdd + ".log".
        /// </summary>
        protected string ReadLog(string baseName)
        {
            // Now is read once, so the dated name and the one-minute fallback come from the same
            // moment.
            DateTime now = DateTime.Now;
            string path = Path.Combine(this.Dir, baseName + now.ToString("yyyyMMdd") + ".log");
            if (!File.Exists(path))
            {
                // written just before midnight
                path = Path.Combine(this.Dir, baseName + now.AddMinutes(-1).ToString("yyyyMMdd") + ".log");
            }
            // Fails if the logger wrote no file or a second one. GetFiles returns full paths here
            // because Dir is a full path.
            Assert.Equal(new[] { path }, Directory.GetFiles(this.Dir));
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Drops the "HH:mm:ss.fff " stamps the loggers put before each line.
        /// </summary>
        protected static string Untimed(string text)
        {
            // Multiline makes ^ match at every line start, so each line loses its own stamp. Lines
            // without a stamp stay as they are.
            return Regex.Replace(text, @"^\d\d:\d\d:\d\d\.\d{3} ", string.Empty, RegexOptions.Multiline);
        }

        /// <summary>
        /// Returns a thrown exception, which has a stack trace.
        /// </summary>
        protected static Exception Thrown(string message)
        {
            // The exception is thrown, not just created, because only a thrown exception has a
            // stack trace. The loggers write that trace as tab-indented lines after the message.
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception fail)
            {
                return fail;
            }
        }
    }
}
