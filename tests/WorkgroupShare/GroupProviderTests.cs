/*
 * Tests the Sql source's providers for groups, group links and access-control items, and checks
 * that the Access source refuses to hand out a group provider. Each test gets its source from Open
 * in WgsDatabaseTest and asks it for one provider, or for two that share data. Most tests follow
 * the same order: add a record, change the same object, write it back, then read it again by id or
 * list it. Several assertions read Id from the object passed to an add call, so they rely on that
 * call setting it.
 */
using System;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;
using Xunit;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    /// <summary>
    /// Groups, group links and ACL items: only the Sql source has providers for them.
    /// </summary>
    public class GroupProviderTests : WgsDatabaseTest
    {
        [Fact]
        public void AddedGroupIsFoundByIdByNameAndInTheList()
        {
            var groups = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsGroupProvider>();

            int id = groups.AddGroup(new WgsGroup { Name = "Sales", WMGroupId = 4, SID = "S-1-5-21" });

            WgsGroup read = groups.GetItem(id);
            Assert.Equal("Sales", read.Name);
            Assert.Equal(4, read.WMGroupId);
            Assert.Equal("S-1-5-21", read.SID);
            Assert.True(groups.GroupExists("Sales"));
            // The single-element check only holds if the database has no groups when the test
            // starts; it runs before the second group is added below.
            Assert.Equal(id, Assert.Single(groups.GetItems()).Id);
            // A group with no Name must still be stored and found by its id.
            int unnamed = groups.AddGroup(new WgsGroup { WMGroupId = 5 });
            Assert.Equal(5, groups.GetItem(unnamed).WMGroupId);
        }

        [Fact]
        public void UpdatedGroupIsFoundUnderItsNewNameOnly()
        {
            var groups = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsGroupProvider>();
            var group = new WgsGroup { Name = "Sales" };
            groups.AddGroup(group);

            group.Name = "Marketing";
            group.Created = new DateTime(2020, 1, 1);
            groups.UpdateGroup(group);

            // group.Id is never set by the test itself, so this relies on AddGroup filling it in
            // on the passed object.
            Assert.Equal("Marketing", groups.GetItem(group.Id).Name);
            Assert.Equal(new DateTime(2020, 1, 1), groups.GetItem(group.Id).Created);
            // GroupExists must look up the current name, so the old name "Sales" no longer matches
            // after the rename.
            Assert.False(groups.GroupExists("Sales"));
        }

        [Fact]
        public void DeletedGroupTakesItsLinksAlong()
        {
            WgsProviderSource source = Open(typeof(WgsSqlProviderSource));
            var groups = source.GetProvider<WgsGroupProvider>();
            var links = source.GetProvider<WgsGroupLinkProvider>();
            int sales = groups.AddGroup(new WgsGroup { Name = "Sales" });
            int staff = groups.AddGroup(new WgsGroup { Name = "Staff" });
            links.AddGroupLink(new WgsGroupLink { GroupId = sales, UserId = 1 });
            // The link to "Staff" is the control case: deleting "Sales" must remove only that
            // group's links, and this one must survive.
            links.AddGroupLink(new WgsGroupLink { GroupId = staff, UserId = 1 });

            groups.DeleteGroup(sales);

            Assert.Null(groups.GetItem(sales));
            Assert.Empty(links.GetItems(sales));
            Assert.Single(links.GetItems(staff));
        }

        [Fact]
        public void AddedGroupLinkIsReadBackAndListedForItsGroupOnly()
        {
            var links = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsGroupLinkProvider>();

            int id = links.AddGroupLink(new WgsGroupLink { GroupId = 3, UserId = 8, ADGuid = "guid" });
            // This link has the same user but a different group, so the check on GetItems(3) shows
            // the list is filtered by group id and not by user.
            links.AddGroupLink(new WgsGroupLink { GroupId = 4, UserId = 8 });

            WgsGroupLink read = links.GetItem(id);
            Assert.Equal(3, read.GroupId);
            Assert.Equal(8, read.UserId);
            Assert.Equal("guid", read.ADGuid);
            Assert.Equal(id, Assert.Single(links.GetItems(3)).Id);
        }

        [Fact]
        public void UpdatedGroupLinkMovesToTheOtherGroup()
        {
            var links = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsGroupLinkProvider>();
            var link = new WgsGroupLink { GroupId = 3, UserId = 8 };
            links.AddGroupLink(link);

            link.GroupId = 4;
            links.UpdateGroupLink(link);

            Assert.Empty(links.GetItems(3));
            Assert.Equal(link.Id, Assert.Single(links.GetItems(4)).Id);
        }

        [Fact]
        public void GroupLinkIsDeletedByIdOrByGroupAndUser()
        {
            var links = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsGroupLinkProvider>();
            int first = links.AddGroupLink(new WgsGroupLink { GroupId = 3, UserId = 8 });
            links.AddGroupLink(new WgsGroupLink { GroupId = 3, UserId = 9 });

            links.DeleteGroupLink(first);
            // This object has no Id, so the link is found by its GroupId and UserId pair.
            links.DeleteGroupLink(new WgsGroupLink { GroupId = 3, UserId = 9 });

            Assert.Empty(links.GetItems(3));
            // A link given only a GroupId, with no UserId, is rejected with an ArgumentException
            // rather than matching nothing.
            Assert.Throws<ArgumentException>(() => links.DeleteGroupLink(new WgsGroupLink { GroupId = 3 }));
        }

        [Fact]
        public void AddedAccessControlItemIsReadBackUpdatedAndDeleted()
        {
            var items = Open(typeof(WgsSqlProviderSource)).GetProvider<WgsAccessControlItemProvider>();
            var item = new WgsAccessControlItem { ShareRecipient = 8, ShareRecipientType = 1, Share = 20, ShareType = 2, AccessLevel = 1 };
            items.Add(item);

            item.AccessLevel = 3;
            items.Update(item);

            WgsAccessControlItem read = items.GetItem(item.Id);
            // All five fields are compared in order as nullable ints; an AccessLevel of 3 instead
            // of 1 shows the Update was written.
            Assert.Equal(new int?[] { 8, 1, 20, 2, 3 },
                new[] { read.ShareRecipient, read.ShareRecipientType, read.Share, read.ShareType, read.AccessLevel });
            items.Delete(item);
            Assert.False(items.Exists(item.Id));
        }

        [Fact]
        public void AccessSourceHasNoGroupProviders()
        {
            WgsProviderSource source = Open(typeof(WgsAccessProviderSource));

            // Asking a source for a provider type it does not support throws an ArgumentException.
            Assert.Throws<ArgumentException>(() => source.GetProvider<WgsGroupProvider>());
        }
    }
}
