-- WorkgroupShare database: the tables and columns the Access and Sql providers of
-- Priveren.Messaging.WorkgroupShare read and write. Both sources use the same tables.
-- Written for SQLite (the stand-in for SQL Server and Access, reached through its ODBC
-- driver); the declared types give the readers the .NET types they ask for:
-- integer -> Int32, smallint -> Int16, tinyint unsigned -> Byte, integer unsigned -> Int64,
-- bit -> Boolean, datetime -> DateTime, nvarchar/ntext -> String.
-- New ids are read back with "select max([ID]) ..." after the insert (the EAS device and
-- policy providers use "Output INSERTED.Id" instead, which only SQL Server runs).

create table Users (
    ID integer primary key autoincrement,
    WMUserId integer,
    Name nvarchar(255),
    Email nvarchar(255),
    LoginName nvarchar(255),
    Password nvarchar(255),
    WorkgroupShareUser bit
);

create table Groups (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    WMGroupId integer,
    ADGuid nvarchar(255),
    SID nvarchar(255),
    Created datetime,
    Modified datetime
);

create table GroupLinks (
    ID integer primary key autoincrement,
    [Group] integer,
    [User] integer,
    ADGuid nvarchar(255)
);

-- Src/Dst: a user, group or folder id; SrcType/DstType: 0 group, 1 user, 2 folder.
create table ACL (
    ID integer primary key autoincrement,
    Src integer,
    SrcType integer,
    Dst integer,
    DstType integer,
    AccessLevel integer
);

create table Folders (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Parent integer,
    Owner integer,
    ItemTable nvarchar(255),
    SystemFolder bit,
    InheritParentAccess bit,
    Created datetime,
    Modified datetime,
    SpecialType smallint,
    LastItemUpdate datetime,
    SyncFolder bit,
    [Rule] smallint,
    MoveToPublicFolder integer,
    Minutes integer,
    Validity integer,
    Subscribed bit,
    NoSelect bit
);

create table Contacts (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Owner integer,
    Folder integer,
    Created datetime,
    Modified datetime,
    JobTitle nvarchar(255),
    Company nvarchar(255),
    WebPageAddress nvarchar(255),
    IMAddress nvarchar(255),
    Private bit,
    Categories ntext,
    FileAs nvarchar(255),
    FreeBusyAddress nvarchar(255),
    Department nvarchar(255),
    Office nvarchar(255),
    ManagersName nvarchar(255),
    AssistantsName nvarchar(255),
    Profession nvarchar(255),
    Spouse nvarchar(255),
    NetMeetingAlias nvarchar(255),
    NetMeetingServer nvarchar(255),
    Anniversary datetime,
    Birthday datetime,
    Nickname nvarchar(255),
    MailingAddress integer,
    User1 nvarchar(255),
    User2 nvarchar(255),
    User3 nvarchar(255),
    User4 nvarchar(255),
    DistList bit,
    Title nvarchar(255),
    FirstName nvarchar(255),
    MiddleName nvarchar(255),
    LastName nvarchar(255),
    Suffix nvarchar(255),
    MessageClass nvarchar(255),
    Contacts ntext,
    OrgIDNo nvarchar(255),
    GovIDNo nvarchar(255),
    FlagDueBy datetime,
    FlagCompleteTime datetime,
    FlagRequest nvarchar(255),
    FlagStatus integer,
    FormDescription ntext,
    FormDescription2 ntext
);

-- Only the contact picture is kept here (OwnerTable 'Contacts').
create table Attachments (
    ID integer primary key autoincrement,
    OwnerTable nvarchar(255),
    OwnerID integer,
    AttachData ntext,
    AttachSize integer,
    AttachPath nvarchar(255),
    AttachType smallint,
    Encoding nvarchar(255),
    DisplayName nvarchar(255),
    [Position] integer,
    AttachID smallint,
    AttachFlags integer,
    MimeType nvarchar(255),
    ContentID nvarchar(255)
);

create table Appointments (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Start datetime,
    Duration integer,
    Owner integer,
    Folder integer,
    Created datetime,
    Modified datetime,
    Location nvarchar(255),
    Reminder bit,
    RemindTime integer,
    AllDay bit,
    Private bit,
    Recurrence integer,
    BusyStatus integer,
    Categories ntext,
    After datetime,
    NextReminder datetime,
    LabelColour integer,
    OptionalAttendees ntext,
    RequiredAttendees ntext,
    Contacts ntext,
    MessageClass nvarchar(255),
    FormDescription ntext,
    FormDescription2 ntext,
    PriverenTimeZone nvarchar(255),
    GlobalId nvarchar(255),
    SequenceNumber integer,
    Importance integer,
    FlagDueBy datetime,
    Organizer nvarchar(255)
);

-- Shared by appointments and tasks (their Recurrence column; 0 means none).
create table Recurrences (
    ID integer primary key autoincrement,
    RecurrenceType integer,
    DayOfMonth integer,
    DayOfWeekMask integer,
    Instance integer,
    Duration integer,
    EndTime datetime,
    Interval integer,
    MonthOfYear integer,
    NoEndDate bit,
    PatternStartDate datetime,
    PatternEndDate datetime,
    StartTime datetime,
    Occurrences integer,
    EndType integer
);

create table RecurrenceExceptions (
    ID integer primary key autoincrement,
    Recurrence integer,
    Deleted bit,
    OriginalStart datetime,
    Name nvarchar(255),
    Start datetime,
    Duration integer,
    Location nvarchar(255),
    AllDay bit,
    Reminder bit,
    RemindTime integer,
    BusyStatus integer
);

create table Tasks (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Complete bit,
    Deadline datetime,
    Start datetime,
    Owner integer,
    Folder integer,
    Created datetime,
    Modified datetime,
    Completed datetime,
    Status integer,
    PercentageComplete integer,
    TotalWork integer,
    ActualWork integer,
    Mileage nvarchar(255),
    BillingInformation nvarchar(255),
    Private bit,
    Recurrence integer,
    Categories ntext,
    Priority integer,
    Contacts ntext,
    Companies nvarchar(255),
    MessageClass nvarchar(255),
    AssignedTo nvarchar(255),
    FormDescription ntext,
    FormDescription2 ntext,
    Reminder bit,
    RemindTime datetime,
    FlagDueBy datetime
);

create table Journal (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Owner integer,
    Folder integer,
    Created datetime,
    Modified datetime,
    Private bit,
    Categories ntext,
    MessageClass nvarchar(255)
);

create table NoteItems (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    Created datetime,
    Modified datetime,
    Owner integer,
    Folder integer,
    Private bit,
    Categories ntext,
    Color integer,
    [Left] integer,
    [Top] integer,
    Width integer,
    Height integer,
    MessageClass nvarchar(255),
    Contacts ntext
);

-- The sub-tables below belong to a record of OwnerTable ('Contacts', 'Appointments', 'Tasks', ...) with id OwnerID.
create table Notes (
    ID integer primary key autoincrement,
    [Text] ntext,
    Format nvarchar(255),
    Encoding nvarchar(255),
    Charset nvarchar(255),
    OwnerTable nvarchar(255),
    OwnerID integer,
    BodyType smallint
);

create table Addresses (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    OwnerTable nvarchar(255),
    OwnerID integer,
    Address1 nvarchar(255),
    Address2 nvarchar(255),
    Address3 nvarchar(255),
    Address4 nvarchar(255),
    Town nvarchar(255),
    County nvarchar(255),
    Country nvarchar(255),
    Postcode nvarchar(255)
);

create table EmailAddresses (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    OwnerTable nvarchar(255),
    OwnerID integer,
    Address nvarchar(255)
);

create table PhoneNumbers (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    OwnerTable nvarchar(255),
    OwnerID integer,
    [Number] nvarchar(255)
);

create table Recipients (
    ID integer primary key autoincrement,
    Name nvarchar(255),
    OwnerTable nvarchar(255),
    OwnerID integer,
    Address nvarchar(255),
    Created datetime,
    Modified datetime
);

-- Exchange ActiveSync (Sql source only). Item and folder ids are GUIDs.
create table EasDeviceInformation (
    Id integer primary key autoincrement,
    DeviceId nvarchar(255),
    Notes nvarchar(255),
    OwnerId integer,
    EasProvisionPolicyId integer unsigned,
    RemoteWipeRequested bit,
    RemoteWipeCompleted bit,
    Model nvarchar(255),
    IMEI nvarchar(255),
    FriendlyName nvarchar(255),
    OS nvarchar(255),
    OSLanguage nvarchar(255),
    PhoneNumber nvarchar(255),
    MobileOperator nvarchar(255),
    UserAgent nvarchar(255),
    DevicePassword nvarchar(255)
);

-- ApprovedApplicationList and UnapprovedInROMApplicationList hold "$$$"-separated lists.
create table EasProvisionPolicy (
    Id integer primary key autoincrement,
    Name nvarchar(255),
    Note nvarchar(255),
    AllowNonProvisionableDevices bit,
    PolicyKey integer unsigned,
    AllowBluetooth tinyint unsigned,
    AllowBrowser bit,
    AllowCamera bit,
    AllowConsumerEmail bit,
    AllowDesktopSync bit,
    AllowHTMLEmail bit,
    AllowInternetSharing bit,
    AllowIrDA bit,
    AllowPOPIMAPEmail bit,
    AllowRemoteDesktop bit,
    AllowSimpleDevicePassword bit,
    AllowSMIMEEncryptionAlgorithmNegotiation tinyint unsigned,
    AllowSMIMESoftCerts bit,
    AllowStorageCard bit,
    AllowTextMessaging bit,
    AllowUnsignedApplications bit,
    AllowUnsignedInstallationPackages bit,
    AllowWifi bit,
    AlphanumericDevicePasswordRequired bit,
    ApprovedApplicationList ntext,
    AttachmentsEnabled bit,
    DevicePasswordEnabled bit,
    DevicePasswordExpiration integer unsigned,
    DevicePasswordHistory integer unsigned,
    MaxAttachmentSize integer unsigned,
    MaxCalendarAgeFilter tinyint unsigned,
    MaxDevicePasswordFailedAttempts tinyint unsigned,
    MaxEmailAgeFilter tinyint unsigned,
    MaxEmailBodyTruncationSize integer,
    MaxEmailHTMLBodyTruncationSize integer,
    MaxInactivityTimeDeviceLock integer unsigned,
    MinDevicePasswordComplexCharacters tinyint unsigned,
    MinDevicePasswordLength tinyint unsigned,
    PasswordRecoveryEnabled bit,
    RequireDeviceEncryption bit,
    RequireEncryptedSMIMEMessages bit,
    RequireEncryptionSMIMEAlgorithm tinyint unsigned,
    RequireManualSyncWhenRoaming bit,
    RequireSignedSMIMEAlgorithm tinyint unsigned,
    RequireSignedSMIMEMessages bit,
    RequireStorageCardEncryption bit,
    UnapprovedInROMApplicationList ntext
);

create table EasSyncKeys (
    DeviceId integer,
    ItemId uniqueidentifier,
    SyncKey integer unsigned,
    PreviousSyncKey integer unsigned
);

create table EasItemSync (
    DeviceId integer,
    ItemId uniqueidentifier,
    FolderId uniqueidentifier,
    Timestamp datetime,
    EmailFlags integer,
    SyncKey integer unsigned
);

create table EasFolderSync (
    DeviceId integer,
    ItemUid uniqueidentifier,
    ParentUid uniqueidentifier,
    FolderName nvarchar(255)
);

-- ItemType: EasCacheItemType.
create table EasCacheItem (
    Id integer primary key autoincrement,
    DeviceId integer,
    ItemType integer,
    FolderId uniqueidentifier,
    Value ntext
);
