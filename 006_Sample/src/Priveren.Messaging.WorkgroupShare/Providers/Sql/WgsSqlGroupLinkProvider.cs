/*
 * Stores and loads links between a group and a user in the GroupLinks table through ODBC, each
 * link also carrying an optional ADGuid string. Each public method builds a fresh command with one
 * of the private create helpers, borrows a pooled connection from Source, binds values by position
 * and runs the statement. Rows come back as WgsGroupLink objects through readGroupLink. The insert
 * does not hand back the new Id, so AddGroupLink, and the delete that has only a group and a user,
 * look the Id up afterwards with the max-Id query from createGetIdCommand. Source must be assigned
 * before any method runs, because every method reads Source.Connections.
 */
using System;
using Priveren.Messaging.Utilities;
using System.Text;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
    public class WgsSqlGroupLinkProvider : WgsGroupLinkProvider
    {
        /// <summary>
        /// Column ordinals of the select lists in createGetGroupLinkCommand and
        /// createGetGroupLinksCommand; readGroupLink reads by these numbers, so they must follow
        /// the column order Id, [Group], [User], ADGuid.
        /// </summary>
        private enum GroupLinkField : int { Id = 0, Group, User, ADGuid };

        /// <summary>
        /// ODBC binds ? placeholders by position, so each of these enums gives parameter indexes
        /// that must match both the order of the AddParameter calls and the placeholder order in
        /// the matching SQL text; in UpdateParameters Id is 3 because the where clause comes last.
        /// </summary>
        private enum AddParameters : int { Group = 0, User, ADGuid };
        private enum UpdateParameters : int { Group = 0, User, ADGuid, Id };
        private enum DeleteParameters : int { Id = 0 };
        private enum DeleteWithGroupAndUserParameters : int { Group = 0, User };
        private enum DeleteAllParameters : int { Group = 0 };
        private enum GetGroupLinksParameters : int { Group = 0 };
        private enum GetGroupLinkParameters : int { Id = 0 };
        /// <summary>
        /// GroupIsNull and UserIsNull take second copies of the group and user values, feeding the
        /// "? is null" tests in createGetIdCommand.
        /// </summary>
        private enum GetIdParameters : int { Group = 0, GroupIsNull, User, UserIsNull };

        /// <summary>
        /// Null after the parameterless constructor until the Source property is set.
        /// </summary>
        WgsSqlProviderSource source;

        /// <summary>
        /// Constructs a new instance of WgsSqlGroupLinkProvider.
        /// </summary>
        public WgsSqlGroupLinkProvider()
            : base()
        {
        }

        /// <summary>
        /// Constructs a new instance of WgsSqlGroupLinkProvider using the given source.
        /// </summary>
        /// <param name="accessSource">
        /// The provider source to use.
        /// </param>
        public WgsSqlGroupLinkProvider(WgsSqlProviderSource accessSource)
            : base()
        {
            Source = accessSource;
        }

        /// <summary>
        /// Gets or sets the database access source.
        /// </summary>
        public WgsSqlProviderSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override WgsGroupLink GetItem(Int32 id)
        {
            WgsGroupLink groupLink = null;

            OdbcCommand command = createGetGroupLinkCommand();
            // The using block disposes the acquisition when the query ends, also when it throws;
            // the inner using closes the reader first.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)GetGroupLinkParameters.Id, id);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read; when no row has the id the method returns null.
                    if (reader.Read())
                    {
                        groupLink = new WgsGroupLink();
                        readGroupLink(reader, groupLink);
                    }
                }
            }

            return groupLink;
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override WgsGroupLinkCollection GetItems(Int32 groupId)
        {
            WgsGroupLinkCollection groupLinks = new WgsGroupLinkCollection();
            GetItems(groupId, groupLinks);
            return groupLinks;
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void GetItems(Int32 groupId, WgsGroupLinkCollection groupLinks)
        {
            // Rows are appended to the caller's collection, which is not cleared first; with no
            // matching rows it is left as given.
            OdbcCommand command = createGetGroupLinksCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)GetGroupLinksParameters.Group, groupId);

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        WgsGroupLink groupLink = new WgsGroupLink();
                        readGroupLink(reader, groupLink);
                        groupLinks.Add(groupLink);
                    }
                }
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        [CLSCompliant(false)]
        public override Int32 AddGroupLink(WgsGroupLink groupLink)
        {
            OdbcCommand command = createAddCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;

                // Values bind in Group, User, ADGuid order to match the three placeholders of the
                // insert.
                Source.SetOptionalParameter(command, (Int32)AddParameters.Group, groupLink.GroupId);
                Source.SetOptionalParameter(command, (Int32)AddParameters.User, groupLink.UserId);
                Source.SetOptionalParameter(command, (Int32)AddParameters.ADGuid, groupLink.ADGuid);

                command.ExecuteNonQuery();
            }

            // Some (ODBC) drivers will not report the identifier correctly on execute, so we re-fetch
            OdbcCommand idCommand = createGetIdCommand();
            // The Id lookup runs on a second pooled connection, after the first one has been
            // released.
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                idCommand.Connection = connection.Item;
                setGetIdParameters(idCommand, groupLink);

                // The Id is written back onto the object as well as returned; if no row matches,
                // max yields NULL, which comes back as DBNull and fails the Int32 cast.
                groupLink.Id = (Int32)idCommand.ExecuteScalar();
                return groupLink.Id;
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void UpdateGroupLink(WgsGroupLink groupLink)
        {
            // An Id of zero marks an object never stored, so it is inserted instead and gets its
            // Id from AddGroupLink; any other Id, negative ones included, goes to the update.
            if (groupLink.Id == 0)
            {
                AddGroupLink(groupLink);
                return;
            }

            OdbcCommand command = createUpdateCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.Group, groupLink.GroupId);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.User, groupLink.UserId);
                Source.SetOptionalParameter(command, (Int32)UpdateParameters.ADGuid, groupLink.ADGuid);
                // Id is bound last because it fills the placeholder of the where clause.
                Source.SetRequiredParameter(command, (Int32)UpdateParameters.Id, groupLink.Id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        [CLSCompliant(false)]
        public override void DeleteGroupLink(Int32 id)
        {
            OdbcCommand command = createDeleteCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)DeleteParameters.Id, id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        public override void DeleteGroupLink(WgsGroupLink groupLink)
        {
            // A positive Id deletes that row directly; only without one are GroupId and UserId
            // used.
            if (groupLink.Id > 0)
            {
                DeleteGroupLink(groupLink.Id);
                return;
            }

            // GroupId and UserId are nullable (readGroupLink sets them to null), and a lifted
            // comparison with null is false, so a null value falls through to the exception; for
            // example Id 0, GroupId 5, UserId 9 finds the highest Id with group 5 and user 9 and
            // deletes that single row.
            if (groupLink.GroupId > 0 && groupLink.UserId > 0)
            {
                OdbcCommand command = createGetIdCommand();
                using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
                {
                    command.Connection = connection.Item;
                    setGetIdParameters(command, groupLink);

                    // The nested call borrows another pooled connection while this one is still
                    // held; if no row matches, the DBNull from max fails the Int32 cast before
                    // anything is deleted.
                    DeleteGroupLink((Int32)command.ExecuteScalar());
                }
                return;
            }

            throw new ArgumentException("WgsGroupLink object does not have a valid Id, GroupId, or UserId");
        }

        /// <summary>
        /// Implements WgsProvider.
        /// </summary>
        [CLSCompliant(false)]
        public override void DeleteAllGroupLinks(Int32 groupId)
        {
            // Removes every link of the group in one statement; a group with no links affects zero
            // rows and does not throw.
            OdbcCommand command = createDeleteAllCommand();
            using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
            {
                command.Connection = connection.Item;
                Source.SetRequiredParameter(command, (Int32)DeleteAllParameters.Group, groupId);

                command.ExecuteNonQuery();
            }
        }

        private OdbcCommand createGetGroupLinkCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Filters on ID, one Int placeholder bound by GetItem.
            command.CommandText = "select Id, [Group], [User], ADGuid from GroupLinks where (ID = ?)";

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetGroupLinksCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Filters on the group, so it returns every link of one group in whatever order the
            // database yields.
            command.CommandText = "select Id, [Group], [User], ADGuid from GroupLinks where ([Group] = ?)";

            Source.AddParameter(command, "Group", OdbcType.Int);

            return command;
        }

        private OdbcCommand createAddCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Id is not in the column list, which is why AddGroupLink reads it back afterwards.
            command.CommandText = "insert into GroupLinks ([Group], [User], ADGUID) values (?, ?, ?)";

            Source.AddParameter(command, "Group", OdbcType.Int);
            Source.AddParameter(command, "User", OdbcType.Int);
            Source.AddParameter(command, "ADGUID", OdbcType.NVarChar);

            return command;
        }

        private OdbcCommand createUpdateCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Placeholders run Group, User, ADGUID, then ID in the where clause, matching
            // UpdateParameters.
            command.CommandText = "update GroupLinks set [Group] = ?, [User] = ?, ADGUID = ? where ([ID] = ?)";

            Source.AddParameter(command, "Group", OdbcType.Int);
            Source.AddParameter(command, "User", OdbcType.Int);
            Source.AddParameter(command, "ADGUID", OdbcType.NVarChar);
            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "delete from GroupLinks where (ID = ?)";

            Source.AddParameter(command, "ID", OdbcType.Int);

            return command;
        }

        /// <summary>
        /// Deletes every row matching both group and user, bound in the Group, User order that
        /// DeleteWithGroupAndUserParameters lists.
        /// </summary>
        private OdbcCommand createDeleteWithGroupAndUserCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "delete from GroupLinks where ([Group] = ? and [User] = ?)";

            Source.AddParameter(command, "Group", OdbcType.Int);
            Source.AddParameter(command, "User", OdbcType.Int);

            return command;
        }

        private OdbcCommand createDeleteAllCommand()
        {
            OdbcCommand command = new OdbcCommand();

            command.CommandText = "delete from GroupLinks where ([Group] = ?)";

            Source.AddParameter(command, "Group", OdbcType.Int);

            return command;
        }

        private OdbcCommand createGetIdCommand()
        {
            OdbcCommand command = new OdbcCommand();

            // Each pair "col = ? or (? is null and col is null)" matches either an equal value or,
            // when the bound value is null, a null column, since "col = null" is never true in
            // SQL; max([ID]) picks the highest Id when several rows share the same group and user.
            command.CommandText = "select max([ID]) from GroupLinks where (([Group] = ? or (? is null and [Group] is null)) and ([User] = ? or (? is null and [User] is null)))";

            Source.AddParameter(command, "Group", OdbcType.Int);
            Source.AddParameter(command, "GroupIsNull", OdbcType.Int);
            Source.AddParameter(command, "User", OdbcType.Int);
            Source.AddParameter(command, "UserIsNull", OdbcType.Int);

            return command;
        }

        /// <summary>
        /// The group value and the user value are each bound twice, filling both placeholders of
        /// their pair in createGetIdCommand.
        /// </summary>
        private void setGetIdParameters(OdbcCommand command, WgsGroupLink groupLink)
        {
            Source.SetOptionalParameter(command, (Int32)GetIdParameters.Group, groupLink.GroupId);
            Source.SetOptionalParameter(command, (Int32)GetIdParameters.GroupIsNull, groupLink.GroupId);
            Source.SetOptionalParameter(command, (Int32)GetIdParameters.User, groupLink.UserId);
            Source.SetOptionalParameter(command, (Int32)GetIdParameters.UserIsNull, groupLink.UserId);
        }

        /// <summary>
        /// Copies one row into the given object; the Id column is read with GetInt32 and no null
        /// check.
        /// </summary>
        private void readGroupLink(OdbcDataReader reader, WgsGroupLink groupLink)
        {
            groupLink.Id = reader.GetInt32((Int32)GroupLinkField.Id);

            if (!reader.IsDBNull((Int32)GroupLinkField.Group))
            {
                groupLink.GroupId = reader.GetInt32((Int32)GroupLinkField.Group);
            }
            else
            {
                groupLink.GroupId = null;
            }

            if (!reader.IsDBNull((Int32)GroupLinkField.User))
            {
                groupLink.UserId = reader.GetInt32((Int32)GroupLinkField.User);
            }
            else
            {
                groupLink.UserId = null;
            }

            // Unlike GroupId and UserId, ADGuid is left unchanged when the column is null, so a
            // reused object keeps its previous ADGuid.
            if (!reader.IsDBNull((Int32)GroupLinkField.ADGuid))
            {
                groupLink.ADGuid = reader.GetString((Int32)GroupLinkField.ADGuid);
            }
        }
    }
}
