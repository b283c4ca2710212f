/*
 * Holds a cloud token and an entitlement list, and grants cloud storage access only when the list
 * contains entitlement id 1.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.TestStudio.Interfaces.Storage.Cloud;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class CloudAccount : ICloudAccount
    {
        private const int CloudStorageEntitlementId = 1;

        public string CloudToken { get; set; }

        public IList<EntitlementObject> Entitlements { get; set; }

        public bool IsAuthorizedForCloudStorage()
        {
            // A null list means the account is not authorized, and so does an empty one.
            if(Entitlements != null)
            {
                return Entitlements.Any(e => e.EntitlementId == CloudStorageEntitlementId);
            }
            return false;
        }
    }
}
