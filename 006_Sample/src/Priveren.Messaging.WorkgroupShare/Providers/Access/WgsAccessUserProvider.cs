/*
 * Reads and writes rows of a Users table over ODBC through the single connection held by Source.
 * Read paths build a parameterized select, fill its one placeholder through
 * Source.SetRequiredParameter, then hand it to readUsers, which binds the connection inside a
 * TimedLock on it and maps every row with readUser. Writes build their command inline under the
 * same kind of lock. Each command calls Source.IncrementUsedTables(1) before it runs.
 */
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	public class WgsAccessUserProvider : WgsUserProvider
	{
		public WgsAccessUserProvider()
		{
		}

		/// <summary>
		/// The parameterless constructor leaves Source null, so Source must be set before any other
		/// member is called.
		/// </summary>
		public WgsAccessUserProvider(WgsAccessProviderSource accessSource)
		{
			Source = accessSource;
		}

		/// <summary>
		/// Ordinals of the columns in the select statements below; reordering either this enum or
		/// the select lists makes readUser read the wrong columns.
		/// </summary>
		private enum UsersField
		{
			Id,
			WMUserId,
			Name,
			Email,
			LoginName,
			Password
		}

		/// <summary>
		/// Parameter indexes passed to SetRequiredParameter; each query has one placeholder, so the
		/// index is 0.
		/// </summary>
		private enum GetUserParameters
		{
			LoginName,
		}

		private enum GetUserByIdParameters
		{
			Id,
		}

		public WgsAccessProviderSource Source
		{
			get;
			set;
		}

		/// <summary>
		/// Retrieves a user by login name.
		/// </summary>
		/// <param name="loginName">The login name of the user to retrieve.</param>
		/// <returns></returns>
		public override WgsUser GetItem(string loginName)
		{
			using (OdbcCommand command = createGetUserCommand())
			{
				Source.SetRequiredParameter(command, (int)GetUserParameters.LoginName, loginName);

				WgsUserCollection users = readUsers(command);
				// Only the first matching row is returned, and null when no row matches.
				return users.Count > 0 ? users[0] : null;
			}
		}

		/// <summary>
		/// Retrieves a user by user id.
		/// </summary>
		/// <param name="id">The unique id of the user to retrieve.</param>
		/// <returns></returns>
		public override WgsUser GetItem(int id)
		{
			using (OdbcCommand command = createGetUserByIdCommand())
			{
				Source.SetRequiredParameter(command, (int)GetUserByIdParameters.Id, id);

				WgsUserCollection users = readUsers(command);
				return users.Count > 0 ? users[0] : null;
			}
		}

		/// <summary>
		/// Retrieves all users from the provider source.
		/// </summary>
		public override WgsUserCollection GetItems()
		{
			using (OdbcCommand command = createGetUsersCommand())
			{
				return readUsers(command);
			}
		}

		/// <summary>
		/// Adds a user and returns the id of the new record.
		/// </summary>
		public override int AddUser(WgsUser user)
		{
			// The insert and the id lookup run inside one TimedLock scope on Source.Connection.
			using (TimedLock.Lock(Source.Connection))
			{
				using (OdbcCommand command = new OdbcCommand())
				{
					command.Connection = Source.Connection;
					// ODBC binds ? placeholders by position, so the Password value is added only
					// when the statement lists that column, and the AddWithValue calls must follow
					// the column order.
					if (user.Password != null)
						command.CommandText = "insert into Users ([Name], [Email], [LoginName], [Password], [WorkgroupShareUser]) values (?,?,?,?,?)";
					else
						command.CommandText = "insert into Users ([Name], [Email], [LoginName], [WorkgroupShareUser]) values (?,?,?,?)";
					command.Parameters.AddWithValue("Name", user.Name);
					command.Parameters.AddWithValue("Email", user.Email);
					command.Parameters.AddWithValue("LoginName", user.LoginName);
					if (user.Password != null)
						command.Parameters.AddWithValue("Password", user.Password);
					command.Parameters.AddWithValue("WorkgroupShareUser", true);
					Source.IncrementUsedTables(1);
					command.ExecuteNonQuery();
				}

				using (OdbcCommand command2 = new OdbcCommand())
				{
					command2.Connection = Source.Connection;

					// Returns the highest ID among rows with this name, email and login name; if
					// rows with IDs 7 and 12 both match, 12 is returned.
					command2.CommandText = "select max([ID]) from Users where [Name] = ? and [Email] = ? and [LoginName] = ?";
					command2.Parameters.AddWithValue("Name", user.Name);
					command2.Parameters.AddWithValue("Email", user.Email);
					command2.Parameters.AddWithValue("LoginName", user.LoginName);
					Source.IncrementUsedTables(1);

					// When no row matches, max yields a database null and this cast throws
					// InvalidCastException.
					int id = (int)command2.ExecuteScalar();
					return id;
				}
			}
		}

		/// <summary>
		/// Updates the name, login name and, when set, the password of a user.
		/// </summary>
		public override void UpdateUser(WgsUser user)
		{
			using (TimedLock.Lock(Source.Connection))
			{
				using (OdbcCommand command = new OdbcCommand())
				{
					command.Connection = Source.Connection;
					// Email is never changed here, and a null Password keeps the stored password
					// because the column is left out of the statement.
					if (user.Password != null)
						command.CommandText = "update Users set [Name] = ?, [LoginName] = ?, [Password] = ? where [ID] = ?";
					else
						command.CommandText = "update Users set [Name] = ?, [LoginName] = ? where [ID] = ?";
					command.Parameters.AddWithValue("Name", user.Name);
					command.Parameters.AddWithValue("LoginName", user.LoginName);
					if (user.Password != null)
						command.Parameters.AddWithValue("Password", user.Password);
					command.Parameters.AddWithValue("ID", user.Id);
					Source.IncrementUsedTables(1);
					command.ExecuteNonQuery();
				}
			}
		}

		#region Helper Methods
		private OdbcCommand createGetUserCommand()
		{
			// The parameter is declared here without a value; GetItem fills it by index before the
			// command runs.
			OdbcCommand command = new OdbcCommand("select Id, WMUserId, Name, Email, LoginName, Password from Users where (LoginName = ?)");
			Source.AddParameter(command, "LoginName", OdbcType.VarChar);
			return command;
		}

		private OdbcCommand createGetUserByIdCommand()
		{
			OdbcCommand command = new OdbcCommand("select Id, WMUserId, Name, Email, LoginName, Password from Users where (ID = ?)");
			Source.AddParameter(command, "Id", OdbcType.Int);
			return command;
		}

		private OdbcCommand createGetUsersCommand()
		{
			OdbcCommand command = new OdbcCommand("select Id, WMUserId, Name, Email, LoginName, Password from Users");
			return command;
		}

		/// <summary>
		/// Commands arrive without a connection, so it is bound here under the lock, and the reader
		/// is read to the end before the lock is released.
		/// </summary>
		private WgsUserCollection readUsers(OdbcCommand command)
		{
			WgsUserCollection users = new WgsUserCollection();

			using (TimedLock.Lock(Source.Connection))
			{
				command.Connection = Source.Connection;
				Source.IncrementUsedTables(1);

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						WgsUser user = new WgsUser();
						readUser(reader, user);

						users.Add(user);
					}
				}
			}

			return users;
		}

		/// <summary>
		/// Id is read without a null check; WMUserID is set to null for a database null, while
		/// Name, Email and LoginName keep the values of the new WgsUser when their column is null.
		/// </summary>
		private void readUser(OdbcDataReader reader, WgsUser user)
		{
			user.Id = reader.GetInt32((int)UsersField.Id);

			if (!reader.IsDBNull((int)UsersField.WMUserId))
				user.WMUserID = reader.GetInt32((int)UsersField.WMUserId);
			else
				user.WMUserID = null;

			if (!reader.IsDBNull((int)UsersField.Name))
				user.Name = reader.GetString((int)UsersField.Name);

			if (!reader.IsDBNull((int)UsersField.Email))
				user.Email = reader.GetString((int)UsersField.Email);

			if (!reader.IsDBNull((int)UsersField.LoginName))
				user.LoginName = reader.GetString((int)UsersField.LoginName);
		}
		#endregion
	}
}
