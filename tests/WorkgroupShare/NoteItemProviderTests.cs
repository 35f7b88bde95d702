/*
 * Tests the sticky-note item provider on both sources. Unlike the journal tests, notes are put
 * into the item's own Notes list before Add, so the provider itself has to write them.
 * OpenNoteItems sets the noteItems field and must run before AddNoteItem. Each item carries the
 * same colour and geometry values, which the round-trip test compares as one nullable-int array.
 * One fact runs only against Access and stores a 300-character name, then checks that the Id set
 * by Add reads back that exact name.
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
    public class NoteItemProviderTests : WgsItemTest
    {
        /// <summary>
        /// Set only by OpenNoteItems; null before it runs.
        /// </summary>
        private WgsNoteItemProvider noteItems;

        private void OpenNoteItems(Type sourceType)
        {
            OpenFolder(sourceType, "Notes");
            this.noteItems = this.Source.GetProvider<WgsNoteItemProvider>();
        }

        /// <summary>
        /// With note left null no note is attached, so items both with and without notes are
        /// created through this one helper.
        /// </summary>
        private WgsNoteItem AddNoteItem(WgsFolder to, string name, string note = null)
        {
            var item = new WgsNoteItem { Name = name, OwnerId = to.Owner, Folder = to.Id, Color = 3, Left = 10, Top = 20, Width = 200, Height = 100 };
            if (note != null)
                item.Notes.Add(new WgsNote { Text = note });
            this.noteItems.Add(item);
            return item;
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedNoteItemIsReadBackAsStickyNoteWithItsNotes(Type sourceType)
        {
            OpenNoteItems(sourceType);

            WgsNoteItem item = AddNoteItem(this.Folder, "Buy milk", "and bread");

            WgsNoteItem read = this.noteItems.GetItem(item.Id);
            Assert.Equal("Buy milk", read.Name);
            // The five values are compared in order (colour 3, left 10, top 20, width 200, height
            // 100) as int?, so a swap between any two columns fails the assert.
            Assert.Equal(new int?[] { 3, 10, 20, 200, 100 }, new[] { read.Color, read.Left, read.Top, read.Width, read.Height });
            Assert.Equal("IPM.StickyNote", read.MessageClass);
            // Assert.Single also fails if the note was written twice.
            Assert.Equal("and bread", Assert.Single(read.Notes).Text);
        }

        [Fact]
        public void AddFindsTheIdOfANameTooLongForAccessEquality()
        {
            OpenNoteItems(typeof(WgsAccessProviderSource));
            // A 300-character name; the test checks only that the Id Add produced points to a row
            // holding this same name.
            string name = new string('x', 300);

            WgsNoteItem item = AddNoteItem(this.Folder, name);

            Assert.Equal(name, this.noteItems.GetItem(item.Id).Name);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateWritesNoteItemAndDeletesRemovedNote(Type sourceType)
        {
            OpenNoteItems(sourceType);
            // The item is read back first so that Notes holds the stored note before it is removed
            // and Update is called.
            WgsNoteItem item = this.noteItems.GetItem(AddNoteItem(this.Folder, "Buy milk", "and bread").Id);

            item.Name = "Buy oat milk";
            item.Left = 50;
            item.Notes.RemoveAt(0);
            this.noteItems.Update(item);

            WgsNoteItem read = this.noteItems.GetItem(item.Id);
            Assert.Equal("Buy oat milk", read.Name);
            Assert.Equal(50, read.Left);
            Assert.Empty(read.Notes);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ItemCountCountsTheFolder(Type sourceType)
        {
            OpenNoteItems(sourceType);
            AddNoteItem(this.Folder, "Buy milk");
            AddNoteItem(this.Folder, "Call Bob");
            // The third item sits in a separate folder, so the expected count is 2, not 3.
            AddNoteItem(AddFolder("Notes", "bob"), "Elsewhere");

            Assert.Equal(2, this.noteItems.GetItemCount(this.Folder.Id));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteRemovesNoteItemWithItsNotes(Type sourceType)
        {
            OpenNoteItems(sourceType);
            WgsNoteItem item = AddNoteItem(this.Folder, "Buy milk", "and bread");

            this.noteItems.Delete(item.Id);

            Assert.False(this.noteItems.Exists(item.Id));
            // These notes are looked up under owner table "NoteItems", not "Journal" as for
            // journal entries.
            Assert.Empty(NotesOf(item.Id, "NoteItems"));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteAllEmptiesOnlyTheGivenFolder(Type sourceType)
        {
            OpenNoteItems(sourceType);
            WgsNoteItem item = AddNoteItem(this.Folder, "Buy milk", "and bread");
            WgsFolder other = AddFolder("Notes", "bob");
            AddNoteItem(other, "Elsewhere");

            this.noteItems.DeleteAll(this.Folder.Id);

            Assert.Empty(this.noteItems.GetItems(this.Folder.Id));
            Assert.Empty(NotesOf(item.Id, "NoteItems"));
            // Only the other folder's item remains after DeleteAll.
            Assert.Equal(new[] { "Elsewhere" }, this.noteItems.GetItems(other.Id).Select(n => n.Name));
        }
    }
}
