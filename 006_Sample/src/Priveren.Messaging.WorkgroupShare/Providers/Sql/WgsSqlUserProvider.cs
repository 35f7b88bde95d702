/*
 * Reads and writes user rows in a Users table over ODBC, borrowing a connection from the Source
 * pool for each call. Each lookup builds a parameterized command, attaches the borrowed
 * connection, fills its one parameter through Source and maps rows with readUser, whose column
 * ordinals must match the select lists in the helper methods. AddUser runs an insert and then a
 * max-ID query on the same borrowed connection to find the new row's ID.
 */
using System.Data;
using System.Data.Odbc;
using System.Text;

using Priveren.Messaging.WorkgroupShare;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    public class WgsSqlUserProvider : WgsUserProvider
    {
        /// <summary>
        /// Leaves Source null, so Source must be assigned before any data method runs, because each
        /// one dereferences Source.Connections.
        /// </summary>
        public WgsSqlUserProvider()
        {            
        }

        public WgsSqlUserProvider(WgsSqlProviderSource accessSource)
        {
            Source = accessSource;
        }

        /// <summary>
        /// Values are column ordinals in the select lists of the create helpers (Id is 0, up to
        /// Password at 5), so reordering a select list or this enum breaks readUser's mapping.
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
        /// Index 0 refers to the single placeholder that createGetUserCommand registers.
        /// </summary>
        private enum GetUserParameters
        {
            LoginName,
        }

        /// <summary>
        /// Index 0 refers to the single placeholder that createGetUserByIdCommand registers.
        /// </summary>
        private enum GetUserByIdParameters
        {
            Id,
        }

        private WgsSqlProviderSource source;

        public WgsSqlProviderSource Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }
        

        /// <summary>
        /// Retrieves a user by login name.
        /// </summary>
        /// <param name="loginName">The login name of the user to retrieve.</param>
        /// <returns></returns>
        public override WgsUser GetItem(string loginName)
        {
            WgsUser user = null;

            using (OdbcCommand command = createGetUserCommand())
            {
                // The using scope limits how long the pooled connection is held to this one query.
                using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
                {
                    command.Connection = connection.Item;                    

                    Source.SetRequiredParameter(command, (int)GetUserParameters.LoginName, loginName);

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        // Only the first returned row is used, so duplicate login names resolve to
                        // whichever row the driver returns first; no match leaves user null, and
                        // null is returned.
                        if (reader.Read())
                        {
                            user = new WgsUser();
                            readUser(reader, user);
                        }                        
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Retrieves a user by user id.
        /// </summary>
        /// <param name="id">The unique id of the user to retrieve.</param>
        /// <returns></returns>
        public override WgsUser GetItem(int id)
        {
            WgsUser user = null;

            using (OdbcCommand command = createGetUserByIdCommand())
            {
                using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
                {
                    command.Connection = connection.Item;                    

                    // The int id fills the parameter registered as OdbcType.Int by
                    // createGetUserByIdCommand.
                    Source.SetRequiredParameter(command, (int)GetUserByIdParameters.Id, id);

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            user = new WgsUser();
                            readUser(reader, user);
                        }
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Retrieves all users from the provider source. 
        /// </summary>        
        public override WgsUserCollection GetItems()
        {
            // Created before querying, so an empty table yields an empty collection rather than
            // null.
            WgsUserCollection users = new WgsUserCollection();

            using (OdbcCommand command = createGetUsersCommand())
            {
                using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
                {
                    command.Connection = connection.Item;                    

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
            }

            return users;
        }

        /// <summary>
        /// Adds a user and returns the id of the new record.
        /// </summary>        
        public override int AddUser(WgsUser user)
        {
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                using (OdbcCommand command = new OdbcCommand())
                {
                    command.Connection = connection.Item;
                    // ODBC binds "?" placeholders by position in the order parameters are added,
                    // so each branch adds them in column order. A null Password drops that column
                    // from the insert entirely.
                    if (user.Password != null)
                    {
                        command.CommandText = "insert into Users ([Name], [Email], [LoginName], [Password], [WorkgroupShareUser]) values (?,?,?,?,?)";
                        command.Parameters.AddWithValue("Name", user.Name);
                        command.Parameters.AddWithValue("Email", user.Email);
                        command.Parameters.AddWithValue("LoginName", user.LoginName);
                        command.Parameters.AddWithValue("Password", user.Password);
                        // Every row inserted here is flagged as a WorkgroupShareUser.
                        command.Parameters.AddWithValue("WorkgroupShareUser", true);
                    }
                    else
                    {
                        command.CommandText = "insert into Users ([Name], [Email], [LoginName], [WorkgroupShareUser]) values (?,?,?,?)";
                        command.Parameters.AddWithValue("Name", user.Name);
                        command.Parameters.AddWithValue("Email", user.Email);
                        command.Parameters.AddWithValue("LoginName", user.LoginName);
                        command.Parameters.AddWithValue("WorkgroupShareUser", true);
                    }
                    command.ExecuteNonQuery();
                }

                // Runs on the same connection right after the insert and returns the largest ID
                // matching name, email and login name; if rows 4 and 9 already match and the new
                // row gets 12, the result is 12.
                using (OdbcCommand command2 = new OdbcCommand())
                {
                    command2.Connection = connection.Item;

                    command2.CommandText = "select max([ID]) from Users where [Name] = ? and [Email] = ? and [LoginName] = ?";
                    command2.Parameters.AddWithValue("Name", user.Name);
                    command2.Parameters.AddWithValue("Email", user.Email);
                    command2.Parameters.AddWithValue("LoginName", user.LoginName);

                    // ExecuteScalar returns object, so the unboxing cast needs an Int32 result; a
                    // DBNull result from no matching row throws InvalidCastException.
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
            using (OdbcCommand command = new OdbcCommand())
            {                
                using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
                {
                    command.Connection = connection.Item;
                    // As in AddUser, a null Password selects the statement that leaves the stored
                    // password unchanged.
                    if (user.Password != null)
                    {
                        command.CommandText = "update Users set [Name] = ?, [LoginName] = ?, [Password] = ? where [ID] = ?";
                        command.Parameters.AddWithValue("Name", user.Name);
                        command.Parameters.AddWithValue("LoginName", user.LoginName);
                        command.Parameters.AddWithValue("Password", user.Password);
                    }
                    else
                    {
                        command.CommandText = "update Users set [Name] = ?, [LoginName] = ? where [ID] = ?";
                        command.Parameters.AddWithValue("Name", user.Name);
                        command.Parameters.AddWithValue("LoginName", user.LoginName);
                    }
                    // Added last in both branches because the WHERE placeholder comes after all
                    // SET placeholders.
                    command.Parameters.AddWithValue("ID", user.Id);
                    command.ExecuteNonQuery();                    
                }
            }
        }

        #region Helper Methods
        private OdbcCommand createGetUserCommand()
        {
            OdbcCommand command = new OdbcCommand("select Id, WMUserId, Name, Email, LoginName, Password from Users where (LoginName = ?)");
            // Only the parameter's type is set here; GetItem supplies its value at index 0 before
            // executing.
            Source.AddParameter(command, "LoginName", OdbcType.VarChar); ;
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
            // Has no placeholders, so GetItems binds nothing before executing.
            OdbcCommand command = new OdbcCommand("select Id, WMUserId, Name, Email, LoginName, Password from Users");
            return command;
        }

        /// <summary>
        /// Id is read without a null check, so a NULL Id throws. WMUserID is set to null explicitly
        /// on DBNull, while Name, Email and LoginName are skipped on DBNull and keep the values of
        /// the freshly created WgsUser.
        /// </summary>
        private void readUser(OdbcDataReader reader, WgsUser user)
        {
            user.Id = (reader.GetInt32((int)UsersField.Id));
            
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
