namespace Priveren.Messaging.WorkgroupShare.Providers
{
	/// <summary>
	/// Represents a method that adds Recurrences to a persisted store.
	/// </summary>
	public abstract class WgsRecurrenceProvider : WgsProvider<WgsRecurrence>
	{
		/// <summary>
		/// Protected so only derived provider types can construct instances.
		/// </summary>
		protected WgsRecurrenceProvider() {}
	}
}
