/*
 * Base for appointment stores, using per-owner table operations with WgsAppointmentCollection.
 */
namespace Priveren.Messaging.WorkgroupShare.Providers {
	public abstract class WgsAppointmentProvider : WgsTableProvider<WgsAppointment, WgsAppointmentCollection> {
	}
}
