namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Interface to a data provider for instances of <see cref="WgsEmailAddress"/>. The members of <see cref="WgsSubTableProvider{T, C}"/> plus the overloads shown in this class collectively define a complete data provider for email addresses.
    /// </summary>
    public abstract class WgsEmailAddressProvider : WgsSubTableProvider<WgsEmailAddress, WgsEmailAddressCollection>
    {
        /// <summary>
        /// Constructs an instance of this type.
        /// </summary>
        protected WgsEmailAddressProvider()
        {
        }
    }
}
