/*
 * Tells whether an account may use cloud storage.
 */
namespace Telerik.TestStudio.Interfaces.Storage.Cloud
{
    public interface ICloudAccount
    {
        bool IsAuthorizedForCloudStorage();
    }
}
