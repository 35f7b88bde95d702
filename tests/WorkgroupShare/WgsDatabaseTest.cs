using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using Priveren.Messaging.WorkgroupShare.Providers;
using Xunit;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    /// <summary>
    /// Base of tests that run the providers on a fresh SQLite database made from the shipped schema
    /// (the stand-in for SQL Server and Access), opened through WgsProviderSourceFactory as a caller does.
    /// </summary>
    public abstract class WgsDatabaseTest : TempDirectoryTest
    {
        private WgsProviderSource source;

        /// <summary>
        /// Execute and the provider source both open the same database file through this ODBC
        /// string.
        /// </summary>
        protected string ConnectionString
        {
            get { return "Driver=SQLite3;Database=" + Path.Combine(this.Dir, "wgs.db"); }
        }

        /// <summary>
        /// Creates the database and opens a source of the given type on it.
        /// </summary>
        protected WgsProviderSource Open(Type sourceType)
        {
            // as the README says: sqlite3 <file> < WorkgroupShare.sql
            var info = new ProcessStartInfo("sqlite3", "\"" + Path.Combine(this.Dir, "wgs.db") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            // The schema script is fed on standard input and the test waits for it, so the tables
            // exist before any source opens the file. A non-zero exit fails the test at this
            // point.
            using (Process sqlite = Process.Start(info))
            {
                sqlite.StandardInput.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkgroupShare.sql")));
                // Closing standard input ends the script. Without it, sqlite3 keeps waiting for
                // input and WaitForExit never returns.
                sqlite.StandardInput.Close();
                sqlite.WaitForExit();
                Assert.Equal(0, sqlite.ExitCode);
            }

            // the factory keeps one source a type: forget those of earlier tests
            WgsProviderSourceFactory.ProviderSources = null;
            // Both cached maps are cleared, so no source or connection points at an earlier test's
            // database.
            WgsProviderSourceFactory.ProviderConnections = null;
            this.source = WgsProviderSourceFactory.GetProviderSource(sourceType, this.ConnectionString);
            this.source.Open();
            return this.source;
        }

        /// <summary>
        /// Runs plain SQL on the database, beside the providers.
        /// </summary>
        protected void Execute(string sql)
        {
            // Each call opens its own connection, apart from the provider source's.
            using (var connection = new OdbcConnection(this.ConnectionString))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public override void Dispose()
        {
            // The source is null when Open was never called. It is closed before the base's
            // cleanup runs.
            this.source?.Dispose();
            base.Dispose();
        }
    }
}
