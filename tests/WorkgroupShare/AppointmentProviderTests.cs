/*
 * Tests appointment storage on both the Sql and the Access provider source. OpenCalendar opens a
 * database and creates a user and a calendar folder, and every test needs it before
 * AddAppointment. AddAppointment writes a recurring appointment with a note and any number of
 * exceptions, each with its own note. The tests then read the appointment back, update it so that
 * child rows are dropped and added, filter by creation or modification date, and delete one
 * appointment or a whole folder. The last two checks confirm that the recurrence, its exceptions
 * and every note go with it.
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
    /// Appointments with their recurrence, its exceptions and the notes of both. (GetItemsByDate is not tested:
    /// both sources query it with host-only date SQL.)
    /// </summary>
    public class AppointmentProviderTests : WgsDatabaseTest
    {
        /// <summary>
        /// Shared start time. AddAppointment places each exception's OriginalStart a whole number
        /// of days after it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 4, 9, 0, 0);

        /// <summary>
        /// These four fields are set by OpenCalendar and read by AddAppointment and the tests.
        /// </summary>
        private WgsProviderSource source;
        private WgsAppointmentProvider appointments;
        private int user;
        private int folder;

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void AddedAppointmentIsReadBackWithItsRecurrenceExceptionsAndNotes(Type sourceType)
        {
            OpenCalendar(sourceType);

            // Add writes the new Id back into the appointment object, which is why the Id can be
            // read here.
            int id = AddAppointment("Standup", "Moved").Id;

            WgsAppointment read = this.appointments.GetItem(id);
            Assert.Equal("Standup", read.Name);
            Assert.Equal(Start, read.Start);
            Assert.True(read.Recurrence.NoEndDate);
            WgsRecurrenceException exception = Assert.Single(read.Recurrence.Exceptions);
            Assert.Equal("Moved", exception.Name);
            Assert.Equal("Moved note", Assert.Single(exception.Notes).ToString());
            Assert.Equal("Standup note", Assert.Single(read.Notes).ToString());
            // Adding an appointment sets its folder's LastItemUpdate.
            Assert.NotNull(this.source.GetProvider<WgsFolderProvider>().GetItem(this.folder).LastItemUpdate);
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void UpdateDeletesTheRowsOfRemovedExceptionsAndNotes(Type sourceType)
        {
            OpenCalendar(sourceType);
            // The appointment is read back so that its exceptions and notes carry their stored
            // ids. Exceptions[1] is "Cancelled", because AddAppointment keeps the order of the
            // names it is given.
            WgsAppointment appointment = this.appointments.GetItem(AddAppointment("Standup", "Moved", "Cancelled").Id);
            WgsRecurrenceException removed = appointment.Recurrence.Exceptions[1];
            appointment.Recurrence.Exceptions.Remove(removed);
            // This removes "Standup note", the appointment's only note, before a new one is added.
            appointment.Notes.RemoveAt(0);
            appointment.Notes.Add(new WgsNote("Agenda"));
            appointment.Name = "Daily standup";

            this.appointments.Update(appointment);
            // a second update of the same appointment, after the removal
            appointment.Recurrence.Exceptions.Add(new WgsRecurrenceException { Name = "Late", OriginalStart = Start.AddDays(9) });
            this.appointments.Update(appointment);

            WgsAppointment read = this.appointments.GetItem(appointment.Id);
            Assert.Equal("Daily standup", read.Name);
            // The expected order follows OriginalStart. "Moved" is at Start plus 1 day and "Late"
            // at Start plus 9 days.
            Assert.Equal(new[] { "Moved", "Late" }, read.Recurrence.Exceptions.Select(e => e.Name));
            Assert.Equal("Agenda", Assert.Single(read.Notes).ToString());
            // Notes are looked up by their parent's id and table name. The removed exception's
            // notes must be gone, not just detached.
            Assert.Empty(this.source.GetProvider<WgsNoteProvider>().GetItems(removed.Id, "RecurrenceExceptions"));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void SinceDateQueriesLeaveOutOlderAppointments(Type sourceType)
        {
            OpenCalendar(sourceType);
            AddAppointment("Old");
            AddAppointment("New");
            // Raw SQL backdates "Old", because Add stamps the current time. Both dates fall before
            // the 2010 cutoff used below.
            Execute("update Appointments set Created = '2001-01-01 00:00:00.000', Modified = '2001-01-01 00:00:00.000' where Name = 'Old'");

            // GetItems ignores dates and returns both appointments in insertion order. The date
            // overloads return or count only "New".
            Assert.Equal(new[] { "Old", "New" }, this.appointments.GetItems(this.folder).Select(a => a.Name));
            Assert.Equal("New", Assert.Single(this.appointments.GetModifiedItems(this.folder, new DateTime(2010, 1, 1))).Name);
            Assert.Equal(2, this.appointments.GetItemCount(this.folder));
            Assert.Equal(1, this.appointments.GetItemCount(this.folder, new DateTime(2010, 1, 1)));
        }

        [Theory]
        [InlineData(typeof(WgsSqlProviderSource))]
        [InlineData(typeof(WgsAccessProviderSource))]
        public void DeleteRemovesTheRecurrenceItsExceptionsAndAllNotes(Type sourceType)
        {
            OpenCalendar(sourceType);
            WgsAppointment kept = AddAppointment("Review", "Moved");
            WgsAppointment deleted = AddAppointment("Standup", "Moved");
            // The exception and note ids are captured before Delete so that their rows can still
            // be checked afterwards.
            WgsRecurrenceException exception = deleted.Recurrence.Exceptions[0];
            var exceptions = this.source.GetProvider<WgsRecurrenceExceptionProvider>();
            var notes = this.source.GetProvider<WgsNoteProvider>();

            this.appointments.Delete(deleted.Id);

            Assert.False(this.appointments.Exists(deleted.Id));
            Assert.False(this.source.GetProvider<WgsRecurrenceProvider>().Exists(deleted.Recurrence.Id));
            Assert.False(exceptions.Exists(exception.Id));
            Assert.False(notes.Exists(exception.Notes[0].Id));
            Assert.False(notes.Exists(deleted.Notes[0].Id));
            // Only "Review" is left, and its own exception survived the other appointment's
            // delete.
            Assert.Equal("Moved", Assert.Single(Assert.Single(this.appointments.GetItems(this.folder)).Recurrence.Exceptions).Name);

            // DeleteAll clears the folder, and it also removes the kept appointment's exception
            // and notes.
            this.appointments.DeleteAll(this.folder);

            Assert.Equal(0, this.appointments.GetItemCount(this.folder));
            Assert.False(exceptions.Exists(kept.Recurrence.Exceptions[0].Id));
            Assert.False(notes.Exists(kept.Notes[0].Id));
        }

        private void OpenCalendar(Type sourceType)
        {
            this.source = Open(sourceType);
            // AddUser returns the new user's id, which becomes the owner of both the folder and
            // the appointments.
            this.user = this.source.GetProvider<WgsUserProvider>().AddUser(new WgsUser { Name = "Ann Lee", LoginName = "ann", Email = "ann@example.com", WMUserID = 7 });
            var calendar = new WgsFolder { Name = "Calendar", Parent = 0, Owner = this.user, FolderType = "Appointments" };
            // Add sets calendar.Id, which the next line stores as the folder for every
            // appointment.
            this.source.GetProvider<WgsFolderProvider>().Add(calendar);
            this.folder = calendar.Id;
            this.appointments = this.source.GetProvider<WgsAppointmentProvider>();
        }

        /// <summary>
        /// Adds a daily appointment with a note and, for each name given, an exception with a note.
        /// </summary>
        private WgsAppointment AddAppointment(string name, params string[] exceptionNames)
        {
            var appointment = new WgsAppointment
            {
                Name = name, Start = Start, Duration = 30, OwnerId = this.user, Folder = this.folder,
                Recurrence = new WgsRecurrence { RecurrenceType = 0, Interval = 1, PatternStartDate = Start.Date, NoEndDate = true }
            };
            appointment.Notes.Add(new WgsNote(name + " note"));
            foreach (string exceptionName in exceptionNames)
            {
                // Count + 1 gives the first exception Start plus 1 day, the second Start plus 2
                // days, and so on, so no two exceptions share an OriginalStart.
                var exception = new WgsRecurrenceException { Name = exceptionName, OriginalStart = Start.AddDays(appointment.Recurrence.Exceptions.Count + 1) };
                exception.Notes.Add(new WgsNote(exceptionName + " note"));
                appointment.Recurrence.Exceptions.Add(exception);
            }
            this.appointments.Add(appointment);
            return appointment;
        }
    }
}
