namespace Priveren.Messaging.Utilities.Log_Parsing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The type of search to do
    /// </summary>
    public enum LogSearchType
    {
        /// <summary>
        /// DoDetailsIDSearch only acts on MessageID and SessionID.
        /// </summary>
        None,
        General,
        MessageID,
        SessionID,
        Partial
    }


    /// <summary>
    /// Defines a search to perfom on a log file
    /// </summary>
    public class LogSearch
    {
        /// <summary>
        /// The path to the log file you want to use
        /// </summary>
        private string pathToLogFile;
        public string PathToLogFile
        {
            get { return pathToLogFile; }
            set { pathToLogFile = value; }
        }

        /// <summary>
        /// Text you want to search for.
        /// Needed for General and SessionID searches.
        /// </summary>
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; }
        }

        /// <summary>
        /// A reular expression to search for in the log file.
        /// </summary>
        private Regex searchRegex;
        public Regex SearchRegex
        {
            get { return searchRegex; }
            set { searchRegex = value; }
        }

        /// <summary>
        /// The type of search to perform
        /// </summary>
        private LogSearchType searchType;
        public LogSearchType SearchType
        {
            get { return searchType; }
            set { searchType = value; }
        }

        /// <summary>
        /// Set true to cancel the search in progress.
        /// </summary>
        private bool cancelSearch;
        public bool CancelSearch
        {
            get { return cancelSearch; }
            set { cancelSearch = value; }
        }

        /// <summary>
        /// The maximum number of results to return. Default is -1 (for no limit)
        /// </summary>
        private int resultsLimit = -1;
        /// <summary>
        /// DoGeneralSearch stops once this many message IDs have matched; it counts messages, not
        /// lines.
        /// </summary>
        public int ResultsLimit
        {
            get { return resultsLimit; }
            set { resultsLimit = value; }
        }

        /// <summary>
        /// The results from a general log search.
        /// Access by calling LogSearchObject.Results.Tables[0].Rows[i].Field<string>(int);
        /// </summary>
        private DataSet results;
        public DataSet Results
        {
            get { return results; }
            set { results = value; }
        }

        /// <summary>
        /// The results from a SessionID search (only for session ID searches)
        /// </summary>
        private List<string> lines;
        public List<string> Lines
        {
            get { return lines; }
            set { lines = value; }
        }

        /// <summary>
        /// Contains a dictionary of SessionIDs and their corspodning list of indices through the log file.
        /// </summary>
        private Dictionary<string, List<Misc.LogMsgIndexes>> sessionIDs;
        public Dictionary<string, List<Misc.LogMsgIndexes>> SessionIDs
        {
            get { return sessionIDs; }
            set { sessionIDs = value; }
        }

        /// <summary>
        /// 0-100 based upon current progress. Don't edit this directly. Subscribe to the 
        /// SearchProgressIncreased event instead.
        /// </summary>
        private int searchProgress;
        public int SearchProgress
        {
            get { return searchProgress; }
            // Values outside 0 to 100 are ignored. A lower value in range is stored without an
            // event, so a later rise fires again; DoGeneralSearch sets 0 at the start for this.
            set 
            {
                // Don't do old progress
                if (value >= 0 && value <= 100)
                {
                    if (value > searchProgress)
                    {
                        // Handlers run synchronously on the thread that set the value, normally
                        // the search thread.
                        DispatchSearchProgressIncreased(value);
                    }
                    searchProgress = value;
                } 
            }
        }

        /// <summary>
        /// The SearchProgressIncreased event delegate
        /// </summary>
        private LogSearchProgressDelegate SearchProgressIncreasedEvent;

        /// <summary>
        /// A SearchProgressIncreased event to subscribe to.
        /// </summary>
        public event LogSearchProgressDelegate SearchProgressIncreased
        {
            add
            {
                // Lock-free subscribe: the combined delegate is swapped in only if the field still
                // holds the delegate read, otherwise the loop retries with the current one.
                LogSearchProgressDelegate eventHandle = SearchProgressIncreasedEvent;
                LogSearchProgressDelegate prevHandle;
                LogSearchProgressDelegate newHandle;
                do
                {
                    prevHandle = eventHandle;
                    newHandle = (LogSearchProgressDelegate)Delegate.Combine(prevHandle, value);
                    eventHandle = System.Threading.Interlocked.CompareExchange(ref SearchProgressIncreasedEvent, newHandle, prevHandle);
                } while (eventHandle != prevHandle);
            }
            remove
            {
                // Same compare-and-swap loop as add, removing the handler instead.
                LogSearchProgressDelegate eventHandle = SearchProgressIncreasedEvent;
                LogSearchProgressDelegate prevHandle;
                LogSearchProgressDelegate newHandle;
                do
                {
                    prevHandle = eventHandle;
                    newHandle = (LogSearchProgressDelegate)Delegate.Remove(prevHandle, value);
                    eventHandle = System.Threading.Interlocked.CompareExchange(ref SearchProgressIncreasedEvent, newHandle, prevHandle);
                } while (eventHandle != prevHandle);
            }
        }

        /// <summary>
        /// Subscribes to the SearchProgressIncreased event
        /// </summary>
        /// <param name="eventHandler">The delegate for the event handler.</param>
        public void SubscribeSearchProgressIncreased(LogSearchProgressDelegate eventHandler)
        {
            this.SearchProgressIncreased += eventHandler;
        }

        /// <summary>
        /// Unsubscribes from the SearchProgressIncreased event
        /// </summary>
        /// <param name="eventHandler">The delegate for the event handler.</param>
        public void UnSubscribeSearchProgressIncreased(LogSearchProgressDelegate eventHandler)
        {
            this.SearchProgressIncreased -= eventHandler;
        }

        /// <summary>
        /// Calls the event handler for the event
        /// </summary>
        /// <param name="Progress">The progress to utilize</param>
        public void DispatchSearchProgressIncreased(int Progress)
        {
            if (null != this.SearchProgressIncreasedEvent)
                this.SearchProgressIncreasedEvent(new LogSearchProgressEventArgs(Progress));
        }
    }

    /// <summary>
    /// An EventArgs class for the search progress.
    /// </summary>
    public class LogSearchProgressEventArgs : EventArgs
    {
        /// <summary>
        /// An interger 0-100 indicating our search progress.
        /// </summary>
        private int progess;
        public int Progess
        {
            get { return progess; }
        }

        /// <summary>
        /// Contructs a progress object
        /// </summary>
        /// <param name="Progress">An interger 0-100 indicating our search progress.</param>
        public LogSearchProgressEventArgs(int Progress)
        {
            progess = Progress;
        }
    }

    /// <summary>
    /// The definition for an event handler.
    /// </summary>
    /// <param name="EventArgs"></param>
    public delegate void LogSearchProgressDelegate(LogSearchProgressEventArgs EventArgs);
}
