/*
 * Tests the user provider on both sources: adding a user returns its id, and the user can be read
 * back by that id or by login name. The update test changes the login and clears Password, then
 * expects the old login to find nothing. The last fact runs only on the SQL source and checks that
 * renaming a host rewrites the login and email only where the domain is exactly the old host.
 */
using System;
using System.Linq;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;
using Xunit;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    public class UserProviderTests : WgsDatabaseTest
    {
        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedUserIsReadBackByLoginAndId(Type sourceType)
        {
            var users = Open(sourceType).GetProvider<WgsUserProvider>();

            // WMUserID is set but not asserted; only Email, looked up by login, and Name, looked
            // up by id, are checked.
            int id = users.AddUser(new WgsUser { Name = "Ann Lee", LoginName = "ann", Email = "ann@example.com", WMUserID = 7 });

            Assert.Equal("ann@example.com", users.GetItem("ann").Email);
            Assert.Equal("Ann Lee", users.GetItem(id).Name);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdatedUserIsFoundUnderItsNewLoginOnly(Type sourceType)
        {
            var users = Open(sourceType).GetProvider<WgsUserProvider>();
            var user = new WgsUser { Name = "Ann Lee", LoginName = "ann", Email = "ann@example.com", Password = "secret" };
            // The returned id is stored on the object so that the later UpdateUser call targets
            // this row.
            user.Id = users.AddUser(user);

            user.Name = "Ann Smith";
            user.LoginName = "asmith";
            user.Password = null;
            users.UpdateUser(user);

            Assert.Equal("Ann Smith", users.GetItem("asmith").Name);
            // Looking up a login that no longer exists returns null rather than throwing.
            Assert.Null(users.GetItem("ann"));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void GetItemsReturnsEveryUser(Type sourceType)
        {
            var users = Open(sourceType).GetProvider<WgsUserProvider>();
            users.AddUser(new WgsUser { Name = "Ann", LoginName = "ann", Email = "ann@example.com" });
            users.AddUser(new WgsUser { Name = "Bob", LoginName = "bob", Email = "bob@example.com" });

            // Sorted before comparing, so the order GetItems returns in does not matter.
            Assert.Equal(new[] { "ann", "bob" }, users.GetItems().Select(u => u.LoginName).OrderBy(n => n));
        }

        [Fact]
        public void RenameHostMovesLoginAndEmailOfThatHostOnly()
        {
            var source = Open(typeof(WgsSqlProviderSource));
            var users = source.GetProvider<WgsUserProvider>();
            int ann = users.AddUser(new WgsUser { Name = "Ann", LoginName = "ann@old.com", Email = "ann@old.com" });
            int bob = users.AddUser(new WgsUser { Name = "Bob", LoginName = "bob@other.com", Email = "bob@other.com" });
            // This user's domain ends with the same text as the old host but is a longer name, so
            // it stays unchanged only if the rename matches the whole host.
            int carol = users.AddUser(new WgsUser { Name = "Carol", LoginName = "carol@bold.com", Email = "carol@bold.com" });

            source.GetProvider<WgsHostProvider>().RenameHost("old.com", "new.com");

            Assert.Equal("ann@new.com", users.GetItem(ann).LoginName);
            Assert.Equal("ann@new.com", users.GetItem(ann).Email);
            // A user on an unrelated host keeps its login.
            Assert.Equal("bob@other.com", users.GetItem(bob).LoginName);
            Assert.Equal("carol@bold.com", users.GetItem(carol).LoginName);
        }
    }
}
