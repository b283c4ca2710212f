/*
 * Carries a single entitlement id, which CloudAccount compares against its cloud storage id.
 */
namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class EntitlementObject
    {
        public int EntitlementId { get; set; }
    }
}
