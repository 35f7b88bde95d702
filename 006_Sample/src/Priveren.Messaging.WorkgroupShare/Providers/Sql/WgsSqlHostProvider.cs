/*
 * Renames the host part of user logins and emails in the Users table with one parameterized
 * UPDATE. The enum lists the five parameters in the order of the "?" markers. It supplies the
 * parameter names when the command is built and the positions when values are set. RenameHost
 * builds the command, attaches an acquired connection, sets the values and runs it.
 */
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    class WgsSqlHostProvider : WgsHostProvider
    {

        #region Internal data

        /// <summary>
        /// Member order must match the "?" order in the SQL, because each member serves as a
        /// parameter name and, cast to int, as its position.
        /// </summary>
        private enum RenameHostParameters
        {
            oldHost1,
            newHost1,
            oldHost2,
            newHost2,
            oldHost3

        }

        #endregion

        #region constructors




        /// <summary>
        /// Constructor for sql provider implementation.
        /// </summary>
        public WgsSqlHostProvider()
        {
        }


        /// <summary>
        /// Constructor for sql provider implementation.
        /// </summary>
        /// <param name="Source">the provider setting used for the sql provider.</param>
        public WgsSqlHostProvider(WgsSqlProviderSource Source)
        {
            this.Source = Source;
        }
        #endregion

        public WgsSqlProviderSource Source { get; set; }

        #region Helper methods for creating ODBC commands

        private OdbcCommand createRenameHostCommand()
        {
            // LoginName and Email each have "@old" replaced by "@new" throughout the string. Only
            // rows whose LoginName matches the LIKE pattern are touched.
            string commandString = @"
				UPDATE	Users
				SET		LoginName = Replace(Users.Loginname, ?, ?), Email = Replace(Users.Email, ?, ?)
				WHERE	(LoginName LIKE ?)";

            OdbcCommand cmd = new OdbcCommand(commandString);
            // The LoginName parameters are VarChar, and the Email parameters are NVarChar.
            Source.AddParameter(cmd, RenameHostParameters.oldHost1.ToString(), OdbcType.VarChar);
            Source.AddParameter(cmd, RenameHostParameters.newHost1.ToString(), OdbcType.VarChar);
            Source.AddParameter(cmd, RenameHostParameters.oldHost2.ToString(), OdbcType.NVarChar);
            Source.AddParameter(cmd, RenameHostParameters.newHost2.ToString(), OdbcType.NVarChar);
            Source.AddParameter(cmd, RenameHostParameters.oldHost3.ToString(), OdbcType.VarChar);

            return cmd;
        }
        #endregion

        /// <summary>
        /// Rename the host for all provider users whose host is oldHost
        /// </summary>
        /// <param name="oldHost">the host to replace.</param>
        /// <param name="newHost">the new host.</param>

        public override void RenameHost(string oldHost, string newHost)
        {

            using (OdbcCommand cmd = createRenameHostCommand())
            using (var cnxn = Source.Connections.AcquireDisposable())
            {
                cmd.Connection = cnxn.Item;

                Source.SetRequiredParameter(cmd, (int)RenameHostParameters.oldHost1, "@" + oldHost);
                Source.SetRequiredParameter(cmd, (int)RenameHostParameters.newHost1, "@" + newHost);
                Source.SetRequiredParameter(cmd, (int)RenameHostParameters.oldHost2, "@" + oldHost);
                Source.SetRequiredParameter(cmd, (int)RenameHostParameters.newHost2, "@" + newHost);
                // "%@" + oldHost matches logins ending in "@a.org". Email is rewritten only on
                // those rows.
                Source.SetRequiredParameter(cmd, (int)RenameHostParameters.oldHost3, "%@" + oldHost);

                // The number of renamed rows is not returned.
                cmd.ExecuteNonQuery(); // Execute the command

            }
        }

    }
}
