/*
 * Tests LogParser over a small SMTP log written to a temp file: DoGeneralSearch makes one result
 * row per matching message id and records each session's line offsets, and honours a result limit,
 * cancellation and progress events, while DoDetailsIDSearch gathers every line of one message or
 * session. Search rewrites the file before each search, and Offsets recomputes byte positions from
 * the CRLF-ended lines so expected indexes follow the data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Priveren.Messaging.Utilities.Log_Parsing;
using Xunit;

namespace Priveren.Messaging.Tests.Utilities
{
    public class LogParserTests : TempDirectoryTest
    {
        // "MM:DD HH:MM SERVICE(id)": the id (16 chars, session id at 4..11) follows the '(' at column 17
        static readonly string[] LogLines =
        {
            "01:15 10:30 SMTPD(00000A1B2C3D0001) connect from relay.example.org",
            "01:15 10:30 SMTPD(00000A1B2C3D0001) MAIL FROM:<carol@example.org>",
            "01:15 10:30 SMTPD(00000A1B2C3D0002) MAIL FROM:<alice@example.com>",
            "01:15 10:30 SMTPD(00000A1B2C3D0002) RCPT TO:<bob@example.net>",
            "01:15 10:31 SMTPD(00000A1B2C3D0002) authenticated alice@example.com, LOGIN",
            "01:15 10:31 SMTPD(00000A1B2C3D0002) delivery status=1",
            "01:15 10:32 SMTPD(00000B0B0B0B0001) MAIL FROM:<dave@example.com>",
            "01:15 10:33 SMTPD(0000000000000001) MAIL FROM:<alice@example.com>",
            "01:15 10:34 POP3D(00000C0C0C0C0001) USER alice@example.com",
            "01:15 10:35 SMTPD(00000E0E0E0E0001) authenticated erin@example.com",
        };

        /// <summary>
        /// The text search pattern matches lower-case text, so it ignores case, while the regex
        /// keeps only .com senders; the expected ids leave out the POP3D line's id and
        /// 0000000000000001, although lines of both match.
        /// </summary>
        [Theory]
        [InlineData(true, "ALICE", "00000A1B2C3D0002", "0A1B2C3D")]
        [InlineData(false, @"FROM:<\w+@example\.com>", "00000A1B2C3D0002 00000B0B0B0B0001", "0A1B2C3D 0B0B0B0B")]
        public void DoGeneralSearch_KeepsMessagesWithAMatchingSmtpLine(bool textSearch, string pattern, string ids, string sessions)
        {
            LogSearch search = this.Search(pattern);
            LogParser.DoGeneralSearch(search, textSearch, false);

            Assert.Equal(ids.Split(' '), Ids(search));
            // SessionIDs is keyed by the eight characters from index 4 of each message id, e.g.
            // 00000A1B2C3D0002 gives 0A1B2C3D.
            Assert.Equal(sessions.Split(' '), search.SessionIDs.Keys);
            DataRow row = search.Results.Tables[0].Rows.Find("00000A1B2C3D0002");
            // The first six columns are session id, message id, sender, recipient, authenticated
            // user and the delivery text the parser gives "delivery status=1".
            Assert.Equal(new object[] { "0A1B2C3D", "00000A1B2C3D0002", "<alice@example.com>", "<bob@example.net>", "alice@example.com", "delivered_successfully" }, row.ItemArray.Take(6));
            Assert.Equal(Offsets(2, 6), ((List<Misc.LogMsgIndexes>)row[Misc.dataIndex]).Select(index => index.Start));
            Assert.Equal(Offsets(0, 6), search.SessionIDs["0A1B2C3D"].Select(index => index.Start));
        }

        [Fact]
        public void DoGeneralSearch_TakesTheUserOfAnAuthenticatedLineWithoutComma()
        {
            // The pattern matches only the last line, whose "authenticated" text has no ", LOGIN"
            // part; the user column (index 4) must still get the whole address.
            LogSearch search = this.Search("erin");
            LogParser.DoGeneralSearch(search, true, false);

            Assert.Equal("erin@example.com", search.Results.Tables[0].Rows.Find("00000E0E0E0E0001")[4]);
        }

        [Fact]
        public void DoGeneralSearch_StopsAtResultsLimitOrOnCancel()
        {
            LogSearch search = this.Search(@"FROM:<\w+@example\.com>");
            // With a limit of 1 only message 0002, the first match, is kept, and its data list
            // holds just the one matching line.
            search.ResultsLimit = 1;
            LogParser.DoGeneralSearch(search, false, false);
            Assert.Equal(new[] { "00000A1B2C3D0002" }, Ids(search));
            Assert.Single((List<Misc.LogMsgIndexes>)search.Results.Tables[0].Rows[0][Misc.dataIndex]);

            // CancelSearch is set before the call, so no message is returned even though the limit
            // no longer stops the search.
            search.ResultsLimit = -1;
            search.CancelSearch = true;
            LogParser.DoGeneralSearch(search, false, true);
            Assert.Empty(Ids(search));
        }

        [Fact]
        public void DoGeneralSearch_RaisesIncreasingProgressUpTo100()
        {
            LogSearch search = this.Search("alice");
            var progress = new List<int>();
            search.SearchProgressIncreased += e => progress.Add(e.Progess);
            LogParser.DoGeneralSearch(search, true, true);

            long length = new FileInfo(search.PathToLogFile).Length;
            // Offsets(1, 11) gives the end of each of the 10 lines; each becomes round(end × 100 /
            // file length) and Distinct drops repeats, so the last event, at the file's end, is
            // 100.
            Assert.Equal(Offsets(1, LogLines.Length + 1).Select(end => (int)Math.Round(end * 100.0 / length)).Distinct(), progress);
            Assert.Equal(100, progress.Last());
        }

        [Theory]
        [InlineData(LogSearchType.MessageID, "00000A1B2C3D0002", 2)]
        [InlineData(LogSearchType.SessionID, "0A1B2C3D", 0)]
        public void DoDetailsIDSearch_CollectsLinesOfTheId(LogSearchType type, string id, int first)
        {
            LogSearch search = this.Search(id);
            search.SearchType = type;
            LogParser.DoDetailsIDSearch(search, true);

            Assert.Equal(LogLines.Take(6).Skip(first), search.Lines);
            Assert.Equal(100, search.SearchProgress);
        }

        [Fact]
        public void Searches_RejectMissingSearchFileOrId()
        {
            // A null search fails with NullReferenceException and a missing file with
            // FileNotFoundException; an empty SearchText gets a plain Exception with exactly this
            // message.
            Assert.Throws<NullReferenceException>(() => LogParser.DoGeneralSearch(null, true, false));
            Assert.Throws<FileNotFoundException>(() => LogParser.DoGeneralSearch(new LogSearch { PathToLogFile = Path.Combine(this.Dir, "none.log") }, true, false));
            Assert.Equal("LogSearchObject.SearchText can't be null or empty.", Assert.Throws<Exception>(() => LogParser.DoDetailsIDSearch(this.Search(string.Empty), false)).Message);
        }

        LogSearch Search(string pattern)
        {
            string path = Path.Combine(this.Dir, "smtp.log");
            // Rewritten before each search so every call reads the same ten CRLF-ended ASCII
            // lines, which the Offsets arithmetic relies on.
            File.WriteAllText(path, string.Join("\r\n", LogLines) + "\r\n", Encoding.ASCII);
            return new LogSearch { PathToLogFile = path, SearchText = pattern, SearchRegex = new Regex(pattern) };
        }

        static IEnumerable<string> Ids(LogSearch search)
        {
            // Message ids of the result rows in row order, read from the Misc.ThreadIDIndex
            // column.
            return search.Results.Tables[0].Rows.Cast<DataRow>().Select(row => (string)row[Misc.ThreadIDIndex]);
        }

        // the byte offset in the file of each line from..to-1 (lines end in CRLF)
        static IEnumerable<long> Offsets(int from, int to)
        {
            // Sums length plus 2 for each line before n, e.g. n = 1 gives 66 + 2 = 68, where the
            // second line starts.
            return Enumerable.Range(from, to - from).Select(n => (long)LogLines.Take(n).Sum(line => line.Length + 2));
        }
    }
}
