/*
 * Tests the task provider on both sources, including the recurrence a task may carry and its
 * notes. OpenTasks must set the tasks field first. Day builds UTC midnight dates in one fixed year
 * so that start days, pattern ranges and query windows line up. Weekly makes a recurrence whose
 * pattern runs between two days; the update and delete tests check that this recurrence row moves
 * with its task. Two tests backdate rows with plain SQL through Execute on the Modified or Created
 * column, then filter on Since, a cutoff that lies after the backdated value and before the rows
 * were added.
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
    public class TaskProviderTests : WgsItemTest
    {
        /// <summary>
        /// Cutoff for the modified and created filters; only rows backdated with Execute fall
        /// before it.
        /// </summary>
        private static readonly DateTime Since = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private WgsTaskProvider tasks;

        private void OpenTasks(Type sourceType)
        {
            OpenFolder(sourceType, "Tasks");
            this.tasks = this.Source.GetProvider<WgsTaskProvider>();
        }

        /// <summary>
        /// Month and day in one fixed year at UTC midnight; for example Day(3, 10) lies inside the
        /// window Day(3, 1) to Day(3, 31), and Day(2, 10) does not.
        /// </summary>
        private static DateTime Day(int month, int day)
        {
            return new DateTime(2024, month, day, 0, 0, 0, DateTimeKind.Utc);
        }

        private WgsTask AddTask(WgsFolder to, string name, DateTime start, WgsRecurrence recurrence = null, string note = null)
        {
            var task = new WgsTask { Name = name, Start = start, OwnerId = to.Owner, Folder = to.Id, Recurrence = recurrence };
            // The note goes into the task's Notes list, so Add itself must store it.
            if (note != null)
                task.Notes.Add(new WgsNote { Text = note });
            this.tasks.Add(task);
            return task;
        }

        /// <summary>
        /// Only PatternStartDate, PatternEndDate and StartTime vary with the arguments; the other
        /// fields are the same in every pattern, and the tests read back only PatternEndDate.
        /// </summary>
        private static WgsRecurrence Weekly(DateTime from, DateTime to)
        {
            return new WgsRecurrence
            {
                RecurrenceType = 1, DayOfMonth = 0, DayOfWeekMask = 2, Instance = 0, Duration = 60, EndTime = from, Interval = 1,
                MonthOfYear = 0, PatternStartDate = from, PatternEndDate = to, StartTime = from, Occurrences = 0
            };
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedTaskIsReadBackWithItsRecurrenceAndNotes(Type sourceType)
        {
            OpenTasks(sourceType);

            WgsTask task = AddTask(this.Folder, "Report", Day(3, 1), Weekly(Day(3, 1), Day(4, 1)), "draft first");

            WgsTask read = this.tasks.GetItem(task.Id);
            Assert.Equal("Report", read.Name);
            Assert.Equal("IPM.Task", read.MessageClass);
            Assert.Equal(Day(4, 1), read.Recurrence.PatternEndDate);
            Assert.Equal("draft first", Assert.Single(read.Notes).Text);
            // Adding a task must also set the folder's LastItemUpdate, which is read here through
            // the folder provider.
            Assert.NotNull(this.Source.GetProvider<WgsFolderProvider>().GetItem(this.Folder.Id).LastItemUpdate);
            // A task added with a null name is stored and comes back with Name still null.
            Assert.Null(this.tasks.GetItem(AddTask(this.Folder, null, Day(3, 2)).Id).Name);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateWritesTaskAndRecurrenceAndDeletesRemovedNote(Type sourceType)
        {
            OpenTasks(sourceType);
            // The task is read back first so that Recurrence and Notes are the stored ones; the
            // pattern end then moves from Day(4, 1) to Day(5, 1) and the note is removed.
            WgsTask task = this.tasks.GetItem(AddTask(this.Folder, "Report", Day(3, 1), Weekly(Day(3, 1), Day(4, 1)), "draft first").Id);

            task.Name = "Final report";
            task.Recurrence.PatternEndDate = Day(5, 1);
            task.Notes.RemoveAt(0);
            this.tasks.Update(task);

            WgsTask read = this.tasks.GetItem(task.Id);
            Assert.Equal("Final report", read.Name);
            Assert.Equal(Day(5, 1), read.Recurrence.PatternEndDate);
            Assert.Empty(read.Notes);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ModifiedItemsLeaveOutTasksUnchangedSince(Type sourceType)
        {
            OpenTasks(sourceType);
            AddTask(this.Folder, "Old", Day(3, 1));
            AddTask(this.Folder, "New", Day(3, 1));
            // Plain SQL backdates only the row named 'Old', so GetModifiedItems must filter on the
            // Modified column to leave it out.
            Execute("update Tasks set Modified = '2000-01-01 00:00:00' where Name = 'Old'");

            Assert.Equal(new[] { "New" }, this.tasks.GetModifiedItems(this.Folder.Id, Since).Select(t => t.Name));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ItemCountsCountTheFolderAndThoseCreatedSince(Type sourceType)
        {
            OpenTasks(sourceType);
            AddTask(this.Folder, "Old", Day(3, 1));
            AddTask(this.Folder, "New", Day(3, 1));
            // A task in another folder keeps the plain count at 2 rather than 3.
            AddTask(AddFolder("Tasks", "bob"), "Elsewhere", Day(3, 1));
            Execute("update Tasks set Created = '2000-01-01 00:00:00' where Name = 'Old'");

            Assert.Equal(2, this.tasks.GetItemCount(this.Folder.Id));
            // With the cutoff, the backdated 'Old' row drops out, leaving a count of 1.
            Assert.Equal(1, this.tasks.GetItemCount(this.Folder.Id, Since));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteRemovesTaskWithItsRecurrenceAndNotes(Type sourceType)
        {
            OpenTasks(sourceType);
            WgsTask task = AddTask(this.Folder, "Report", Day(3, 1), Weekly(Day(3, 1), Day(4, 1)), "draft first");

            this.tasks.Delete(task.Id);

            Assert.False(this.tasks.Exists(task.Id));
            // The recurrence id is read from the object passed to Add, so Add must have filled it
            // in.
            Assert.False(this.Source.GetProvider<WgsRecurrenceProvider>().Exists(task.Recurrence.Id));
            Assert.Empty(NotesOf(task.Id, "Tasks"));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteAllEmptiesOnlyTheGivenFolder(Type sourceType)
        {
            OpenTasks(sourceType);
            // No recurrence here; the named argument skips over the recurrence parameter.
            WgsTask task = AddTask(this.Folder, "Report", Day(3, 1), note: "draft first");
            WgsFolder other = AddFolder("Tasks", "bob");
            AddTask(other, "Elsewhere", Day(3, 1));

            this.tasks.DeleteAll(this.Folder.Id);

            Assert.Empty(this.tasks.GetItems(this.Folder.Id));
            Assert.Empty(NotesOf(task.Id, "Tasks"));
            Assert.Single(this.tasks.GetItems(other.Id));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void ItemsByDateAreTheFoldersTasksStartingInRangeOrRecurringAcrossIt(Type sourceType)
        {
            OpenTasks(sourceType);
            AddTask(this.Folder, "In range", Day(3, 10));
            AddTask(this.Folder, "Before", Day(2, 10));
            // This task starts before the window, but its pattern runs from Day(1, 10) to Day(6,
            // 30), across the whole window.
            AddTask(this.Folder, "Recurring", Day(1, 10), Weekly(Day(1, 10), Day(6, 30)));
            AddTask(AddFolder("Tasks", "bob"), "Elsewhere", Day(3, 10));

            WgsTaskCollection found = this.tasks.GetItemsByDate(this.Folder.Id, Day(3, 1), Day(3, 31));

            // "Before" starts ahead of the window and does not recur, and "Elsewhere" is in
            // another folder, so both are left out; the names are sorted, so result order is not
            // checked.
            Assert.Equal(new[] { "In range", "Recurring" }, found.Select(t => t.Name).OrderBy(n => n));
        }
    }
}
