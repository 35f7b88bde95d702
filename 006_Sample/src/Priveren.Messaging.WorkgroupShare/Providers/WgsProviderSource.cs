/*
 * Abstract source of the shared OdbcConnection, with its open, close and provider lookup. It also
 * has helpers that register typed positional ODBC parameters on a command and bind values to them
 * by index.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers
{
	using System;
	using System.Data.Odbc;

	public abstract class WgsProviderSource : IDisposable
	{
		public abstract OdbcConnection Connection { get; set; }

		public abstract T GetProvider<T>() where T : WgsProvider;
		public abstract void Open();
		public abstract void Close();

		/// <summary>
		/// Providers bind values that may be null through the optional form, and IDs and filter
		/// keys through the required form.
		/// </summary>
		public abstract void SetOptionalParameter<T>(OdbcCommand command, int index, T value);
		public abstract void SetRequiredParameter<T>(OdbcCommand command, int index, T value);

		public abstract void AddParameter(OdbcCommand command, string name, OdbcType type);

		public abstract void Dispose();
	}
}
