/*
 * Tests the EAS device-information and provision-policy providers on the Sql source. OpenDevices
 * and OpenPolicies open a fresh database and seed rows with raw SQL. The tests assume these rows
 * get ids 1, 2, 3 and 1, 2 in insertion order. The tests read by id and by other keys, list,
 * update and delete, and check that rows sharing a key with the changed one are left alone.
 */
using System;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;
using Xunit;

namespace Priveren.Messaging.Tests.WorkgroupShare
{
    /// <summary>
    /// EAS device information and provision policies, Sql source only (the Access source has no EAS providers).
    /// Rows are inserted with plain SQL: the providers' Add uses T-SQL "Output INSERTED.Id".
    /// </summary>
    public class EasProviderTests : WgsDatabaseTest
    {
        private EasDeviceInformationProvider OpenDevices()
        {
            var devices = Open(typeof(WgsSqlProviderSource)).GetProvider<EasDeviceInformationProvider>();
            // Seeds three rows. Row 1 is dev1, owner 5, with a policy id, a wipe flag and a model.
            // Row 2 is dev2, owner 5. Row 3 is dev1 again, owner 6. The policy id is above
            // Int32.MaxValue and reads back as the uint 3000000000u.
            Execute("insert into EasDeviceInformation (DeviceId, Notes, OwnerId, EasProvisionPolicyId, RemoteWipeRequested, Model) " +
                    "values ('dev1', 'phone', 5, 3000000000, 1, 'X1'), ('dev2', 'tablet', 5, null, null, null), ('dev1', 'other', 6, null, null, null)");
            return devices;
        }

        private EasProvisionPolicyProvider OpenPolicies()
        {
            var policies = Open(typeof(WgsSqlProviderSource)).GetProvider<EasProvisionPolicyProvider>();
            // Seeds two rows: "strict", with its fields filled, and "open", with nulls. The
            // application list is stored as one string and reads back as the two entries "mail"
            // and "maps" at 499. PolicyKey also exceeds the int range.
            Execute("insert into EasProvisionPolicy (Name, Note, PolicyKey, AllowBluetooth, MaxCalendarAgeFilter, ApprovedApplicationList) " +
                    "values ('strict', 'all phones', 4000000000, 2, 6, 'mail$$$maps'), ('open', '', 1, null, null, null)");
            return policies;
        }

        [Fact]
        public void DeviceIsReadByIdAndByDeviceIdAndOwner()
        {
            var devices = OpenDevices();

            EasDeviceInformation device = devices.GetItem(1);
            // RemoteWipeCompleted and IMEI were never inserted, so they read back as null.
            Assert.Equal(new object[] { "dev1", "phone", 5, 3000000000u, true, null, "X1", null },
                         new object[] { device.DeviceId, device.Notes, device.OwnerId, device.EasProvisionPolicyId,
                                        device.RemoteWipeRequested, device.RemoteWipeCompleted, device.Model, device.IMEI });
            // The lookup needs both keys: dev1 with owner 6 is row 3, not row 1.
            Assert.Equal(3, devices.GetItem("dev1", 6).Id);
            // No row has dev2 with owner 6, and this overload throws IndexOutOfRangeException
            // instead of returning null.
            Assert.Throws<IndexOutOfRangeException>(() => devices.GetItem("dev2", 6));
        }

        [Fact]
        public void DevicesAreListedForTheirOwnerOnly()
        {
            var devices = OpenDevices();

            // Only owner 5's rows come back, in id order. Row 3 has the same DeviceId but is left
            // out because its owner is 6.
            Assert.Equal(new[] { "phone", "tablet" }, devices.GetItems(5).ConvertAll(d => d.Notes));
        }

        [Fact]
        public void UpdatedDeviceIsReadBackAndOtherOwnersDeviceIsLeft()
        {
            var devices = OpenDevices();
            EasDeviceInformation device = devices.GetItem(1);

            device.Notes = "lost";
            device.RemoteWipeCompleted = true;
            // Setting the policy id to null checks that Update writes a null value rather than
            // skipping the column.
            device.EasProvisionPolicyId = null;
            devices.Update(device);

            device = devices.GetItem(1);
            Assert.Equal(new object[] { "lost", true, null }, new object[] { device.Notes, device.RemoteWipeCompleted, device.EasProvisionPolicyId });
            // Row 3 shares DeviceId dev1 with row 1 but has another owner, and the update did not
            // touch it.
            Assert.Equal("other", devices.GetItem(3).Notes);
        }

        [Fact]
        public void DeviceIsDeletedByDeviceIdAndOwnerOrById()
        {
            var devices = OpenDevices();
            Assert.True(devices.Exists(1));

            // This overload takes the whole device and, as the test name says, deletes by DeviceId
            // and owner. Row 3 shares dev1 and survives, so the owner is part of the match.
            devices.Delete(devices.GetItem(1));
            devices.Delete(2);

            Assert.False(devices.Exists(1));
            Assert.False(devices.Exists(2));
            Assert.True(devices.Exists(3));
        }

        [Fact]
        public void PolicyIsReadById()
        {
            var policies = OpenPolicies();

            EasProvisionPolicy policy = policies.GetItem(1);
            // The stored numeric columns come back as the enum members listed here. AllowBrowser
            // was not inserted, so it is null.
            Assert.Equal(new object[] { "strict", "all phones", 4000000000u, EasAllowBluetooth.Allow, EasMaxCalendarAgeFilter.ThreeMonths, null },
                         new object[] { policy.Name, policy.Note, policy.PolicyKey, policy.AllowBluetooth, policy.MaxCalendarAgeFilter, policy.AllowBrowser });
            Assert.Equal(new[] { "mail", "maps" }, policy.ApprovedApplicationList);
            // An id with no row throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => policies.GetItem(9));
        }

        [Fact]
        public void PoliciesAreListed()
        {
            var policies = OpenPolicies();

            // Policies are listed in id order.
            Assert.Equal(new[] { "strict", "open" }, policies.GetItems().ConvertAll(p => p.Name));
        }

        [Fact]
        public void UpdatedPolicyIsReadBack()
        {
            var policies = OpenPolicies();
            EasProvisionPolicy policy = policies.GetItem(2);

            policy.AllowBluetooth = EasAllowBluetooth.DisableButAllowHandsFree;
            policy.MaxEmailAgeFilter = EasMaxEmailAgeFilter.OneWeek;
            policy.MinDevicePasswordLength = 6;
            // The list property on a read policy is not null and can be appended to. Update stores
            // the entries, and the next read returns them in order.
            policy.UnapprovedInROMApplicationList.AddRange(new[] { "games", "radio" });
            policies.Update(policy);

            policy = policies.GetItem(2);
            // MinDevicePasswordLength is a byte, so the expected value is cast to byte for Equal
            // to match.
            Assert.Equal(new object[] { EasAllowBluetooth.DisableButAllowHandsFree, EasMaxEmailAgeFilter.OneWeek, (byte)6 },
                         new object[] { policy.AllowBluetooth, policy.MaxEmailAgeFilter, policy.MinDevicePasswordLength });
            Assert.Equal(new[] { "games", "radio" }, policy.UnapprovedInROMApplicationList);
            // Updating policy 2 left policy 1 as it was.
            Assert.Equal("strict", policies.GetItem(1).Name);
        }

        [Fact]
        public void DeletedPolicyNoLongerExists()
        {
            var policies = OpenPolicies();
            Assert.True(policies.Exists(1));

            // The policy is deleted by passing the object read from the store.
            policies.Delete(policies.GetItem(1));

            Assert.False(policies.Exists(1));
            Assert.True(policies.Exists(2));
        }
    }
}
