/*
 * Renames a mail host in the Users table of an Access database over ODBC by rewriting the host
 * suffix of each LoginName and then of each Email. For each column, RenameHost builds a new
 * parameterized UPDATE, binds the old and new host to its seven positional placeholders, and runs
 * it while holding a TimedLock on Source.Connection. Source must be set before RenameHost is
 * called.
 */
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	internal class WgsAccessHostProvider: WgsHostProvider
	{
		/// <summary>
		/// Positions of the seven ? placeholders in each rename statement, in SQL order. ODBC binds
		/// by position, so the order in which parameters are added decides which value fills which
		/// slot. Only newHostname takes the new host; the other six take the old one.
		/// </summary>
		private enum RenameHostParameters
		{
			oldHostname = 0,
			newHostname = 1,
			oldHostname2 = 2,
			oldHostname3 = 3,
			oldHostname4 = 4,
			oldHostname5 = 5,
			oldHostname6 = 6
		}
		public WgsAccessHostProvider()
		{
		}

		public WgsAccessHostProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		/// <summary>
		/// Left null by the parameterless constructor; it must be assigned before RenameHost runs,
		/// since every step reads Source.Connection.
		/// </summary>
		public WgsAccessProviderSource Source
		{
			set;
			get;
		}

		#region Command instance generating methods



		OdbcCommand getLoginNameRenameHost()
		{
			string sql = @"
			UPDATE Users 
				SET LoginName = MID(LoginName, 1, INSTR(LoginName, ?) - 1) + ? + 
				MID(LoginName, 
					INSTR(LoginName, ?) + LEN(?), 
					LEN(LoginName))
				WHERE INSTR(LoginName, ?) > 0 AND INSTR(LoginName, ?) + LEN(?) = LEN(LoginName) + 1";

			OdbcCommand command = new OdbcCommand(sql);
			Source.AddParameter(command, RenameHostParameters.oldHostname.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.newHostname.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname2.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname3.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname4.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname5.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname6.ToString(), OdbcType.NVarChar);
			return command;
		}

		/// <summary>
		/// Performs the same suffix rewrite on the Email column, with the same placeholder layout.
		/// </summary>
		OdbcCommand getEmailRenameHost()
		{
			string sql = @"
			UPDATE Users 
				SET Email = MID(Email, 1, INSTR(Email, ?) - 1) + ? + 
				MID(Email, 
					INSTR(Email, ?) + LEN(?), 
					LEN(Email))
				WHERE INSTR(Email, ?) > 0 AND INSTR(Email, ?) + LEN(?) = LEN(Email) + 1";

			OdbcCommand command = new OdbcCommand(sql);
			Source.AddParameter(command, RenameHostParameters.oldHostname.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.newHostname.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname2.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname3.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname4.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname5.ToString(), OdbcType.NVarChar);
			Source.AddParameter(command, RenameHostParameters.oldHostname6.ToString(), OdbcType.NVarChar);
			return command;
		}

		#endregion

		public override void RenameHost(string oldHost, string newHost)
		{
			
			// The '@' prefix makes the match cover the whole part after the separator, so renaming
			// 'alpha' leaves 'u1@xalpha' untouched.
			oldHost = "@" + oldHost;
			newHost = "@" + newHost;
			//Update User LOGINNAME
			using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				using (OdbcCommand renameLoginNameHostCommand = getLoginNameRenameHost())
				{
					renameLoginNameHostCommand.Connection = Source.Connection;
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname, oldHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.newHostname, newHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname2, oldHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname3, oldHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname4, oldHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname5, oldHost);
					Source.SetRequiredParameter(renameLoginNameHostCommand, (int)RenameHostParameters.oldHostname6, oldHost);
					Source.IncrementUsedTables(1);
					renameLoginNameHostCommand.ExecuteNonQuery();
				}
			}

			//Update User EMAIL
			using (TimedLock lc = TimedLock.Lock(Source.Connection))
			{
				using (OdbcCommand renameEmailHostCommand = getEmailRenameHost())
				{
					renameEmailHostCommand.Connection = Source.Connection;
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname, oldHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.newHostname, newHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname2, oldHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname3, oldHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname4, oldHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname5, oldHost);
					Source.SetRequiredParameter(renameEmailHostCommand, (int)RenameHostParameters.oldHostname6, oldHost);
					Source.IncrementUsedTables(1);
					renameEmailHostCommand.ExecuteNonQuery();
				}
			}
        }
	}
}
