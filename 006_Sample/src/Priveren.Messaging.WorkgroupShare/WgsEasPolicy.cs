namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Gets or sets the amount of reduced Exchange 2003 ActiveSync (EAS) policy information.
    /// </summary>
    public enum EasMaxEmailAgeFilter : byte
    {
        /// <summary>
        /// Value = 0. Sync all emails that are stored on the device.
        /// </summary>
        SyncAll = 0,

        /// <summary>
        /// Value = 1. Sync emails one day old that are stored on the device.
        /// </summary>
        OneDay = 1,

        /// <summary>
        /// Value = 2. Sync emails three days old that are stored on the device. (default value)
        /// </summary>
        ThreeDays = 2,

        /// <summary>
        /// Value = 3. Sync emails one week old that are stored on the device.
        /// </summary>
        OneWeek = 3,

        /// <summary>
        /// Value = 4. Sync emails two weeks old that are stored on the device.
        /// </summary>
        TwoWeeks = 4,

        /// <summary>
        /// Value = 5. Sync emails one month old that are stored on the device.
        /// </summary>
        OneMonth = 5
    }

    /// <summary>
    /// Gets or sets the amount of Exchange 2010 ActiveSync (EAS) policy information.
    /// </summary>
    public enum EasMaxCalendarAgeFilter : byte
    {
        /// <summary>
        /// All calendars.
        /// <remarks>Value = 0. (default value)</remarks>
        /// </summary>
        AllDays = 0,

        /// <summary>
        /// Two weeks old calendar entries.
        /// <remarks>Value = 4.</remarks>
        /// </summary>
        TwoWeeks = 4,

        /// <summary>
        /// One months old calendar entries.
        /// <remarks>Value = 5.</remarks>
        /// </summary>
        OneMonth = 5,

        /// <summary>
        /// Three months old calendar entries.
        /// <remarks>Value = 6.</remarks>
        /// </summary>
        ThreeMonths = 6,

        /// <summary>
        /// Six months old calendar entries.
        /// <remarks>Value = 7.</remarks>
        /// </summary>
        SixMonths = 7
    }

    /// <summary>
    /// Gets or sets the security algorithm option for Exchange ActiveSync policy.
    /// </summary>
    public enum EasRequireSignedSMIMEAlgorithm : byte
    {
        /// <summary>
        /// Value = 0. Gets or sets the mobile device settingconcerning the Secure/Multipurpose Internet Mail Extensions (S/MIME) signature algorithm required. (default value)
        /// </summary>
        SHA1 = 0,

        /// <summary>
        /// Value = 1. Gets or sets the mobile device settingconcerning the Secure/Multipurpose Internet Mail Extensions (S/MIME) signature algorithm required..
        /// </summary>
        MD5 = 1
    }

    /// <summary>
    /// Gets or sets the security algorithm option for Exchange ActiveSync policy.
    /// </summary>
    public enum EasRequireEncryptionSMIMEAlgorithm : byte
    {
        /// <summary>
        /// Value = 0. Triple des encryption. (default value)
        /// </summary>
        TrippleDes = 0,

        /// <summary>
        /// Value = 1. Des encryption.
        /// </summary>
        Des = 1,

        /// <summary>
        /// Value = 2. RC2 encryption using 128 bits.
        /// </summary>
        RC2128Bit = 2,

        /// <summary>
        /// Value = 3. RC2 encryption using 64 bits.
        /// </summary>
        RC264Bit = 3,

        /// <summary>
        /// Value = 4. RC2 encryption using 40 bits.
        /// </summary>
        RC240Bit = 4
    }

    /// <summary>
    /// Gets or sets the whether the device is allowed to connect to the network via Bluetooth.
    /// </summary>
    public enum EasAllowBluetooth : byte
    {
        /// <summary>
        /// Value = 0. Disable Bluetooth.
        /// </summary>
        Disable = 0,

        /// <summary>
        /// Value = 1. Disable Bluetooth except for hands-free mode (default value).
        /// </summary>
        DisableButAllowHandsFree = 1,

        /// <summary>
        /// Value = 2. Allow Bluetooth.
        /// </summary>
        Allow = 2
    }


    /// <summary>
    /// Gets or sets the whether the device encryption algorithm should be negotiated.
    /// </summary>
    /// <remarks>Exchange ActiveSync Policy</remarks>
    public enum EasAllowSMIMEEncryptionAlgorithmNegotiation : byte
    {
        /// <summary>
        /// Value = 0. Do not negotiate (default value).
        /// </summary>
        DoNotNegotiate = 0,
        
        /// <summary>
        /// Value = 1. Negotiate strong, which is triple DES.
        /// </summary>
        NegotiateStrong = 1,

        /// <summary>
        /// Value = 2. Negotiate any.
        /// </summary>
        NegotiateAny = 2

    }
}
