using System;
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

            int id = users.AddUser(new WgsUser { Name = "Ann Lee", LoginName = "ann", Email = "ann@example.com", WMUserID = 7 });

            Assert.Equal("ann@example.com", users.GetItem("ann").Email);
            Assert.Equal("Ann Lee", users.GetItem(id).Name);
        }
    }
}
