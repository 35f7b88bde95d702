/*
 * Stores and loads EasProvisionPolicy records in a single SQL table over ODBC, with one column per
 * policy setting. Add, Update, Delete and the two read paths each set up a statement through a
 * query helper and name the columns with the static QueryHelperField descriptors at the bottom of
 * the class. Each one takes an OdbcConnection from the pool in Source.Connections for a single
 * command, and the using block returns it. The reads list 47 columns in a fixed order and ReadItem
 * pulls them back by position, so GetItems, GetItem and ReadItem must change together. The two
 * application lists are saved as one string joined with "$$$" and split back on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using Priveren.Messaging.Utilities;

namespace Priveren.Messaging.WorkgroupShare.Providers.Sql
{
	/// <summary>
	/// SQL-backed EasProvisionPolicyProvider. Its only instance state is Source; the column
	/// descriptors and table name are static and shared by every instance.
	/// </summary>
	public class EasSqlProvisionPolicyProvider : EasProvisionPolicyProvider
	{
		/// <summary>
		/// Only stores the source. No connection is opened and nothing is checked here, so a bad
		/// source shows up on the first call that uses it.
		/// </summary>
		public EasSqlProvisionPolicyProvider(WgsSqlProviderSource Source)
		{
			this.Source = Source;

		}

		/// <summary>
		/// Every method reads Source when it runs, so assigning a new source sends later calls to
		/// that source's connection pool.
		/// </summary>
		public WgsSqlProviderSource Source { get; set; }
		
		/// <summary>
		/// Inserts one row holding every setting except Id, then writes the new row's Id back into
		/// item.Id. The extra text given to the insert helper asks the database to output the
		/// inserted Id, which is the single value ExecuteScalar reads.
		/// </summary>
		public override void Add(EasProvisionPolicy item)
		{
			var helper = new QueryHelperInsert(Source, TableName, "Output INSERTED.Id");
			helper.AddParam(Name, item.Name);
			helper.AddParam(Note, item.Note);
			helper.AddParam(AllowNonProvisionableDevices, item.AllowNonProvisionableDevices);
			helper.AddParam(PolicyKey, item.PolicyKey);
			helper.AddParam(AllowBluetooth, item.AllowBluetooth);
			helper.AddParam(AllowBrowser, item.AllowBrowser);
			helper.AddParam(AllowCamera, item.AllowCamera);
			helper.AddParam(AllowConsumerEmail, item.AllowConsumerEmail);
			helper.AddParam(AllowDesktopSync, item.AllowDesktopSync);
			helper.AddParam(AllowHTMLEmail, item.AllowHTMLEmail);
			helper.AddParam(AllowInternetSharing, item.AllowInternetSharing);
			helper.AddParam(AllowIrDA, item.AllowIrDA);
			helper.AddParam(AllowPOPIMAPEmail, item.AllowPOPIMAPEmail);
			helper.AddParam(AllowRemoteDesktop, item.AllowRemoteDesktop);
			helper.AddParam(AllowSimpleDevicePassword, item.AllowSimpleDevicePassword);
			helper.AddParam(AllowSMIMEEncryptionAlgorithmNegotiation, item.AllowSMIMEEncryptionAlgorithmNegotiation);
			helper.AddParam(AllowSMIMESoftCerts, item.AllowSMIMESoftCerts);
			helper.AddParam(AllowStorageCard, item.AllowStorageCard);
			helper.AddParam(AllowTextMessaging, item.AllowTextMessaging);
			helper.AddParam(AllowUnsignedApplications, item.AllowUnsignedApplications);
			helper.AddParam(AllowUnsignedInstallationPackages, item.AllowUnsignedInstallationPackages);
			helper.AddParam(AllowWifi, item.AllowWifi);
			helper.AddParam(AlphanumericDevicePasswordRequired, item.AlphanumericDevicePasswordRequired);
			// The list becomes one string. For example, ["a", "b"] is stored as "a$$$b", and an
			// empty list is stored as "". ReadItem splits on the same separator and drops empty
			// pieces, so an empty entry, or an entry that contains "$$$", does not come back
			// unchanged.
			helper.AddParam(ApprovedApplicationList, String.Join("$$$", item.ApprovedApplicationList));
			helper.AddParam(AttachmentsEnabled, item.AttachmentsEnabled);
			helper.AddParam(DevicePasswordEnabled, item.DevicePasswordEnabled);
			helper.AddParam(DevicePasswordExpiration, item.DevicePasswordExpiration);
			helper.AddParam(DevicePasswordHistory, item.DevicePasswordHistory);
			helper.AddParam(MaxAttachmentSize, item.MaxAttachmentSize);
			helper.AddParam(MaxCalendarAgeFilter, item.MaxCalendarAgeFilter);
			helper.AddParam(MaxDevicePasswordFailedAttempts, item.MaxDevicePasswordFailedAttempts);
			helper.AddParam(MaxEmailAgeFilter, item.MaxEmailAgeFilter);
			helper.AddParam(MaxEmailBodyTruncationSize, item.MaxEmailBodyTruncationSize);
			helper.AddParam(MaxEmailHTMLBodyTruncationSize, item.MaxEmailHTMLBodyTruncationSize);
			helper.AddParam(MaxInactivityTimeDeviceLock, item.MaxInactivityTimeDeviceLock);
			helper.AddParam(MinDevicePasswordComplexCharacters, item.MinDevicePasswordComplexCharacters);
			helper.AddParam(MinDevicePasswordLength, item.MinDevicePasswordLength);
			helper.AddParam(PasswordRecoveryEnabled, item.PasswordRecoveryEnabled);
			helper.AddParam(RequireDeviceEncryption, item.RequireDeviceEncryption);
			helper.AddParam(RequireEncryptedSMIMEMessages, item.RequireEncryptedSMIMEMessages);
			helper.AddParam(RequireEncryptionSMIMEAlgorithm, item.RequireEncryptionSMIMEAlgorithm);
			helper.AddParam(RequireManualSyncWhenRoaming, item.RequireManualSyncWhenRoaming);
			helper.AddParam(RequireSignedSMIMEAlgorithm, item.RequireSignedSMIMEAlgorithm);
			helper.AddParam(RequireSignedSMIMEMessages, item.RequireSignedSMIMEMessages);
			helper.AddParam(RequireStorageCardEncryption, item.RequireStorageCardEncryption);
			helper.AddParam(UnapprovedInROMApplicationList, String.Join("$$$", item.UnapprovedInROMApplicationList));

			
			// The connection is taken only after all parameters are added, so it is held just
			// while the statement runs. The using block returns it to the pool even when execution
			// throws.
			using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
			{
				using (OdbcCommand cmd = helper.GetCommand())
				{
					cmd.Connection = connection.Item;
					// ExecuteScalar returns object, and the unboxing cast works only if the value
					// is a boxed int, which matches the Int type of the Id column. item.Id is
					// assigned only after the insert succeeds.
					item.Id = (int)cmd.ExecuteScalar();
				}
			}
		}

		

		/// <summary>
		/// Only item.Id is used; every other property of the item is ignored.
		/// </summary>
		public override void Delete(EasProvisionPolicy item)
		{
			Delete(item.Id);
		}

		/// <summary>
		/// Removes the row whose Id equals id. The affected-row count from ExecuteNonQuery is
		/// discarded, so an id with no row completes without error.
		/// </summary>
		public override void Delete(int id)
		{
			var helper = new QueryHelperDelete(Source, TableName);
			// Without this filter the delete statement would have no condition on Id.
			helper.AddWhereParam(Id, id, "=");

			using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
			{
				using (OdbcCommand cmd = helper.GetCommand())
				{
					cmd.Connection = connection.Item;
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Answers by loading the whole row through GetItem. The bare catch turns every failure
		/// into false: the not-found IndexOutOfRangeException, and also connection errors, SQL
		/// errors and conversion errors thrown inside ReadItem.
		/// </summary>
		public override bool Exists(int id)
		{
			try
			{
				GetItem(id);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Loads every row, because no where parameter is added. No ordering is requested here. An
		/// empty table gives an empty list, never null.
		/// </summary>
		public override List<EasProvisionPolicy> GetItems()
		{
			var items = new List<EasProvisionPolicy>();

			var helper = new QueryHelperReader(Source, TableName,
			                                   null);

			// ReadItem reads columns by position, starting with Id at 0 and ending with
			// UnapprovedInROMApplicationList at 46. Adding, removing or reordering a line here
			// without the same change in ReadItem shifts every later value into the wrong
			// property.
			helper.AddParam(Id);
			helper.AddParam(Name);
			helper.AddParam(Note);
			helper.AddParam(AllowNonProvisionableDevices);
			helper.AddParam(PolicyKey);
			helper.AddParam(AllowBluetooth);
			helper.AddParam(AllowBrowser);
			helper.AddParam(AllowCamera);
			helper.AddParam(AllowConsumerEmail);
			helper.AddParam(AllowDesktopSync);
			helper.AddParam(AllowHTMLEmail);
			helper.AddParam(AllowInternetSharing);
			helper.AddParam(AllowIrDA);
			helper.AddParam(AllowPOPIMAPEmail);
			helper.AddParam(AllowRemoteDesktop);
			helper.AddParam(AllowSimpleDevicePassword);
			helper.AddParam(AllowSMIMEEncryptionAlgorithmNegotiation);
			helper.AddParam(AllowSMIMESoftCerts);
			helper.AddParam(AllowStorageCard);
			helper.AddParam(AllowTextMessaging);
			helper.AddParam(AllowUnsignedApplications);
			helper.AddParam(AllowUnsignedInstallationPackages);
			helper.AddParam(AllowWifi);
			helper.AddParam(AlphanumericDevicePasswordRequired);
			helper.AddParam(ApprovedApplicationList);
			helper.AddParam(AttachmentsEnabled);
			helper.AddParam(DevicePasswordEnabled);
			helper.AddParam(DevicePasswordExpiration);
			helper.AddParam(DevicePasswordHistory);
			helper.AddParam(MaxAttachmentSize);
			helper.AddParam(MaxCalendarAgeFilter);
			helper.AddParam(MaxDevicePasswordFailedAttempts);
			helper.AddParam(MaxEmailAgeFilter);
			helper.AddParam(MaxEmailBodyTruncationSize);
			helper.AddParam(MaxEmailHTMLBodyTruncationSize);
			helper.AddParam(MaxInactivityTimeDeviceLock);
			helper.AddParam(MinDevicePasswordComplexCharacters);
			helper.AddParam(MinDevicePasswordLength);
			helper.AddParam(PasswordRecoveryEnabled);
			helper.AddParam(RequireDeviceEncryption);
			helper.AddParam(RequireEncryptedSMIMEMessages);
			helper.AddParam(RequireEncryptionSMIMEAlgorithm);
			helper.AddParam(RequireManualSyncWhenRoaming);
			helper.AddParam(RequireSignedSMIMEAlgorithm);
			helper.AddParam(RequireSignedSMIMEMessages);
			helper.AddParam(RequireStorageCardEncryption);
			helper.AddParam(UnapprovedInROMApplicationList);

			
			// Unlike Add and Update, the command is built before the connection is taken. The
			// nested usings still dispose the reader first, then return the connection, then
			// dispose the command.
			using (OdbcCommand cmd = helper.GetCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					cmd.Connection = connection.Item;
					using (OdbcDataReader reader = cmd.ExecuteReader())
					{
						// A new EasProvisionPolicy is filled for each row, so the items in the
						// list share no state with one another.
						while (reader.Read())
						{
							var item = new EasProvisionPolicy();
							ReadItem(reader, item);
							items.Add(item);
						}
					}
				}
			}

			return items;
		}

		/// <summary>
		/// Fills item from the current row of reader. ordinal is read and then incremented on each
		/// step, so each property takes the next column: Id 0, Name 1, Note 2,
		/// AllowNonProvisionableDevices 3, PolicyKey 4, and so on. Every column list that feeds
		/// this method must use exactly this sequence.
		/// </summary>
		private static void ReadItem(OdbcDataReader reader, EasProvisionPolicy item)
		{
			var ordinal = 0;

			item.Id = reader.GetInt32(ordinal++);
			// Name and Note use plain GetString, not the DBNull-aware reader used for the two list
			// columns.
			item.Name = reader.GetString(ordinal++);
			item.Note = reader.GetString(ordinal++);
			item.AllowNonProvisionableDevices = reader.GetNullableBoolean(ordinal++);
			item.PolicyKey = reader.GetUInt32(ordinal++);
			// Enum settings are stored as TinyInt bytes. The nullable byte is turned into the enum
			// by ParseEnum.Parse, which decides how a null or an unknown number is handled.
			item.AllowBluetooth = ParseEnum.Parse<EasAllowBluetooth>(reader.GetNullableByte(ordinal++));
			item.AllowBrowser = reader.GetNullableBoolean(ordinal++);
			item.AllowCamera = reader.GetNullableBoolean(ordinal++);
			item.AllowConsumerEmail = reader.GetNullableBoolean(ordinal++);
			item.AllowDesktopSync = reader.GetNullableBoolean(ordinal++);
			item.AllowHTMLEmail = reader.GetNullableBoolean(ordinal++);
			item.AllowInternetSharing = reader.GetNullableBoolean(ordinal++);
			item.AllowIrDA = reader.GetNullableBoolean(ordinal++);
			item.AllowPOPIMAPEmail = reader.GetNullableBoolean(ordinal++);
			item.AllowRemoteDesktop = reader.GetNullableBoolean(ordinal++);
			item.AllowSimpleDevicePassword = reader.GetNullableBoolean(ordinal++);
			item.AllowSMIMEEncryptionAlgorithmNegotiation =
				ParseEnum.Parse<EasAllowSMIMEEncryptionAlgorithmNegotiation>(reader.GetNullableByte(ordinal++));

			item.AllowSMIMESoftCerts = reader.GetNullableBoolean(ordinal++);
			item.AllowStorageCard = reader.GetNullableBoolean(ordinal++);
			item.AllowTextMessaging = reader.GetNullableBoolean(ordinal++);
			item.AllowUnsignedApplications = reader.GetNullableBoolean(ordinal++);
			item.AllowUnsignedInstallationPackages = reader.GetNullableBoolean(ordinal++);
			item.AllowWifi = reader.GetNullableBoolean(ordinal++);
			item.AlphanumericDevicePasswordRequired = reader.GetNullableBoolean(ordinal++);

			// A NULL column gives null here, and the list is then left as it is. Both an empty
			// string and NULL end up adding no entries.
			string appList = reader.GetStringWithDBNullAsNull(ordinal++);
			if (appList != null)
			{
				// Splitting drops empty pieces, so "a$$$$$$b" gives ["a", "b"] and "" gives
				// nothing. AddRange appends to the list already on item instead of replacing it.
				item.ApprovedApplicationList.AddRange(appList.Split(new[] {"$$$"},
				                                                    StringSplitOptions.RemoveEmptyEntries));
			}

			item.AttachmentsEnabled = reader.GetNullableBoolean(ordinal++);
			item.DevicePasswordEnabled = reader.GetNullableBoolean(ordinal++);
			// The BigInt columns are read back as nullable uint, matching the unsigned types
			// written by Add and Update.
			item.DevicePasswordExpiration = reader.GetNullableUInt32(ordinal++);
			item.DevicePasswordHistory = reader.GetNullableUInt32(ordinal++);
			item.MaxAttachmentSize = reader.GetNullableUInt32(ordinal++);
			item.MaxCalendarAgeFilter = ParseEnum.Parse<EasMaxCalendarAgeFilter>(reader.GetNullableByte(ordinal++));
			// This TinyInt column is kept as a plain nullable byte. It is a count, not one of the
			// enum-coded settings converted with ParseEnum.
			item.MaxDevicePasswordFailedAttempts = reader.GetNullableByte(ordinal++);
			item.MaxEmailAgeFilter = ParseEnum.Parse<EasMaxEmailAgeFilter>(reader.GetNullableByte(ordinal++));
			// The two truncation sizes are signed nullable ints, stored in Int columns. They are
			// the only settings stored in signed columns apart from Id.
			item.MaxEmailBodyTruncationSize = reader.GetNullableInt32(ordinal++);
			item.MaxEmailHTMLBodyTruncationSize = reader.GetNullableInt32(ordinal++);
			item.MaxInactivityTimeDeviceLock = reader.GetNullableUInt32(ordinal++);
			item.MinDevicePasswordComplexCharacters = reader.GetNullableByte(ordinal++);
			item.MinDevicePasswordLength = reader.GetNullableByte(ordinal++);
			item.PasswordRecoveryEnabled = reader.GetNullableBoolean(ordinal++);
			item.RequireDeviceEncryption = reader.GetNullableBoolean(ordinal++);
			item.RequireEncryptedSMIMEMessages = reader.GetNullableBoolean(ordinal++);
			item.RequireEncryptionSMIMEAlgorithm =
				ParseEnum.Parse<EasRequireEncryptionSMIMEAlgorithm>(reader.GetNullableByte(ordinal++));
			item.RequireManualSyncWhenRoaming = reader.GetNullableBoolean(ordinal++);
			item.RequireSignedSMIMEAlgorithm = ParseEnum.Parse<EasRequireSignedSMIMEAlgorithm>(reader.GetNullableByte(ordinal++));
			item.RequireSignedSMIMEMessages = reader.GetNullableBoolean(ordinal++);
			item.RequireStorageCardEncryption = reader.GetNullableBoolean(ordinal++);

			// Decoded the same way as ApprovedApplicationList above, and appended in the same way.
			string appRomList = reader.GetStringWithDBNullAsNull(ordinal++);
			if (appRomList != null)
			{
				item.UnapprovedInROMApplicationList.AddRange(appRomList.Split(
					new[] {"$$$"}, StringSplitOptions.RemoveEmptyEntries));
			}
		
		}

		/// <summary>
		/// Creates a new policy and fills it through the overload below. The same
		/// IndexOutOfRangeException is thrown when no row has this id.
		/// </summary>
		public override EasProvisionPolicy GetItem(int id)
		{
			var item = new EasProvisionPolicy();
			GetItem(id, item);
			return item;
		}

		/// <summary>
		/// Fills a policy supplied by the caller. Scalar properties are overwritten, but the two
		/// list properties are appended to, so a reused item keeps its old list entries.
		/// </summary>
		public override void GetItem(int id, EasProvisionPolicy item)
		{
			var helper = new QueryHelperReader(Source, TableName, null);
			// The filter is on Id, and only the first row read is used. Any further matching rows
			// are ignored.
			helper.AddWhereParam(Id, id, "=");

			// Same 47-column sequence as GetItems, required by ReadItem's positional reads.
			helper.AddParam(Id);
			helper.AddParam(Name);
			helper.AddParam(Note);
			helper.AddParam(AllowNonProvisionableDevices);
			helper.AddParam(PolicyKey);
			helper.AddParam(AllowBluetooth);
			helper.AddParam(AllowBrowser);
			helper.AddParam(AllowCamera);
			helper.AddParam(AllowConsumerEmail);
			helper.AddParam(AllowDesktopSync);
			helper.AddParam(AllowHTMLEmail);
			helper.AddParam(AllowInternetSharing);
			helper.AddParam(AllowIrDA);
			helper.AddParam(AllowPOPIMAPEmail);
			helper.AddParam(AllowRemoteDesktop);
			helper.AddParam(AllowSimpleDevicePassword);
			helper.AddParam(AllowSMIMEEncryptionAlgorithmNegotiation);
			helper.AddParam(AllowSMIMESoftCerts);
			helper.AddParam(AllowStorageCard);
			helper.AddParam(AllowTextMessaging);
			helper.AddParam(AllowUnsignedApplications);
			helper.AddParam(AllowUnsignedInstallationPackages);
			helper.AddParam(AllowWifi);
			helper.AddParam(AlphanumericDevicePasswordRequired);
			helper.AddParam(ApprovedApplicationList);
			helper.AddParam(AttachmentsEnabled);
			helper.AddParam(DevicePasswordEnabled);
			helper.AddParam(DevicePasswordExpiration);
			helper.AddParam(DevicePasswordHistory);
			helper.AddParam(MaxAttachmentSize);
			helper.AddParam(MaxCalendarAgeFilter);
			helper.AddParam(MaxDevicePasswordFailedAttempts);
			helper.AddParam(MaxEmailAgeFilter);
			helper.AddParam(MaxEmailBodyTruncationSize);
			helper.AddParam(MaxEmailHTMLBodyTruncationSize);
			helper.AddParam(MaxInactivityTimeDeviceLock);
			helper.AddParam(MinDevicePasswordComplexCharacters);
			helper.AddParam(MinDevicePasswordLength);
			helper.AddParam(PasswordRecoveryEnabled);
			helper.AddParam(RequireDeviceEncryption);
			helper.AddParam(RequireEncryptedSMIMEMessages);
			helper.AddParam(RequireEncryptionSMIMEAlgorithm);
			helper.AddParam(RequireManualSyncWhenRoaming);
			helper.AddParam(RequireSignedSMIMEAlgorithm);
			helper.AddParam(RequireSignedSMIMEMessages);
			helper.AddParam(RequireStorageCardEncryption);
			helper.AddParam(UnapprovedInROMApplicationList);

			using (OdbcCommand cmd = helper.GetCommand())
			{
				using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
				{
					cmd.Connection = connection.Item;
					using (OdbcDataReader reader = cmd.ExecuteReader())
					{
						// With no matching row, the reader yields nothing, and the exception
						// message carries the id, for example "Policy# 5 not found" for id 5.
						// Exists depends on this throw to return false.
						if (!reader.Read())
						{
							throw new IndexOutOfRangeException("Policy# " + id + " not found");
						}

						ReadItem(reader, item);
					}
				}
			}
		}

		/// <summary>
		/// Overwrites every column except Id on the row whose Id equals item.Id. The affected-row
		/// count is discarded, so an item whose Id has no row changes nothing and raises no error.
		/// </summary>
		public override void Update(EasProvisionPolicy item)
		{
			var helper = new QueryHelperUpdate(Source, TableName);
			// This condition keeps the update to a single Id; without it the statement would have
			// no condition on Id.
			helper.AddWhereParam(Id, item.Id, "=");
			helper.AddParam(Name, item.Name);
			helper.AddParam(Note, item.Note);
			helper.AddParam(AllowNonProvisionableDevices, item.AllowNonProvisionableDevices);
			helper.AddParam(PolicyKey, item.PolicyKey);
			helper.AddParam(AllowBluetooth, item.AllowBluetooth);
			helper.AddParam(AllowBrowser, item.AllowBrowser);
			helper.AddParam(AllowCamera, item.AllowCamera);
			helper.AddParam(AllowConsumerEmail, item.AllowConsumerEmail);
			helper.AddParam(AllowDesktopSync, item.AllowDesktopSync);
			helper.AddParam(AllowHTMLEmail, item.AllowHTMLEmail);
			helper.AddParam(AllowInternetSharing, item.AllowInternetSharing);
			helper.AddParam(AllowIrDA, item.AllowIrDA);
			helper.AddParam(AllowPOPIMAPEmail, item.AllowPOPIMAPEmail);
			helper.AddParam(AllowRemoteDesktop, item.AllowRemoteDesktop);
			helper.AddParam(AllowSimpleDevicePassword, item.AllowSimpleDevicePassword);
			helper.AddParam(AllowSMIMEEncryptionAlgorithmNegotiation, item.AllowSMIMEEncryptionAlgorithmNegotiation);
			helper.AddParam(AllowSMIMESoftCerts, item.AllowSMIMESoftCerts);
			helper.AddParam(AllowStorageCard, item.AllowStorageCard);
			helper.AddParam(AllowTextMessaging, item.AllowTextMessaging);
			helper.AddParam(AllowUnsignedApplications, item.AllowUnsignedApplications);
			helper.AddParam(AllowUnsignedInstallationPackages, item.AllowUnsignedInstallationPackages);
			helper.AddParam(AllowWifi, item.AllowWifi);
			helper.AddParam(AlphanumericDevicePasswordRequired, item.AlphanumericDevicePasswordRequired);
			// Same "$$$" joining as in Add, so rows written by either method decode the same way
			// in ReadItem.
			helper.AddParam(ApprovedApplicationList,
			                String.Join("$$$", item.ApprovedApplicationList));
			helper.AddParam(AttachmentsEnabled, item.AttachmentsEnabled);
			helper.AddParam(DevicePasswordEnabled, item.DevicePasswordEnabled);
			helper.AddParam(DevicePasswordExpiration, item.DevicePasswordExpiration);
			helper.AddParam(DevicePasswordHistory, item.DevicePasswordHistory);
			helper.AddParam(MaxAttachmentSize, item.MaxAttachmentSize);
			helper.AddParam(MaxCalendarAgeFilter, item.MaxCalendarAgeFilter);
			helper.AddParam(MaxDevicePasswordFailedAttempts, item.MaxDevicePasswordFailedAttempts);
			helper.AddParam(MaxEmailAgeFilter, item.MaxEmailAgeFilter);
			helper.AddParam(MaxEmailBodyTruncationSize, item.MaxEmailBodyTruncationSize);
			helper.AddParam(MaxEmailHTMLBodyTruncationSize, item.MaxEmailHTMLBodyTruncationSize);
			helper.AddParam(MaxInactivityTimeDeviceLock, item.MaxInactivityTimeDeviceLock);
			helper.AddParam(MinDevicePasswordComplexCharacters, item.MinDevicePasswordComplexCharacters);
			helper.AddParam(MinDevicePasswordLength, item.MinDevicePasswordLength);
			helper.AddParam(PasswordRecoveryEnabled, item.PasswordRecoveryEnabled);
			helper.AddParam(RequireDeviceEncryption, item.RequireDeviceEncryption);
			helper.AddParam(RequireEncryptedSMIMEMessages, item.RequireEncryptedSMIMEMessages);
			helper.AddParam(RequireEncryptionSMIMEAlgorithm, item.RequireEncryptionSMIMEAlgorithm);
			helper.AddParam(RequireManualSyncWhenRoaming, item.RequireManualSyncWhenRoaming);
			helper.AddParam(RequireSignedSMIMEAlgorithm, item.RequireSignedSMIMEAlgorithm);
			helper.AddParam(RequireSignedSMIMEMessages, item.RequireSignedSMIMEMessages);
			helper.AddParam(RequireStorageCardEncryption, item.RequireStorageCardEncryption);
			helper.AddParam(UnapprovedInROMApplicationList,
			                String.Join("$$$", item.UnapprovedInROMApplicationList));
			
			// As in Add, the pooled connection is taken only after the statement is fully
			// described, and is returned when the block ends, even on failure.
			using (PoolAcquisition<OdbcConnection> connection = Source.Connections.AcquireDisposable())
			{
				using (OdbcCommand cmd = helper.GetCommand())
				{
					cmd.Connection = connection.Item;
					cmd.ExecuteNonQuery();
				}
			}
			
		}
		
		/// <summary>
		/// Static column descriptors shared by all instances. Each one pairs a column name with the
		/// ODBC type used for its parameter. The same object names the column in inserts, updates,
		/// filters and selects.
		/// </summary>
		private static readonly QueryHelperField Id = new QueryHelperField {Name = "Id", OdbcType = OdbcType.Int};
		private static readonly QueryHelperField Name = new QueryHelperField {Name = "Name", OdbcType = OdbcType.NVarChar};
		private static readonly QueryHelperField Note = new QueryHelperField {Name = "Note", OdbcType = OdbcType.NVarChar};

		private static readonly QueryHelperField AllowNonProvisionableDevices = new QueryHelperField
			{Name = "AllowNonProvisionableDevices", OdbcType = OdbcType.Bit};

		/// <summary>
		/// PolicyKey is read as a uint. BigInt can hold every uint value, while a signed Int column
		/// would overflow above 2147483647.
		/// </summary>
		private static readonly QueryHelperField PolicyKey = new QueryHelperField {Name = "PolicyKey", OdbcType = OdbcType.BigInt};

		/// <summary>
		/// Enum-valued settings use TinyInt, matching the nullable byte that ReadItem hands to
		/// ParseEnum.Parse.
		/// </summary>
		private static readonly QueryHelperField AllowBluetooth = new QueryHelperField
			{Name = "AllowBluetooth", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField AllowBrowser = new QueryHelperField
			{Name = "AllowBrowser", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowCamera = new QueryHelperField
			{Name = "AllowCamera", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowConsumerEmail = new QueryHelperField
			{Name = "AllowConsumerEmail", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowDesktopSync = new QueryHelperField
			{Name = "AllowDesktopSync", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowHTMLEmail = new QueryHelperField
			{Name = "AllowHTMLEmail", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowInternetSharing = new QueryHelperField
			{Name = "AllowInternetSharing", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowIrDA = new QueryHelperField
			{Name = "AllowIrDA", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowPOPIMAPEmail = new QueryHelperField
			{Name = "AllowPOPIMAPEmail", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowRemoteDesktop = new QueryHelperField
			{Name = "AllowRemoteDesktop", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowSimpleDevicePassword = new QueryHelperField
			{Name = "AllowSimpleDevicePassword", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowSMIMEEncryptionAlgorithmNegotiation = new QueryHelperField
			{Name = "AllowSMIMEEncryptionAlgorithmNegotiation", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField AllowSMIMESoftCerts = new QueryHelperField
			{Name = "AllowSMIMESoftCerts", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowStorageCard = new QueryHelperField
			{Name = "AllowStorageCard", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowTextMessaging = new QueryHelperField
			{Name = "AllowTextMessaging", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowUnsignedApplications = new QueryHelperField
			{Name = "AllowUnsignedApplications", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowUnsignedInstallationPackages = new QueryHelperField
			{Name = "AllowUnsignedInstallationPackages", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AllowWifi = new QueryHelperField
			{Name = "AllowWifi", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField AlphanumericDevicePasswordRequired = new QueryHelperField
			{Name = "AlphanumericDevicePasswordRequired", OdbcType = OdbcType.Bit};

		/// <summary>
		/// The joined application list uses VarChar, while Name and Note use NVarChar.
		/// </summary>
		private static readonly QueryHelperField ApprovedApplicationList = new QueryHelperField
			{Name = "ApprovedApplicationList", OdbcType = OdbcType.VarChar};

		private static readonly QueryHelperField AttachmentsEnabled = new QueryHelperField
			{Name = "AttachmentsEnabled", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField DevicePasswordEnabled = new QueryHelperField
			{Name = "DevicePasswordEnabled", OdbcType = OdbcType.Bit};

		/// <summary>
		/// BigInt gives room for the full nullable uint range that ReadItem reads back for this
		/// column and the next two.
		/// </summary>
		private static readonly QueryHelperField DevicePasswordExpiration = new QueryHelperField
			{Name = "DevicePasswordExpiration", OdbcType = OdbcType.BigInt};

		private static readonly QueryHelperField DevicePasswordHistory = new QueryHelperField
			{Name = "DevicePasswordHistory", OdbcType = OdbcType.BigInt};

		private static readonly QueryHelperField MaxAttachmentSize = new QueryHelperField
			{Name = "MaxAttachmentSize", OdbcType = OdbcType.BigInt};

		private static readonly QueryHelperField MaxCalendarAgeFilter = new QueryHelperField
			{Name = "MaxCalendarAgeFilter", OdbcType = OdbcType.TinyInt};

		/// <summary>
		/// TinyInt fits the nullable byte that ReadItem reads for this count.
		/// </summary>
		private static readonly QueryHelperField MaxDevicePasswordFailedAttempts = new QueryHelperField
			{Name = "MaxDevicePasswordFailedAttempts", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField MaxEmailAgeFilter = new QueryHelperField
			{Name = "MaxEmailAgeFilter", OdbcType = OdbcType.TinyInt};

		/// <summary>
		/// A signed Int column, matching the nullable int read back by ReadItem.
		/// </summary>
		private static readonly QueryHelperField MaxEmailBodyTruncationSize = new QueryHelperField
			{Name = "MaxEmailBodyTruncationSize", OdbcType = OdbcType.Int};

		private static readonly QueryHelperField MaxEmailHTMLBodyTruncationSize = new QueryHelperField
			{Name = "MaxEmailHTMLBodyTruncationSize", OdbcType = OdbcType.Int};

		/// <summary>
		/// Another nullable uint setting, given BigInt for the same range reason as PolicyKey.
		/// </summary>
		private static readonly QueryHelperField MaxInactivityTimeDeviceLock = new QueryHelperField
			{Name = "MaxInactivityTimeDeviceLock", OdbcType = OdbcType.BigInt};

		private static readonly QueryHelperField MinDevicePasswordComplexCharacters = new QueryHelperField
			{Name = "MinDevicePasswordComplexCharacters", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField MinDevicePasswordLength = new QueryHelperField
			{Name = "MinDevicePasswordLength", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField PasswordRecoveryEnabled = new QueryHelperField
			{Name = "PasswordRecoveryEnabled", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField RequireDeviceEncryption = new QueryHelperField
			{Name = "RequireDeviceEncryption", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField RequireEncryptedSMIMEMessages = new QueryHelperField
			{Name = "RequireEncryptedSMIMEMessages", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField RequireEncryptionSMIMEAlgorithm = new QueryHelperField
			{Name = "RequireEncryptionSMIMEAlgorithm", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField RequireManualSyncWhenRoaming = new QueryHelperField
			{Name = "RequireManualSyncWhenRoaming", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField RequireSignedSMIMEAlgorithm = new QueryHelperField
			{Name = "RequireSignedSMIMEAlgorithm", OdbcType = OdbcType.TinyInt};

		private static readonly QueryHelperField RequireSignedSMIMEMessages = new QueryHelperField
			{Name = "RequireSignedSMIMEMessages", OdbcType = OdbcType.Bit};

		private static readonly QueryHelperField RequireStorageCardEncryption = new QueryHelperField
			{Name = "RequireStorageCardEncryption", OdbcType = OdbcType.Bit};

		/// <summary>
		/// Holds the joined entries of UnapprovedInROMApplicationList, using VarChar like
		/// ApprovedApplicationList.
		/// </summary>
		private static readonly QueryHelperField UnapprovedInROMApplicationList = new QueryHelperField
			{Name = "UnapprovedInROMApplicationList", OdbcType = OdbcType.VarChar};

		/// <summary>
		/// Every statement in this class targets this one table. The field is static and not
		/// readonly, so assigning it changes the table for every instance at once.
		/// </summary>
		private static string TableName = "EasProvisionPolicy";
	}
}
