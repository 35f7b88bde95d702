/*
 * Shared definitions for log parsing: a delivery status enum, a per-message record, a byte-range
 * record for lines in a log file, column positions for the general search result table, and a
 * registry lookup of the log directory.
 */
namespace Priveren.Messaging.Utilities.Log_Parsing
{
    using System;
    using System.IO;
    using Microsoft.Win32;

    public class Misc
    {
        /// <summary>
        /// The different log message statuses
        /// </summary>
        public enum LogMsgStatus
        {
            /// <summary>
            /// Order matters because the general search casts a line's last digit to this enum, so
            /// 0 gives unknown_failure and 1 gives delivered_successfully.
            /// </summary>
            unknown_failure,
            delivered_successfully,
            failed_delivery_returned,
            failed_delivery_requeued,
            status_not_available
        }

        /// <summary>
        /// Contains a LogMessage
        /// </summary>
        public class LogMsg
        {
            public string MsgID;
            public string Date;
            public string MailFrom;
            public string RCPTTo;
            public string AuthUser;
            public LogMsgStatus Status;
        }

        /// <summary>
        /// Contains startign indexes and length of a log message in a log file
        /// </summary>
        public class LogMsgIndexes
        {
            /// <summary>
            /// Offset found by adding each earlier line's length plus 2, which assumes
            /// two-character line endings.
            /// </summary>
            public long Start;
            public int Length;
        }


        // Constant index values
        public const int SessionIDIndex = 0;
        /// <summary>
        /// Must match the column order the general search builds; this column holds the message ID
        /// and is the table's primary key.
        /// </summary>
        public const int ThreadIDIndex = 1;
        public const int MailFromIndex = 2;
        public const int RCPTToIndex = 3;
        public const int AuthIndex = 4;
        public const int StatusIndex = 5;
        public const int DateTimeIndex = 6;
        public const int dataIndex = 7;

        /// <summary>
        /// Gets the log dir from the registry
        /// </summary>
        /// <returns></returns>
        public static string GetIMailLogDir()
        {   
            using (RegistryKey RegistryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Priveren\\IMail\\Global", false))
            {
                if (RegistryKey == null)
                {
                    throw new Exception("Could not find the LogDir value in the registry.");
                }

                // A missing value becomes an empty string, which Directory.Exists rejects, so the
                // method throws.
                string logDir = RegistryKey.GetValue("LogDir", string.Empty).ToString();
                if (!Directory.Exists(logDir))
                {
                    throw new Exception("IMail LogDir is not a valid path.");
                }

                return logDir;
            }
        }
    }
}
