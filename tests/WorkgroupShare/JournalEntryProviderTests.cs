/*
 * Tests the journal entry provider against both the Sql and the Access source, each case running
 * once per source type. Each test opens a "Journal" folder through OpenFolder in WgsItemTest and
 * takes the provider from the same source. Notes are tied to an entry by OwnerTable "Journal" plus
 * the entry's id. The tests check that notes are saved, removed and deleted together with their
 * entry.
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
    public class JournalEntryProviderTests : WgsItemTest
    {
        /// <summary>
        /// Set by OpenJournal, so each test must call that first.
        /// </summary>
        private WgsJournalEntryProvider journal;

        private void OpenJournal(Type sourceType)
        {
            // The folder is opened before the provider is taken from Source, and tests use
            // this.Folder afterwards.
            OpenFolder(sourceType, "Journal");
            this.journal = this.Source.GetProvider<WgsJournalEntryProvider>();
        }

        private WgsJournalEntry AddEntry(WgsFolder to, string name)
        {
            var entry = new WgsJournalEntry { Name = name, OwnerId = to.Owner, Folder = to.Id, Categories = "Calls" };
            this.journal.Add(entry);
            return entry;
        }

        private void AddNote(WgsJournalEntry entry, string text)
        {
            // The note is stored on its own through the note provider, linked only by the table
            // name and the entry's id, so reading the entry must pull it in through that link.
            this.Source.GetProvider<WgsNoteProvider>().Add(new WgsNote { Text = text, OwnerTable = "Journal", OwnerId = entry.Id });
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void NewEntryIsAddedOnUpdateAndReadBackAsJournalItemWithItsNotes(Type sourceType)
        {
            OpenJournal(sourceType);

            // The entry is never added first: Update must insert it, and reading entry.Id
            // afterwards relies on Update setting the id.
            var entry = new WgsJournalEntry { Name = "Call with Bob", OwnerId = this.Folder.Owner, Folder = this.Folder.Id, Categories = "Calls" };
            entry.Notes.Add(new WgsNote { Text = "asked for a quote" });
            this.journal.Update(entry);

            WgsJournalEntry read = this.journal.GetItem(entry.Id);
            Assert.Equal("Call with Bob", read.Name);
            Assert.Equal("asked for a quote", Assert.Single(read.Notes).Text);
            Assert.Equal("Calls", read.Categories);
            Assert.Equal(this.Folder.Id, read.Folder);
            // MessageClass is never set on the entry, so the provider must supply "IPM.Journal"
            // itself.
            Assert.Equal("IPM.Journal", read.MessageClass);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateWritesEntryAndDeletesRemovedNote(Type sourceType)
        {
            OpenJournal(sourceType);
            WgsJournalEntry added = AddEntry(this.Folder, "Call with Bob");
            AddNote(added, "asked for a quote");
            // Re-reading the entry loads the separately stored note into Notes, so that RemoveAt
            // below has a note to drop.
            WgsJournalEntry entry = this.journal.GetItem(added.Id);

            entry.Name = "Call with Bob Smith";
            // Taking the note out of the list and calling Update must delete the stored note, not
            // just skip writing it.
            entry.Notes.RemoveAt(0);
            this.journal.Update(entry);

            WgsJournalEntry read = this.journal.GetItem(entry.Id);
            Assert.Equal("Call with Bob Smith", read.Name);
            Assert.Empty(read.Notes);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteRemovesEntryWithItsNotes(Type sourceType)
        {
            OpenJournal(sourceType);
            WgsJournalEntry entry = AddEntry(this.Folder, "Call with Bob");
            AddNote(entry, "asked for a quote");

            this.journal.Delete(entry.Id);

            Assert.False(this.journal.Exists(entry.Id));
            // NotesOf takes the owner table name, the same "Journal" key that AddNote uses.
            Assert.Empty(NotesOf(entry.Id, "Journal"));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteAllEmptiesOnlyTheGivenFolder(Type sourceType)
        {
            OpenJournal(sourceType);
            WgsJournalEntry entry = AddEntry(this.Folder, "Call with Bob");
            AddNote(entry, "asked for a quote");
            // A second folder with its own entry serves as the control: DeleteAll on the first
            // folder must leave it untouched.
            WgsFolder other = AddFolder("Journal", "bob");
            AddEntry(other, "Call with Ann");

            this.journal.DeleteAll(this.Folder.Id);

            Assert.Empty(this.journal.GetItems(this.Folder.Id));
            Assert.Empty(NotesOf(entry.Id, "Journal"));
            // Only Ann's entry, in the other folder, must be left after the first folder is
            // emptied.
            Assert.Equal(new[] { "Call with Ann" }, this.journal.GetItems(other.Id).Select(e => e.Name));
        }
    }
}
