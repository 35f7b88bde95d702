namespace Priveren.Messaging.WorkgroupShare.Providers
{
	/// <summary>
	/// Base class for design specific providers.
	/// </summary>
	public abstract class WgsNoteProvider : WgsSubTableProvider<WgsNote, WgsNoteCollection>
	{
		/// <summary>
		/// Protected, so only derived design-specific providers can construct instances.
		/// </summary>
		protected WgsNoteProvider()
		{
		}
	}
}
