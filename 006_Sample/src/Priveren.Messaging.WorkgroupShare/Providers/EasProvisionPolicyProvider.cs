/*
 * Abstract provider that adds a call listing every stored provision policy.
 */
using System.Collections.Generic;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public abstract class EasProvisionPolicyProvider : WgsProvider<EasProvisionPolicy> {
        public abstract List<EasProvisionPolicy> GetItems();
    }
}
