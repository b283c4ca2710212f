/*
 * Local repository session whose URI is projectPath plus Results and Load, for example C:\Proj
 * becomes C:\Proj\Results\Load; SessionId stays null.
 */
using System.IO;
using Telerik.TestStudio.Interfaces.Storage;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    public class LocalStorageSession : IRepositorySession
    {
        public string RepositoryUri { get; private set; }
        public string SessionId { get; private set; }

        public LocalStorageSession(string projectPath)
        {
            RepositoryUri = Path.Combine(projectPath, "Results", "Load");
        }
    }
}
