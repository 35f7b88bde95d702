namespace Priveren.Messaging.Utilities.Log_Parsing
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.IO;
    using System.Data;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Contains the main method for parsing log file paths from a given path of a 
    /// log file
    /// </summary>
    public class LogParser
    {
        /// <summary>
        /// Perform a general search on through an IMail log file
        /// </summary>
        /// <param name="LogSearchObject">The LogSearch object defining this search.</param>
        /// <param name="DoTextSearch">If true, the Regex defined in LogSearchObject will not be used. Instead it will look for THE first match of 
        /// the text defined in LogSearchObject.SearchText in each line of text.</param>
        /// <param name="ThrowProgressEvents">If true, progress events will be thrown</param>
        public static void DoGeneralSearch(LogSearch LogSearchObject, bool DoTextSearch, bool ThrowProgressEvents)
        {
            if (LogSearchObject == null)
            {
                throw new NullReferenceException("LogSearchObject can't be null.");
            }
            if (!File.Exists(LogSearchObject.PathToLogFile))
            {
                throw new FileNotFoundException("LogSearchObject.PathToLogFile must be a valid file path.");
            }


            // Positions are counted as line length plus 2, which assumes one byte per character
            // and CRLF line endings; the offsets stored in LogMsgIndexes depend on both.
            using (StreamReader reader = new StreamReader(LogSearchObject.PathToLogFile, Encoding.ASCII))
            {
                // The current line of the log
                string lineOfText = null;

                // Stream position for progress calculating
                double streamPosition = 0;

                int currProgress = 0;

                int numResultsAdded = 0;

                // For messages:    key -> message ID              value -> whether a line matched
                var messages = new Dictionary<string, bool>();

                // For sessions:    key -> session ID              value -> whether a line matched
                var sessions = new Dictionary<string, bool>();

                StringComparer comparer = StringComparer.Create(CultureInfo.InvariantCulture, true);

                // Reset the results
                if (LogSearchObject.Results == null)
                {
                    LogSearchObject.Results = new DataSet();
                }
                else
                {
                    // Rows and tables are cleared so every search rebuilds the single result table
                    // from scratch.
                    LogSearchObject.Results.Clear();
                    LogSearchObject.Results.Tables.Clear();
                }

                if (LogSearchObject.SessionIDs == null)
                    LogSearchObject.SessionIDs = new Dictionary<string, List<Misc.LogMsgIndexes>>();
                else
                    LogSearchObject.SessionIDs.Clear();

                if (ThrowProgressEvents)
                    LogSearchObject.SearchProgress = 0;

                LogSearchObject.Results.Tables.Add();

                // Column order must match the index constants in Misc.
                LogSearchObject.Results.Tables[0].Columns.Add("Session ID", Type.GetType("System.String"));              //0
                LogSearchObject.Results.Tables[0].Columns.Add("Thread ID", Type.GetType("System.String"));               //1
                LogSearchObject.Results.Tables[0].Columns.Add("Mail From", Type.GetType("System.String"));               //2
                LogSearchObject.Results.Tables[0].Columns.Add("RCPT To", Type.GetType("System.String"));                //3
                LogSearchObject.Results.Tables[0].Columns.Add("Authenticated User", Type.GetType("System.String"));     //4
                LogSearchObject.Results.Tables[0].Columns.Add("Status", Type.GetType("System.String"));                 //5
                LogSearchObject.Results.Tables[0].Columns.Add("Date/Time", Type.GetType("System.String"));               //6
                LogSearchObject.Results.Tables[0].Columns.Add("rawData", Type.GetType("System.Object"));                 //7

                // The key is column 1, which holds the message ID, so Rows.Find(messageID) locates
                // the row and all lines of one message share it.
                LogSearchObject.Results.Tables[0].PrimaryKey = new DataColumn[] { LogSearchObject.Results.Tables[0].Columns[1] };


                // Loop through every line of the log
                while (reader.Peek() >= 0)
                {
                    lineOfText = reader.ReadLine();

                    string messageID = null;
                    string sessionID = null;

                    // Get message ID and session ID
                    try
                    {
                        // The message ID is the 16 characters after the first '('. IndexOf returns
                        // -1 when there is no '(', so the ID is then read from the start of the
                        // line. The session ID is characters 4 to 11 of the message ID. A line too
                        // short for this throws and is skipped, though it still counts toward the
                        // stream position.
                        messageID = lineOfText.Substring(lineOfText.IndexOf("(") + 1, 16);
                        sessionID = messageID.Substring(4, 8);
                    }
                    catch { }

                    if (messageID != null && messageID.Length == 16)
                    {
                        // check if the line is valid
                        bool isLineValid = IsLineValid(lineOfText, sessionID, DoTextSearch, LogSearchObject);

                        // check for known message ID and session ID
                        bool sessionidexist = messages.ContainsKey(messageID);
                        // As used here, sessionidexist tests the messages map and messageIDexist
                        // tests the sessions map.
                        bool messageIDexist = sessions.ContainsKey(sessionID);

                        // If valid and the message ID does not already exist, then add it.
                        // Else if it does exist, but doesn't yet have a valid entry, if so, make it valid.

                        // if new message id
                        if (!isLineValid && !sessionidexist)
                        {
                            // don't want this session/message.
                            messages.Add(messageID, false);
                            
                            // add only if it is not already there
                            if (!messageIDexist)
                                sessions.Add(sessionID, false);
                        }
                        // if valid and a new message id
                        else if (isLineValid && !sessionidexist)
                        {
                            messages.Add(messageID, true);

                            // add only if it is not already there
                            if(!messageIDexist)
                                sessions.Add(sessionID, true);
                            else
                                sessions[sessionID] = true;

                            // numResultsAdded counts each message ID once, the first time one of
                            // its lines matches.
                            numResultsAdded++;
                        }
                        // if how the line is valid
                        else if (isLineValid)
                        {
                            // if message id exists and is not valid
                            if (sessionidexist && messages[messageID] == false)
                            {
                                // then make it valid
                                messages[messageID] = true;
                                // A later matching line upgrades both the message and its session
                                // to matched.
                                if(messageIDexist)
                                    sessions[sessionID] = true;
                                numResultsAdded++;
                            }
                        }

                        // Finally, add the line for our results to use.
                        DataRow LogRow = LogSearchObject.Results.Tables[0].Rows.Find(messageID);
                        List<Misc.LogMsgIndexes> data = null;

                        bool rowAdded = false;

                        // If the row doesn't already exist
                        if (LogRow == null)
                        {
                            // Every line with an ID gets a row, matching or not; rows of messages
                            // that never match are removed after the loop.
                            rowAdded = true;
                            LogRow = LogSearchObject.Results.Tables[0].NewRow();
                            data = new List<Misc.LogMsgIndexes>();
                            LogRow[0] = sessionID;
                            LogRow[1] = messageID;
                        }

                        if (!LogSearchObject.SessionIDs.ContainsKey(sessionID))
                        {
                            List<Misc.LogMsgIndexes> LogIndexes = new List<Misc.LogMsgIndexes>();
                            LogSearchObject.SessionIDs.Add(sessionID, LogIndexes);
                        }

                        Misc.LogMsgIndexes tempLogIndex = new Misc.LogMsgIndexes();
                        // Start is the byte offset of the line in the file; Length includes the
                        // 2-byte line terminator.
                        tempLogIndex.Start = (long)streamPosition;
                        tempLogIndex.Length = lineOfText.Length + 2;
                        // The same index object goes to the session list and to the row's rawData
                        // list.
                        LogSearchObject.SessionIDs[sessionID].Add(tempLogIndex);

                        //ff the line has mail from in it
                        if (lineOfText.ToLower().Contains("mail from:"))
                        {
                            // The address is everything after the last colon in the line.
                            LogRow[2] = (lineOfText.Substring(lineOfText.LastIndexOf(':') + 1));
                        }
                        // if the line has rcpt to in it
                        else if (lineOfText.ToLower().Contains("rcpt to:"))
                        {
                            LogRow[3] = (lineOfText.Substring(lineOfText.LastIndexOf(':') + 1));
                        }
                        // if the line has authenticated in it
                        else if (lineOfText.ToLower().Contains(") authenticated "))
                        {
                            // 16 is the length of ") authenticated "; the user name runs to the
                            // next comma or to the end of the line.
                            int indexStart = lineOfText.ToLower().LastIndexOf(") authenticated ") + 16;
                            int indexEnd = lineOfText.IndexOf(',', indexStart);
                            LogRow[4] = (indexEnd < 0 ? lineOfText.Substring(indexStart) : lineOfText.Substring(indexStart, indexEnd - indexStart));
                        }
                        // if the line has status in it
                        else if (lineOfText.ToLower().Contains("status="))
                        {
                            // The last character must be a digit mapping to LogMsgStatus; anything
                            // else makes Convert throw, which ends the search with an exception.
                            LogRow[5] = (Misc.LogMsgStatus)Convert.ToInt32(lineOfText[lineOfText.Length - 1].ToString());
                        }

                        // DateTime
                        LogRow[6] = (lineOfText.Substring(0, 17).Replace(' ', '/'));

                        // Date/Time above takes the first 17 characters of every line, so it ends
                        // up holding the last line's timestamp. An existing row reuses its rawData
                        // list, so indexes accumulate in file order.
                        if (!rowAdded)
                        {
                            data = (List<Misc.LogMsgIndexes>)LogRow[7];
                        }
                        
                        data.Add(tempLogIndex);
                        LogRow[7] = data;

                        // add the new session/message if needed
                        if (rowAdded)
                        {
                            LogSearchObject.Results.Tables[0].Rows.Add(LogRow);
                        }
                    }

                    // Update stream position
                    streamPosition += lineOfText.Length + 2;

                    // Progress is the percentage of bytes read, e.g. 5,000 of 20,000 bytes gives
                    // 25. The setter only raises the event on an increase.
                    if (ThrowProgressEvents)
                    {
                        // Update progress, then throw event
                        currProgress = Convert.ToInt32(streamPosition * 100 / reader.BaseStream.Length);
                        if (currProgress > LogSearchObject.SearchProgress)
                        {
                            LogSearchObject.SearchProgress = currProgress;
                        }

                        // Check for cancellation
                        if (LogSearchObject.CancelSearch)
                        {
                            // Cancellation is only checked when progress events are enabled.
                            break;
                        }
                    }

                    // Check for results limit
                    if (numResultsAdded == LogSearchObject.ResultsLimit)
                    {
                        // The default limit of -1 is never reached, because the count starts at 0
                        // and only grows.
                        break;
                    }
                }

                string sessionID50 = string.Empty;
                // Remove all invalid lines
                foreach (var item in messages)
                {
                    // Messages that never had a matching line lose their row. Their session index
                    // list is dropped only if no message in that session matched.
                    if (!item.Value)
                    {
                        DataRow goingToBeRemoved = LogSearchObject.Results.Tables[0].Rows.Find(item.Key);
                        if (goingToBeRemoved != null)
                        {
                            LogSearchObject.Results.Tables[0].Rows.Remove(goingToBeRemoved);
                        }

                        // DO SOME CLEAN UP ON THE SESSION IDs. REMOVE UNECESSARY.
                        sessionID50 = item.Key.Substring(4, 8);

                        if (sessions[sessionID50] == false)
                        {
                            LogSearchObject.SessionIDs.Remove(sessionID50);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search for specific ID in the given log file
        /// </summary>
        /// <param name="LogSearchObject">The LogSearch object defining this search.</param>
        /// <param name="ThrowProgressEvents">If true, progress events will be thrown</param>
        public static void DoDetailsIDSearch(LogSearch LogSearchObject, bool ThrowProgressEvents)
        {
            if (LogSearchObject == null)
            {
                throw new NullReferenceException("LogSearchObject can't be null.");
            }
            if (!File.Exists(LogSearchObject.PathToLogFile))
            {
                throw new FileNotFoundException("LogSearchObject.PathToLogFile must be a valid file path.");
            }
            // Both ID search types compare against SearchText, so it is required.
            if (string.IsNullOrEmpty(LogSearchObject.SearchText))
            {
                throw new Exception("LogSearchObject.SearchText can't be null or empty.");
            }

            // This uses the reader's default encoding, unlike the ASCII reader in DoGeneralSearch.
            using (StreamReader reader = new StreamReader(LogSearchObject.PathToLogFile))
            {
                double streamPosition = 0;

                if (LogSearchObject.Lines == null)
                    LogSearchObject.Lines = new List<string>();
                else
                    LogSearchObject.Lines.Clear();

                while (reader.Peek() >= 0)
                {
                    string lineOfText = reader.ReadLine();
                    string stringToTest = String.Empty;
                    bool isMatch = false;

                    try
                    {
                        // Only MessageID and SessionID are handled; any other SearchType leaves
                        // Lines empty.
                        switch (LogSearchObject.SearchType) // check the type of the search to determine what we want to look at
                        {
                            case LogSearchType.MessageID:
                                // The message ID is taken from fixed columns 18 to 33 and the
                                // session ID from 22 to 29, i.e. characters 4 to 11 of the message
                                // ID. Contains allows partial IDs. Lines too short for Substring
                                // throw and are skipped.
                                stringToTest = lineOfText.Substring(18, 16); // bytes 18-34 are message IDs
                                if (stringToTest.Contains(LogSearchObject.SearchText))
                                    isMatch = true;
                                break;
                            case LogSearchType.SessionID:
                                stringToTest = lineOfText.Substring(22, 8); // bytes 22-30 art session IDs
                                if (stringToTest.Contains(LogSearchObject.SearchText))
                                    isMatch = true;
                                break;
                        }
                    }
                    catch { /* this probably means parsing didn't work, but just move on if it doesn't */ }

                    if (isMatch) // message id or session Id matchs what we are looking for
                    {
                        LogSearchObject.Lines.Add(lineOfText); // add it to our list of results
                    }

                    // The position is only tracked when progress events are on, since progress is
                    // its only use.
                    if (ThrowProgressEvents)
                    {
                        // Update stream position and progress, then throw event
                        streamPosition += lineOfText.Length + 2;
                        LogSearchObject.SearchProgress = Convert.ToInt32(streamPosition * 100 / reader.BaseStream.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the given string is a valid log file line
        /// </summary>
        /// <param name="Line">The line to check</param>
        /// <param name="SessionID">The SessionID found within that line</param>
        /// <returns></returns>
        private static bool IsLineValid(string Line, string SessionID, bool DoTextSearch, LogSearch LogSearchObject)
        {
            try
            {
                bool isValid = false;
                // Only index 2 is tested: it counts when it is ':' or a digit, and every other
                // index counts unconditionally. So numPasses reaches 5 exactly when the third
                // character is ':' or a digit, e.g. "12:34". Lines shorter than 5 characters throw
                // and are treated as invalid.
                int numPasses = 0;
                int validnumber;

                // For every character up to 5
                for (int i = 0; i < 5; i++)
                {
                    validnumber = 0;
                    // Check if ':'
                    if (Line[i] == ':' && i == 2)
                    {
                        numPasses++;
                        continue;
                    }

                    // Is a number?
                    else if (i == 2 && !Int32.TryParse(Line[i].ToString(), out validnumber))
                        continue;

                    numPasses++;
                }

                if (DoTextSearch)
                {
                    // A line must also pass the timestamp check, not carry the listed session ID,
                    // contain "SMTP", not start with "250", and contain SearchText, compared
                    // case-insensitively.
                    if (numPasses == 5 &&
                        SessionID != "00000000" &&
                        Line.Contains("SMTP") &&
                        Line.Substring(0, 3) != "250" &&
                        Line.ToLower().Contains(LogSearchObject.SearchText.ToLower()))
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                }
                else
                {
                    // Same rules as the text search, with SearchRegex deciding the match; a null
                    // regex throws and yields false.
                    if (
                        numPasses == 5 &&
                        SessionID != "00000000" &&
                        Line.Contains("SMTP") &&
                        Line.Substring(0, 3) != "250" &&
                        LogSearchObject.SearchRegex.IsMatch(Line))
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                return isValid;
            }
            catch
            {
                // Any exception, including a null SearchText or SearchRegex, means the line is not
                // valid.
                return false;
            }
        }
    }
}
