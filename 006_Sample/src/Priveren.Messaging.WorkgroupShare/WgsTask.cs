using System;
using System.Linq;
using Priveren.Messaging.Utilities;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents information about a task.
    /// </summary>
    public class WgsTask : WgsObject
    {
        /// <summary>
        /// Gets or sets the TaskProvider for the task.
        /// </summary>
        public WgsTaskProvider TaskProvider { get; set; }

        #region Fields
        // Common fields
        private String name;
        private Boolean complete;
        private DateTime? deadline;
        // Non-msgDB fields
        private DateTime? start;
        // Common fields
        private int? ownerId;
        private int? folder;
        private DateTime? created;
        private DateTime? modified;
        // Non-msgDB fields
        private DateTime? completed;
        private int? status;
        private int? percentageComplete;
        private int? totalWork;
        private int? actualWork;
        private String mileage;
        private String billingInformation;
        /// <summary>
        /// The field is named privateFlag because "private" is a C# keyword.
        /// </summary>
        private bool privateFlag;
        // Common fields
        private int? recurrence;
        private string categories;
        private int? priority;
        private string contacts;
        private string companies;
        // msgDB fields
        private string messageClass;
        private string assignedTo;
        private string formDescription;
        private string formDescription2;
        // Uninitialized fields to be populated when needed
        private WgsNoteCollection notes;
        #endregion


        /// <summary>
        /// Gets or sets the name of this task.
        /// </summary>
        /// <remarks>This member corresponds to the "Name" database field in the Task 
        /// table of the database.  The name is required to be unique.</remarks>
        public String Name
        {
            // The setter stores any value, including null. The uniqueness described in the remarks
            // is not checked here.
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the task's completion status.
        /// </summary>
        /// <remarks>This property corresponds to the "Complete" field in the Task table of
        /// the database. </remarks>
        public Boolean Complete
        {
            // Complete is independent of Completed and PercentageComplete. Setting it to true does
            // not stamp a completion time or set the percentage to 100.
            get { return this.complete; }
            set { this.complete = value; }
        }

        /// <summary>
        /// Gets or sets this task's deadline.
        /// </summary>
        /// <remarks>This property corresponds to the "DueBy" field in the Task table of
        /// the database, which in turn is populated from the Deadline property of the Outlook task. </remarks>
        public DateTime? Deadline
        {
            get { return this.deadline; }
            set { this.deadline = value; }
        }

        /// <summary>
        /// Gets or sets the start time of the task.
        /// </summary>
        /// <remarks>Corresponds to the StartDate property of the Outlook
        /// task. This field is ignored if the task is a msgDB task.</remarks>
        public DateTime? Start
        {
            // Per the remarks, this value is ignored for msgDB tasks, so setting it there has no
            // effect on what is stored.
            get { return this.start; }
            set { this.start = value; }
        }

        /// <summary>
        /// Gets or sets the ID of this task's owner.
        /// </summary>
        public int? OwnerId
        {
            // Null means no owner ID is set. This is not the same as an ID of 0.
            get { return this.ownerId; }
            set { this.ownerId = value; }
        }
        
        /// <summary>
        /// Gets or sets the folder containing this task.
        /// </summary>
        public int? Folder
        {
            get { return this.folder; }
            set { this.folder = value; }
        }

        /// <summary>
        /// Gets or sets the time this task was created.
        /// </summary>
        public DateTime? Created
        {
            get { return this.created; }
            set { this.created = value; }
        }

        /// <summary>
        /// Gets or sets the time this task was last modified.
        /// </summary>
        public DateTime? Modified
        {
            get { return this.modified; }
            set { this.modified = value; }
        }

        /// <summary>
        /// Gets or sets the time this task was completed. Ignored for msgDB tasks.
        /// </summary>
        public DateTime? Completed
        {
            // Nothing here sets this from Complete. Callers must keep the two consistent if they
            // need both.
            get { return this.completed; }
            set { this.completed = value; }
        }

        /// <summary>
        /// Gets or sets the current status of this task.
        /// </summary>
        /// <remarks>Corresponds to Status property in the Task table of the database.
        /// Should be null for msgDB tasks.</remarks>
        public int? Status
        {
            // The value is a raw integer with no enum here. Per the remarks, it should be null for
            // msgDB tasks.
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Gets or sets a number representing the percentage of this task completed to
        /// date. Valid values are between 0 and 100. Corrseponds to the PercentComplete
        /// property of the Task table of the database, and the PercentageComplete property
        /// of the Outlook task.
        /// </summary>
        /// <remarks>This property should be null for msgDB tasks.</remarks>
        public int? PercentageComplete
        {
            // The value is stored as given. The 0 to 100 range in the summary is not enforced, and
            // null means no value rather than 0.
            get { return this.percentageComplete; }
            set { this.percentageComplete = value; }
        }

        /// <summary>
        /// Gets or sets the amount of time, in minutes, required for to complete this task.
        /// Corresponds to the TotalWork property of the Task table of the database.
        /// </summary>
        /// <remarks>This property should be null for msgDB tasks.</remarks>
        /// <seealso cref="WgsTask.ActualWork"/>
        public int? TotalWork
        {
            // The value is in minutes, so 90 means an hour and a half. It is not tied to
            // ActualWork: for example, ActualWork 120 with TotalWork 90 is accepted.
            get { return this.totalWork; }
            set { this.totalWork = value; }
        }

        /// <summary>
        /// Gets or sets the number of minutes that have elapsed in completing this task. 
        /// Corresponds to the ActualWork property of the Task table of the database.
        /// </summary>
        /// <remarks>This property should be null for msgDB tasks.</remarks>
        /// <seealso cref="WgsTask.TotalWork"/>
        public int? ActualWork
        {
            // The value is in minutes, like TotalWork, and is stored without comparison to it.
            get { return this.actualWork; }
            set { this.actualWork = value; }
        }

        /// <summary>
        /// Gets or sets mileage information for this task.
        /// </summary>
        /// <remarks>This field corresponds to the "Mileage"
        /// property of the Task table of the database, and the Mileage property of the
        /// Outlook Task. This field is ignored for msgDB tasks. </remarks>
        public String Mileage
        {
            get { return this.mileage; }
            set { this.mileage = value; }
        }

        /// <summary>
        /// Gets or sets the billing information for this task.
        /// </summary>
        /// <remarks>This field corresponds to the BillingInformation property of the 
        /// Task table in the WGS database, and the BillingInformation property of the
        /// Outlook task. This field is ignored for msgDB tasks.</remarks>
        public String BillingInformation
        {
            get { return this.billingInformation; }
            set { this.billingInformation = value; }
        }

        /// <summary>
        /// Gets or sets whether this task is private.  If the value of this
        /// field is <c>true</c>, then this task is private, so its data
        /// should not be available to anyone other than its owner.
        /// </summary>
        /// <remarks>This field corresponds to the "Private" field of the 
        /// Task table of the database.</remarks>
        public Boolean Private
        {
            // This is a plain flag. Enforcing privacy is left to whoever reads the task.
            get { return this.privateFlag; }
            set { this.privateFlag = value; }
        }

        /// <summary>
        /// Gets or sets the recurrence pattern associated with this task.  If this task
        /// is not recurring, then this value is <c>null</c>.
        /// </summary>
        /// <remarks>This value corresponds to the "Recurrence" field in the database.</remarks>
        public WgsRecurrence Recurrence
        {
            // Null means the task does not recur. This is an auto-property with its own hidden
            // backing field.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets this tasks categories, with each separated by "; ".
        /// </summary>
        public String Categories
        {
            // Categories are joined with "; " (semicolon and space), for example "Work; Home".
            // Contacts and Companies are described as comma-separated instead, so the lists cannot
            // be split the same way.
            get { return this.categories; }
            set { this.categories = value; }
        }

        /// <summary>
        /// Gets or sets the priority for this task.
        /// </summary>
        /// <remarks> Used for msgDB tasks, but
        /// not in any meaningful way.</remarks>
        public int? Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }

        /// <summary>
        /// Gets or sets a comma separated list of the names of any contacts associated
        /// with this task.  Corresponds to the Contacts property of the
        /// Outlook task, and the Contacts(x).Name field of the database.
        /// </summary>
        /// <remarks>The contacts here will be related in that they are part of
        /// this task's corresponding distribution list.
        /// <p>These two WGS contact fields (<see cref="WgsTask.Contacts"/> and <see cref="WgsTask.Companies"/>)
        /// form the
        /// basis for fully resolving all of the details about all of the contacts
        /// associated with this task.</p></remarks>
        public String Contacts
        {
            // Per the remarks, each name here is meant to pair with the company at the same
            // position in Companies. Nothing in this class checks that the two lists have the same
            // length.
            get { return this.contacts; }
            set { this.contacts = value; }
        }

        /// <summary>
        /// Gets or sets a comma separated list of the names of any companies associated
        /// with this task.  Corresponds to the Contacts property of the
        /// Outlook task, and the Contacts(x).CompanyName field of the database.
        /// </summary>
        /// <remarks>The companies here will be related in that they are part of
        /// this task's corresponding distribution list.
        /// <p>These two WGS contact fields (<see cref="WgsTask.Contacts"/> and <see cref="WgsTask.Companies"/>)
        /// form the
        /// basis for fully resolving all of the details about all of the contacts
        /// associated with this task.</p></remarks>
        public String Companies
        {
            get { return this.companies; }
            set { this.companies = value; }
        }

        /// <summary>
        /// This is a "msgDB only" field.
        /// 
        /// Gets or sets the message class for this task.  Examples include:
        /// ExchangeTask.ErrandSystem.Message
        /// ExchangeTask.ErrandSystem.Response.Message
        /// ExchangeTask.Notification
        /// ExchangeTask.NotificationEAS
        /// ExchangeTask.ReplyToErrandSystem.Message
        /// IPM.Microsoft.Mobile.Voice
        /// IPM.Task
        /// </summary>
        /// <remarks>This field corresponds to the PR_MESSAGE_CLASS_W
        /// MAPI property.  For MAPI messages, it would be a string
        /// such as IPM.Note.Outgoing, IPM.Schedule.Meeting.Request,
        /// etc.  For SMTP messages, the "normal" values would be as
        /// above.</remarks>
        public String MessageClass
        {
            get { return this.messageClass; }
            set { this.messageClass = value; }
        }

        /// <summary>
        /// Gets or sets an address string representing who this task has been
        /// (or will be) assigned to.
        /// </summary>
        /// <remarks>This field corresponds to the MAPI 
        /// <c>PR_TASK_ACCEPTED_SENDER_EMAIL_ADDRESS</c> property.
        /// If this WAS Needs Reply when the plugged in received it, it is
        /// "normal" for this field to be <c>null</c>.
        /// 
        /// <p>If this is a "regular" "assign this task" task
        /// message, then the format of the string is recipientname;
        /// possibly-empty-list-of-alternate-names; email-address.  </p></remarks>
        public String AssignedTo
        {
            // The value is kept as a single raw string in the "name; alternates; address" form. It
            // is not parsed or checked here.
            get { return this.assignedTo; }
            set { this.assignedTo = value; }
        }

        /// <summary>
        /// Gets or sets a description of this task's data entry form.  Exchange sends this
        /// so that recipients of a task request who do not have the proper plugin installed
        /// can determine how to display the task.
        /// </summary>
        public String FormDescription
        {
            get { return this.formDescription; }
            set { this.formDescription = value; }
        }

        /// <summary>
        /// Gets or sets an alternative format to send a data entry form.  Exchange sends this
        /// so that recipients of a task request who do not have the proper plugin installed
        /// can determine how to display the task.  Most times, this will be an HTML
        /// version of the form embedded in the email.
        /// </summary>
        public String FormDescription2
        {
            get { return this.formDescription2; }
            set { this.formDescription2 = value; }
        }

        /// <summary>
        /// Gets a collection of notes owned by this task.
        /// </summary>
        public WgsNoteCollection Notes
        {
            // Notes are loaded on the first read and then cached in the field, so later reads
            // return the same collection even if TaskProvider changes. If GetItems returns null,
            // the field stays null and the next read queries again.
            get
            {
                // Get from the application, if we have not done so
                if (this.notes == null)
                {
                    if (this.TaskProvider is WgsSqlTaskProvider)
                    {
                        ((WgsSqlTaskProvider)this.TaskProvider).NoteProvider.Source = ((WgsSqlTaskProvider)this.TaskProvider).Source;
                        // The note provider's Source must be copied from the task provider before
                        // GetItems runs, so the notes come from the same source as the task.
                        // Reading this property therefore changes the note provider's Source as a
                        // side effect.
                        this.notes = ((WgsSqlTaskProvider)this.TaskProvider).NoteProvider.GetItems(this.Id, "Tasks");
                    }
                    else if (this.TaskProvider is WgsAccessTaskProvider)
                    {
                        ((WgsAccessTaskProvider)this.TaskProvider).NoteProvider.Source = ((WgsAccessTaskProvider)this.TaskProvider).Source;
                        // This follows the same order as the SQL branch: Source is copied first,
                        // then the notes are read with this task's Id and the "Tasks" string.
                        this.notes = ((WgsAccessTaskProvider)this.TaskProvider).NoteProvider.GetItems(this.Id, "Tasks");
                    }
                    else
                    {
                        // A null TaskProvider fails both type tests and ends up here, as does any
                        // other provider type. The empty collection is cached, so setting a
                        // provider after the first read will not load stored notes.
                        this.notes = new WgsNoteCollection();
                    }

                }
                return this.notes;
            }
        }

        /// <summary>
        /// This is an "Exchange native only" field.
        /// 
        /// Gets or sets a value indicating if reminders should be shown to the user.
        /// </summary>
        public bool Reminder
        {
            // Reminder and RemindTime are set separately. A time may be present while Reminder is
            // false, and the reverse.
            get;
            set;
        }

        /// <summary>
        /// This is an "Exchange native only" field.
        /// 
        /// The time of the first or initial reminder.
        /// </summary>
        public DateTime? RemindTime
        {
            get;
            set;
        }

        /// <summary>
        /// This is an "Exchange native only" field.
        /// 
        /// Time of when the flag should be ready, marked complete or deleted.
        /// </summary>
        public DateTimeOffset? FlagDueBy
        {
            // This uses DateTimeOffset, unlike the other DateTime? members, so it carries its UTC
            // offset. Converting between the two types can shift the value.
            get;
            set;
        }
    }
}
