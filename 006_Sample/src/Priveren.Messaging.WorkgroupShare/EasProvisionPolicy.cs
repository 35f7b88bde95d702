/*
 * Holds one named provisioning policy as a plain property bag that providers store and return.
 * Most settings are nullable, so null means no value has been given for that setting rather than
 * false or zero. PolicyKey is a plain uint that starts at 0. The two application lists are created
 * by the constructor.
 */
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare {
    public class EasProvisionPolicy : WgsObject {
        /// <summary>
        /// Both lists are created here and their setters are private, so callers never see null
        /// lists and fill them with Add instead of replacing them.
        /// </summary>
        public EasProvisionPolicy() {
            ApprovedApplicationList = new List<string>();
            UnapprovedInROMApplicationList = new List<string>();
        }

        public string Name { get; set; }
        public string Note { get; set; }
        public bool? AllowNonProvisionableDevices { get; set; }
        /// <summary>
        /// Unlike the other settings this key is not nullable, so a policy whose key was never set
        /// reports 0 rather than null.
        /// </summary>
        public uint PolicyKey { get; set; }
        public EasAllowBluetooth? AllowBluetooth { get; set; }
        public bool? AllowBrowser { get; set; }
        public bool? AllowCamera { get; set; }
        public bool? AllowConsumerEmail { get; set; }
        public bool? AllowDesktopSync { get; set; }
        public bool? AllowHTMLEmail { get; set; }
        public bool? AllowInternetSharing { get; set; }
        public bool? AllowIrDA { get; set; }
        public bool? AllowPOPIMAPEmail { get; set; }
        public bool? AllowRemoteDesktop { get; set; }
        public bool? AllowSimpleDevicePassword { get; set; }
        public EasAllowSMIMEEncryptionAlgorithmNegotiation? AllowSMIMEEncryptionAlgorithmNegotiation { get; set; }
        public bool? AllowSMIMESoftCerts { get; set; }
        public bool? AllowStorageCard { get; set; }
        public bool? AllowTextMessaging { get; set; }
        public bool? AllowUnsignedApplications { get; set; }
        public bool? AllowUnsignedInstallationPackages { get; set; }
        public bool? AllowWifi { get; set; }
        public bool? AlphanumericDevicePasswordRequired { get; set; }
        public List<string> ApprovedApplicationList { get; private set; }
        public bool? AttachmentsEnabled { get; set; }
        public bool? DevicePasswordEnabled { get; set; }
        public uint? DevicePasswordExpiration { get; set; }
        public uint? DevicePasswordHistory { get; set; }
        public uint? MaxAttachmentSize { get; set; }
        public EasMaxCalendarAgeFilter? MaxCalendarAgeFilter { get; set; }
        /// <summary>
        /// Byte-typed settings hold 0 to 255, and an int count cannot be assigned to them without
        /// an explicit cast.
        /// </summary>
        public byte? MaxDevicePasswordFailedAttempts { get; set; }
        public EasMaxEmailAgeFilter? MaxEmailAgeFilter { get; set; }
        /// <summary>
        /// The two truncation sizes are signed int values, unlike the unsigned size and time
        /// settings around them, so they can hold negative numbers.
        /// </summary>
        public int? MaxEmailBodyTruncationSize { get; set; }
        public int? MaxEmailHTMLBodyTruncationSize { get; set; }
        public uint? MaxInactivityTimeDeviceLock { get; set; }
        public byte? MinDevicePasswordComplexCharacters { get; set; }
        public byte? MinDevicePasswordLength { get; set; }
        public bool? PasswordRecoveryEnabled { get; set; }
        public bool? RequireDeviceEncryption { get; set; }
        public bool? RequireEncryptedSMIMEMessages { get; set; }
        public EasRequireEncryptionSMIMEAlgorithm? RequireEncryptionSMIMEAlgorithm { get; set; }
        public bool? RequireManualSyncWhenRoaming { get; set; }
        public EasRequireSignedSMIMEAlgorithm? RequireSignedSMIMEAlgorithm { get; set; }
        public bool? RequireSignedSMIMEMessages { get; set; }
        public bool? RequireStorageCardEncryption { get; set; }
        public List<string> UnapprovedInROMApplicationList { get; private set; }
    }
}
