/*
 * Adds two users in each test and checks which folders GetSharedFolders returns for a user, with
 * what owner name and access level. Arrange must run first, because it opens the source and fills
 * source, folders, ann and bob, which the helpers use. A share is an ACL row naming a recipient (a
 * user or a group, by the User or Group code) and a target (a folder, by the Folder code) with a
 * level, and GroupOf makes a user a group member. The cases cover a direct share, a share through
 * a group, a folder with owner 0, a subfolder that inherits its parent's access, and two shares to
 * one folder where the higher level wins.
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
    /// <summary>
    /// The folder providers' GetSharedFolders; ACL and group rows go in through the Sql source's providers,
    /// and as plain SQL for the Access source, which has none.
    /// </summary>
    public class SharedFolderTests : WgsDatabaseTest
    {
        /// <summary>
        /// Codes written into the SrcType and DstType columns: 0 marks a group, 1 a user and 2 a
        /// folder.
        /// </summary>
        private const int Group = 0, User = 1, Folder = 2;

        private WgsProviderSource source;
        private WgsFolderProvider folders;
        /// <summary>
        /// Ids returned by AddUser in Arrange; they hold valid values only after Arrange has run.
        /// </summary>
        private int ann, bob;

        private void Arrange(Type sourceType)
        {
            this.source = Open(sourceType);
            this.folders = this.source.GetProvider<WgsFolderProvider>();
            var users = this.source.GetProvider<WgsUserProvider>();
            this.ann = users.AddUser(new WgsUser { Name = "Ann", LoginName = "ann", Email = "ann@example.com" });
            this.bob = users.AddUser(new WgsUser { Name = "Bob", LoginName = "bob", Email = "bob@example.com" });
        }

        /// <summary>
        /// These tests pass parent 0 for folders that have no parent; inherit sets
        /// InheritParentAccess, which the subfolder test turns on for one child only.
        /// </summary>
        private WgsFolder Add(string name, int owner, int parent = 0, bool inherit = false)
        {
            var folder = new WgsFolder { Name = name, FolderType = "Contacts", Parent = parent, Owner = owner, InheritParentAccess = inherit };
            this.folders.Add(folder);
            return folder;
        }

        private void Share(int src, int srcType, int dst, int dstType, WgsFolderAccessLevel level)
        {
            // Both branches write the same five values; the Access branch formats them directly
            // into the SQL text, and all five are ints.
            if (this.source is WgsSqlProviderSource)
            {
                this.source.GetProvider<WgsAccessControlItemProvider>().Add(new WgsAccessControlItem
                {
                    ShareRecipient = src, ShareRecipientType = srcType, Share = dst, ShareType = dstType, AccessLevel = (int)level
                });
            }
            else
            {
                Execute(string.Format("insert into ACL (Src, SrcType, Dst, DstType, AccessLevel) values ({0}, {1}, {2}, {3}, {4})",
                    src, srcType, dst, dstType, (int)level));
            }
        }

        /// <summary>
        /// On the SQL source each call creates a new "Team" group and links the user to it; on
        /// Access the user is linked to group id 5, which is also the id returned.
        /// </summary>
        private int GroupOf(int user)
        {
            if (this.source is WgsSqlProviderSource)
            {
                int group = this.source.GetProvider<WgsGroupProvider>().AddGroup(new WgsGroup { Name = "Team" });
                this.source.GetProvider<WgsGroupLinkProvider>().AddGroupLink(new WgsGroupLink { GroupId = group, UserId = user });
                return group;
            }
            Execute("insert into GroupLinks ([Group], [User]) values (5, " + user + ")");
            return 5;
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void FolderSharedToAUserIsListedWithItsOwnerAndLevel(Type sourceType)
        {
            Arrange(sourceType);
            WgsFolder shared = Add("Clients", this.bob);
            Add("Private", this.bob);
            // Only "Clients" is shared; "Private", owned by the same user, must not be listed.
            Share(this.ann, User, shared.Id, Folder, WgsFolderAccessLevel.ReadCreate);

            WgsFolder found = Assert.Single(this.folders.GetSharedFolders(this.ann));

            Assert.Equal(shared.Id, found.Id);
            Assert.Equal("Bob", found.OwnerName);
            Assert.Equal(WgsFolderAccessLevel.ReadCreate, found.AccessLevel);
            // The owner gets an empty list, so GetSharedFolders returns folders shared to the user
            // and not the user's own folders.
            Assert.Empty(this.folders.GetSharedFolders(this.bob));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void FolderSharedToAGroupIsListedForItsMembers(Type sourceType)
        {
            Arrange(sourceType);
            WgsFolder shared = Add("Clients", this.bob);
            // The share goes to the group and not to the user, so the folder can reach the user
            // only through the group link.
            Share(GroupOf(this.ann), Group, shared.Id, Folder, WgsFolderAccessLevel.Read);

            Assert.Equal(shared.Id, Assert.Single(this.folders.GetSharedFolders(this.ann)).Id);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void PublicFolderIsListedWithoutOwnerName(Type sourceType)
        {
            Arrange(sourceType);
            // Owner 0 matches neither added user, and the folder is expected with an empty
            // OwnerName rather than null.
            WgsFolder shared = Add("Company", 0);
            Share(this.ann, User, shared.Id, Folder, WgsFolderAccessLevel.Read);

            WgsFolder found = Assert.Single(this.folders.GetSharedFolders(this.ann));

            Assert.Equal(shared.Id, found.Id);
            Assert.Equal(string.Empty, found.OwnerName);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void SubFolderInheritingAccessComesWithItsSharedParent(Type sourceType)
        {
            Arrange(sourceType);
            WgsFolder shared = Add("Clients", this.bob);
            // Both subfolders are children of the shared folder, but only this one inherits
            // access; "Secret" below must not appear in the result.
            WgsFolder inheriting = Add("Europe", this.bob, shared.Id, true);
            Add("Secret", this.bob, shared.Id);
            Share(this.ann, User, shared.Id, Folder, WgsFolderAccessLevel.ReadCreateEdit);

            WgsFolderCollection found = this.folders.GetSharedFolders(this.ann);

            Assert.Equal(new[] { "Clients", "Europe" }, found.Select(f => f.Name).OrderBy(n => n));
            WgsFolder sub = found.Single(f => f.Id == inheriting.Id);
            // The inherited subfolder keeps its Parent and takes the shared parent's level.
            Assert.Equal(shared.Id, sub.Parent);
            Assert.Equal(WgsFolderAccessLevel.ReadCreateEdit, sub.AccessLevel);
            // SubfolderCount is 1 although the shared folder has two children, so only the
            // inheriting child is counted.
            Assert.Equal(1, found.Single(f => f.Id == shared.Id).SubfolderCount);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void FolderSharedTwiceKeepsTheHigherLevel(Type sourceType)
        {
            Arrange(sourceType);
            WgsFolder shared = Add("Clients", this.bob);
            Share(this.ann, User, shared.Id, Folder, WgsFolderAccessLevel.Read);
            // The same folder is shared at Read directly and at ReadCreateEdit through the group;
            // Assert.Single shows it is listed once, with the higher level.
            Share(GroupOf(this.ann), Group, shared.Id, Folder, WgsFolderAccessLevel.ReadCreateEdit);

            Assert.Equal(WgsFolderAccessLevel.ReadCreateEdit, Assert.Single(this.folders.GetSharedFolders(this.ann)).AccessLevel);
        }
    }
}
