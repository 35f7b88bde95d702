/*
 * Tests the note provider on its own, without a parent item. Notes are tied to an owner by the
 * pair of owner table name and owner id, and lookups and bulk deletes use both keys. The
 * round-trip theory runs an RTF body and an HTML body through each source and expects the matching
 * format string, with ToString giving back the body unchanged. The update test shows Update
 * inserting a note that is not yet stored and rewriting one that is.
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
    public class NoteProviderTests : WgsDatabaseTest
    {
        /// <summary>
        /// An RTF body with a font table and a bold run; it must come back character for character
        /// from ToString and be reported as "text/rtf".
        /// </summary>
        private const string Rtf = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}\\f0 Call \\b Bob\\b0  back\\par}";
        private const string Html = "<html><body>Call Bob back</body></html>";

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource), Rtf, "text/rtf")]
        [InlineData(typeof(WgsAccessProviderSource), Rtf, "text/rtf")]
        [InlineData(typeof(WgsSqlProviderSource), Html, "text/html")]
        [InlineData(typeof(WgsAccessProviderSource), Html, "text/html")]
        public void AddedNoteIsReadBackByIdWithItsBodyAsText(Type sourceType, string body, string format)
        {
            var notes = Open(sourceType).GetProvider<WgsNoteProvider>();
            // No contact row is created for owner id 5; the note is stored on its own.
            var note = new WgsNote(body) { OwnerTable = "Contacts", OwnerId = 5 };

            notes.Add(note);

            WgsNote read = notes.GetItem(note.Id);
            Assert.Equal(format, read.Format);
            Assert.Equal(body, read.ToString());
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateAddsANewNoteAndRewritesAStoredOne(Type sourceType)
        {
            var notes = Open(sourceType).GetProvider<WgsNoteProvider>();
            var note = new WgsNote("Call Bob") { OwnerTable = "Tasks", OwnerId = 3 };

            // The first Update must insert the unsaved note; the second, with text taken from a
            // new note, must rewrite that same row, because exactly one note is then found for
            // owner 3 in "Tasks".
            notes.Update(note);
            note.Text = new WgsNote("Call Ann").Text;
            notes.Update(note);

            Assert.Equal("Call Ann", Assert.Single(notes.GetItems(3, "Tasks")).ToString());
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void NotesAreFoundAndDeletedByOwnerTableAndId(Type sourceType)
        {
            var notes = Open(sourceType).GetProvider<WgsNoteProvider>();
            // Four notes: two share owner 5 in Contacts, one has the same id in Tasks, and one has
            // id 6 in Contacts, so a filter on only one of the two keys would return the wrong
            // set.
            WgsNote first = AddNote(notes, "Contacts", 5, "First");
            AddNote(notes, "Contacts", 5, "Second");
            AddNote(notes, "Tasks", 5, "Task");
            AddNote(notes, "Contacts", 6, "Other");

            // The expected order First, Second is compared without sorting, so GetItems must
            // return these two in that order.
            Assert.Equal(new[] { "First", "Second" }, notes.GetItems(5, "Contacts").Select(n => n.ToString()));
            notes.Delete(first);
            Assert.Equal("Second", Assert.Single(notes.GetItems(5, "Contacts")).ToString());
            // DeleteAll has only the remaining Contacts note of owner 5 left to remove; the last
            // two asserts show that the same id in another table and another id in the same table
            // survive.
            notes.DeleteAll(5, "Contacts");
            Assert.Empty(notes.GetItems(5, "Contacts"));
            Assert.Equal("Task", Assert.Single(notes.GetItems(5, "Tasks")).ToString());
            Assert.Equal("Other", Assert.Single(notes.GetItems(6, "Contacts")).ToString());
        }

        private static WgsNote AddNote(WgsNoteProvider notes, string ownerTable, int ownerId, string text)
        {
            var note = new WgsNote(text) { OwnerTable = ownerTable, OwnerId = ownerId };
            notes.Add(note);
            return note;
        }
    }
}
