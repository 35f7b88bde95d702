/*
 * Holds descriptive details of one mobile device, with its owner ID, remote-wipe flags and an
 * optional provisioning policy ID. The nullable flags and policy ID let a missing value stay
 * distinct from false or zero.
 */
namespace Priveren.Messaging.WorkgroupShare {
    public class EasDeviceInformation : WgsObject {
		public string Model { get; set; }
		public string IMEI { get; set; }
		public string FriendlyName { get; set; }
		public string OS { get; set; }
		public string OSLanguage { get; set; }
		public string PhoneNumber { get; set; }
		public string MobileOperator { get; set; }
		public string UserAgent { get; set; }
		public string DevicePassword { get; set; }
		public string DeviceId { get; set; }
		public bool? RemoteWipeRequested { get; set; }
		public bool? RemoteWipeCompleted { get; set; }
		public string Notes { get; set; }
		public int OwnerId { get; set; }
        public uint? EasProvisionPolicyId { get; set; }
    }
}
