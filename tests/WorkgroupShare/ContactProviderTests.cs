/*
 * Tests contact storage on both the Sql and the Access provider source. OpenContacts creates an
 * owner user and a Contacts folder, and the helpers need it first because they read the owner and
 * folder fields. AddContactWithSubItems writes a contact with two addresses, e-mail addresses,
 * phone numbers, recipients and notes. The tests read these back, update them with removals and
 * edits, filter by Created and Modified dates, and check that deleting one contact or a whole
 * folder also removes its sub-items. The picture test runs on the Sql source only.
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
    public class ContactProviderTests : WgsDatabaseTest
    {
        /// <summary>
        /// These fields are set by OpenContacts. AddFolder and AddContact rely on owner being set
        /// first.
        /// </summary>
        private WgsProviderSource source;
        private WgsContactProvider contacts;
        private int owner;
        private int folder;

        private void OpenContacts(Type sourceType)
        {
            this.source = Open(sourceType);
            // AddUser returns the new user's id, and the id is kept as the owner of every folder
            // and contact.
            this.owner = this.source.GetProvider<WgsUserProvider>().AddUser(new WgsUser { Name = "Ann Lee", LoginName = "ann", Email = "ann@example.com" });
            this.folder = AddFolder("Contacts");
            this.contacts = this.source.GetProvider<WgsContactProvider>();
        }

        private int AddFolder(string name)
        {
            var added = new WgsFolder { Name = name, Parent = 0, Owner = this.owner, FolderType = "Contacts" };
            this.source.GetProvider<WgsFolderProvider>().Add(added);
            // Add assigns the folder's Id, which is returned so that contacts can be placed in it.
            return added.Id;
        }

        private WgsContact AddContact(string name, int inFolder)
        {
            var contact = new WgsContact { Name = name, Owner = this.owner, Folder = inFolder, Company = "Acme" };
            this.contacts.Add(contact);
            return contact;
        }

        /// <summary>Adds a contact with two items of every kind and returns its id.</summary>
        private int AddContactWithSubItems()
        {
            var contact = new WgsContact { Name = "Bob Ray", Owner = this.owner, Folder = this.folder, Company = "Acme" };
            // Each sub-item is made once for "Home" and then for "Work", so reads are expected in
            // that order: Home first, Work second.
            foreach (string name in new[] { "Home", "Work" })
            {
                contact.Addresses.Add(new WgsAddress { Name = name, City = name + "town" });
                contact.EmailAddresses.Add(new WgsEmailAddress { Name = name, Address = name + "@example.com" });
                contact.PhoneNumbers.Add(new WgsPhoneNumber { Name = name, Number = name + " 555" });
                contact.Recipients.Add(new WgsRecipient { Name = name, Address = name + "@example.org" });
                contact.Notes.Add(new WgsNote { Text = name + " note" });
            }
            this.contacts.Add(contact);
            return contact.Id;
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedContactIsReadBackWithItsSubItems(Type sourceType)
        {
            OpenContacts(sourceType);

            WgsContact read = this.contacts.GetItem(AddContactWithSubItems());

            // The test never sets MessageClass, yet it reads back as "IPM.Contact". Folder and
            // Owner come back as the ids that OpenContacts stored.
            Assert.Equal(new object[] { "Bob Ray", "Acme", "IPM.Contact", this.folder, this.owner },
                new object[] { read.Name, read.Company, read.MessageClass, read.Folder, read.Owner });
            Assert.Equal(new[] { "Hometown", "Worktown" }, read.Addresses.Select(a => a.City));
            Assert.Equal(new[] { "Home@example.com", "Work@example.com" }, read.EmailAddresses.Select(e => e.Address));
            Assert.Equal(new[] { "Home 555", "Work 555" }, read.PhoneNumbers.Select(p => p.Number));
            Assert.Equal(new[] { "Home@example.org", "Work@example.org" }, read.Recipients.Select(r => r.Address));
            Assert.Equal(new[] { "Home note", "Work note" }, read.Notes.Select(n => n.Text));
            // Adding a contact sets its folder's LastItemUpdate.
            Assert.NotNull(this.source.GetProvider<WgsFolderProvider>().GetItem(this.folder).LastItemUpdate);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateDeletesTheRemovedSubItemsAndKeepsTheOthers(Type sourceType)
        {
            OpenContacts(sourceType);
            int id = AddContactWithSubItems();

            // The contact is read back so that every sub-item carries its stored id. Each
            // RemoveAt(0) below then drops the "Home" row of that kind.
            WgsContact contact = this.contacts.GetItem(id);
            contact.Company = "Initech";
            contact.Addresses.RemoveAt(0);
            contact.EmailAddresses.RemoveAt(0);
            contact.PhoneNumbers.RemoveAt(0);
            contact.Recipients.RemoveAt(0);
            contact.Notes.RemoveAt(0);
            // After the removal, index 0 is the Work phone, so this changes a kept row rather than
            // a removed one.
            contact.PhoneNumbers[0].Number = "Work 556";
            this.contacts.Update(contact);

            // A fresh read shows that Update deleted the removed rows, kept the others and saved
            // the edited number.
            WgsContact read = this.contacts.GetItem(id);
            Assert.Equal("Initech", read.Company);
            Assert.Equal(new[] { "Worktown" }, read.Addresses.Select(a => a.City));
            Assert.Equal(new[] { "Work@example.com" }, read.EmailAddresses.Select(e => e.Address));
            Assert.Equal(new[] { "Work 556" }, read.PhoneNumbers.Select(p => p.Number));
            Assert.Equal(new[] { "Work@example.org" }, read.Recipients.Select(r => r.Address));
            Assert.Equal(new[] { "Work note" }, read.Notes.Select(n => n.Text));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ModifiedItemsLeaveOutContactsNotChangedSinceTheDate(Type sourceType)
        {
            OpenContacts(sourceType);
            AddContact("Old", this.folder);
            AddContact("New", this.folder);
            // Raw SQL backdates Modified because Add stamps the current time. The year 2000 lies
            // before the 2010 cutoff, so "Old" is left out.
            Execute("update Contacts set Modified = '2000-01-01 00:00:00' where Name = 'Old'");

            WgsContactCollection modified = this.contacts.GetModifiedItems(this.folder, new DateTime(2010, 1, 1));

            Assert.Equal(new[] { "New" }, modified.Select(c => c.Name));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ContactsOfAFolderAreListedAndCounted(Type sourceType)
        {
            OpenContacts(sourceType);
            AddContact("Old", this.folder);
            AddContact("New", this.folder);
            // The third contact lives in another folder and must appear in neither the listing nor
            // the counts.
            AddContact("Elsewhere", AddFolder("Other"));
            // Only Created is backdated here. The dated GetItemCount then counts just "New", so it
            // filters on Created.
            Execute("update Contacts set Created = '2000-01-01 00:00:00' where Name = 'Old'");

            // The names are sorted because the test does not fix the listing order.
            Assert.Equal(new[] { "New", "Old" }, this.contacts.GetItems(this.folder).Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(2, this.contacts.GetItemCount(this.folder));
            Assert.Equal(1, this.contacts.GetItemCount(this.folder, new DateTime(2010, 1, 1)));
        }

        /// <summary>
        /// Each source is run twice: once deleting the contact by id and once clearing its whole
        /// folder.
        /// </summary>
        [Theory]
        [InlineData(typeof(WgsSqlProviderSource), false)]
        [InlineData(typeof(WgsSqlProviderSource), true)]
        [InlineData(typeof(WgsAccessProviderSource), false)]
        [InlineData(typeof(WgsAccessProviderSource), true)]
        public void DeleteRemovesTheContactAndItsSubItems(Type sourceType, bool wholeFolder)
        {
            OpenContacts(sourceType);
            int id = AddContactWithSubItems();
            // This contact lives in a different folder and shows that DeleteAll touches only the
            // given folder.
            int kept = AddContact("Elsewhere", AddFolder("Other")).Id;

            if (wholeFolder)
                this.contacts.DeleteAll(this.folder);
            else
                this.contacts.Delete(id);

            Assert.False(this.contacts.Exists(id));
            Assert.True(this.contacts.Exists(kept));
            // Sub-items are found by the parent contact's id and the "Contacts" table name, so an
            // empty result means their rows are gone.
            Assert.Empty(this.source.GetProvider<WgsAddressProvider>().GetItems(id, "Contacts"));
            Assert.Empty(this.source.GetProvider<WgsEmailAddressProvider>().GetItems(id, "Contacts"));
            Assert.Empty(this.source.GetProvider<WgsPhoneNumberProvider>().GetItems(id, "Contacts"));
            Assert.Empty(this.source.GetProvider<WgsRecipientProvider>().GetItems(id, "Contacts"));
            Assert.Empty(this.source.GetProvider<WgsNoteProvider>().GetItems(id, "Contacts"));
        }

        // Sql source only: the Access picture writes are Jet-only SQL (UPDATE (SELECT ...) SET).
        [Fact]
        public void PictureIsAddedReplacedAndDeletedAndTouchesTheContact()
        {
            OpenContacts(typeof(WgsSqlProviderSource));
            int id = AddContact("Bob", this.folder).Id;
            // Every contact is backdated so that the later Modified check can show the image write
            // stamped the contact.
            Execute("update Contacts set Modified = '2000-01-01 00:00:00'");

            this.contacts.UpdateContactImageData(id, "AAAA");
            Assert.Equal("AAAA", this.contacts.GetContactImageData(id));
            // Writing the picture also moves the contact's Modified past the backdated value.
            Assert.True(this.contacts.GetItem(id).Modified > new DateTime(2010, 1, 1));

            // A second write replaces the stored picture instead of adding another one.
            this.contacts.UpdateContactImageData(id, "BBBB");
            Assert.Equal("BBBB", this.contacts.GetContactImageData(id));

            // Passing null removes the picture, and reading it then gives null.
            this.contacts.UpdateContactImageData(id, null);
            Assert.Null(this.contacts.GetContactImageData(id));
        }
    }
}
