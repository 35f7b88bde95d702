/*
 * Gives the WorkgroupShare data providers ODBC access to an Access database through one shared
 * OdbcConnection. The constructor builds one Access provider per record type, passing itself in,
 * and GetProvider<T> hands them out by abstract provider type. The providers bind their cached
 * commands to Connection, fill them with the Set…Parameter helpers and call IncrementUsedTables
 * before each execution. Every connection operation except the property accessors and
 * ResetConnection runs inside TimedLock.Lock on the connection object, so the providers share one
 * lock and one usage counter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Access;
using Microsoft.Win32;

namespace Priveren.Messaging.WorkgroupShare.Providers.Access
{
	public class WgsAccessProviderSource : WgsProviderSource
	{
		public WgsAccessProviderSource(OdbcConnection connection)
		{
			// Store connection
			this.connection = connection;

			// Get the max access tables setting
			using (RegistryKey globalKey = Registry.LocalMachine.OpenSubKey(@"software\priveren\imail\global"))
			{
				// A missing key falls back to 50, and so does a missing value, through the
				// GetValue default.
				maxAccessTables = globalKey != null ? (int)globalKey.GetValue("MaxAccessTables", 50) : 50;
			}

			// Create providers
			this.addressProvider = new WgsAccessAddressProvider(this);
			this.appointmentProvider = new WgsAccessAppointmentProvider(this);
			this.contactProvider = new WgsAccessContactProvider(this);
			this.emailAddressProvider = new WgsAccessEmailAddressProvider(this);
			this.recipientProvider = new WgsAccessRecipientProvider(this);
			this.folderProvider = new WgsAccessFolderProvider(this);
			this.journalEntryProvider = new WgsAccessJournalEntryProvider(this);
			this.noteItemProvider = new WgsAccessNoteItemProvider(this);
			this.noteProvider = new WgsAccessNoteProvider(this);
			this.phoneNumberProvider = new WgsAccessPhoneNumberProvider(this);
			this.recurrenceExceptionProvider = new WgsAccessRecurrenceExceptionProvider(this);
			this.recurrenceProvider = new WgsAccessRecurrenceProvider(this);
			this.taskProvider = new WgsAccessTaskProvider(this);
			this.userProvider = new WgsAccessUserProvider(this);
			this.hostProvider = new WgsAccessHostProvider(this);
		}

		/// <summary>
		/// Dispatch is by exact type equality with the abstract provider classes, so asking for a
		/// subclass or a concrete Access provider type does not match any branch.
		/// </summary>
		public override T GetProvider<T>()
		{
			if (typeof(T) == typeof(WgsAddressProvider))
			{
				return this.addressProvider as T;
			}
			else if (typeof(T) == typeof(WgsAppointmentProvider))
			{
				return this.appointmentProvider as T;
			}
			else if (typeof(T) == typeof(WgsContactProvider))
			{
				return this.contactProvider as T;
			}
			else if (typeof(T) == typeof(WgsEmailAddressProvider))
			{
				return this.emailAddressProvider as T;
			}
			else if (typeof(T) == typeof(WgsRecipientProvider))
			{
				return this.recipientProvider as T;
			}
			else if (typeof(T) == typeof(WgsFolderProvider))
			{
				return this.folderProvider as T;
			}
			else if (typeof(T) == typeof(WgsJournalEntryProvider))
			{
				return this.journalEntryProvider as T;
			}
			else if (typeof(T) == typeof(WgsNoteItemProvider))
			{
				return this.noteItemProvider as T;
			}
			else if (typeof(T) == typeof(WgsNoteProvider))
			{
				return this.noteProvider as T;
			}
			else if (typeof(T) == typeof(WgsPhoneNumberProvider))
			{
				return this.phoneNumberProvider as T;
			}
			else if (typeof(T) == typeof(WgsRecurrenceExceptionProvider))
			{
				return this.recurrenceExceptionProvider as T;
			}
			else if (typeof(T) == typeof(WgsRecurrenceProvider))
			{
				return this.recurrenceProvider as T;
			}
			else if (typeof(T) == typeof(WgsTaskProvider))
			{
				return this.taskProvider as T;
			}
			else if (typeof(T) == typeof(WgsUserProvider))
			{
				return this.userProvider as T;
			}
			else if (typeof(T) == typeof(WgsHostProvider))
			{
				// hostProvider is declared as the abstract WgsHostProvider, so this branch needs
				// no conversion beyond the as cast.
				return this.hostProvider as T;
			}
			else if (typeof(T) == typeof(EasDeviceInformationProvider) ||
				typeof(T) == typeof(EasProvisionPolicyProvider) ||
				typeof(T) == typeof(EasFolderSyncProvider) ||
				typeof(T) == typeof(EasSyncKeyProvider) ||
				typeof(T) == typeof(EasItemSyncProvider) ||
				typeof(T) == typeof(EasCacheItemProvider))
			{
				// Return null if EAS, this way we can have the rest of the WGS work
				return default(T);
			}
			else
			{
				// Any type not listed above, including the EAS types' own subclasses, ends here
				// rather than returning null.
				throw new ArgumentException("Unknown provider type");
			}
		}

		/// <summary>
		/// Disposes the connection under the same lock the providers take, so a command running on
		/// another thread finishes first.
		/// </summary>
		public override void Dispose()
		{
			using (TimedLock.Lock(connection))
			{
				this.connection.Dispose();
			}
		}

		/// <summary>
		/// The state check makes repeated Open calls harmless on an already open connection.
		/// </summary>
		public override void Open()
		{
			using (TimedLock.Lock(connection))
			{
				if (this.connection.State != System.Data.ConnectionState.Open)
				{
					this.connection.Open();
				}
			}
		}

		/// <summary>
		/// Only a connection that is not already Closed is closed, so calling Close twice does
		/// nothing the second time.
		/// </summary>
		public override void Close()
		{
			using (TimedLock.Lock(connection))
			{
				if (this.connection.State != ConnectionState.Closed)
				{
					this.connection.Close();
				}
			}
		}

		/// <summary>
		/// A Nullable&lt;T&gt; with no value also compares equal to null here, so empty nullable
		/// fields are stored as database NULL.
		/// </summary>
		public override void SetOptionalParameter<T>(OdbcCommand command, int index, T value)
		{
			if (value == null)
			{
				command.Parameters[index].Value = DBNull.Value;
			}
			else
			{
				command.Parameters[index].Value = value;
			}
		}

		/// <summary>
		/// Unlike SetOptionalParameter, a null value throws ArgumentNullException before the
		/// command is touched.
		/// </summary>
		public override void SetRequiredParameter<T>(OdbcCommand command, int index, T value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			command.Parameters[index].Value = value;
		}

		/// <summary>
		/// ODBC binds these parameters by position against the ? markers, so the name is only a
		/// label, and the order of calls must match the SQL text and the callers' index enums.
		/// </summary>
		public override void AddParameter(OdbcCommand command, string name, OdbcType type)
		{
			OdbcParameter p = new OdbcParameter(name, type);
			command.Parameters.Add(p);
		}

		public override OdbcConnection Connection {
			get { return this.connection; }
			// Replacing the connection also changes the object that later TimedLock.Lock calls
			// lock on, and the provider commands are rebound to it on their next use.
			set
			{
				this.connection = value;
			}
		}

		/// <summary>
		/// Counts command executions against the connection and recycles the connection once the
		/// count reaches maxAccessTables. With the default of 50, the first 50 calls raise
		/// tablesUsed to 50, and the 51st closes and reopens the connection, resets the count to 0
		/// and then adds 1.
		/// </summary>
		public void IncrementUsedTables(int newTablesUsed = 1)
		{
			using (TimedLock.Lock(connection))
			{
				if (tablesUsed >= maxAccessTables)
				{
					ResetConnection();
				}

				tablesUsed += newTablesUsed;
			}
		}

		/// <summary>
		/// Does not take the lock itself; IncrementUsedTables calls it while already holding the
		/// lock on the connection.
		/// </summary>
		internal void ResetConnection()
		{
			this.connection.Close();
			this.connection.Open();
			this.tablesUsed = 0;
		}

		WgsAccessAddressProvider addressProvider;
		/// <summary>
		/// The number of executions since the last reset, compared with maxAccessTables before each
		/// new one is counted.
		/// </summary>
		int tablesUsed = 0;
		int maxAccessTables = 0;
		OdbcConnection connection;
		WgsAccessAppointmentProvider appointmentProvider;
		WgsAccessContactProvider contactProvider;
		WgsAccessEmailAddressProvider emailAddressProvider;
		WgsAccessRecipientProvider recipientProvider;
		WgsAccessFolderProvider folderProvider;
		WgsAccessJournalEntryProvider journalEntryProvider;
		WgsAccessNoteItemProvider noteItemProvider;
		WgsAccessNoteProvider noteProvider;
		WgsAccessPhoneNumberProvider phoneNumberProvider;
		WgsAccessRecurrenceExceptionProvider recurrenceExceptionProvider;
		WgsAccessRecurrenceProvider recurrenceProvider;
		WgsAccessTaskProvider taskProvider;
		WgsAccessUserProvider userProvider;
		WgsHostProvider hostProvider;
	}
}
