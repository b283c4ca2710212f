using System.Collections.Generic;

namespace Telerik.TestStudio.Interfaces.Storage.Local
{
    /// <summary>
    /// Decides where the documents of a local collection lie on disk.
    /// </summary>
    public interface IStoragePathBuilder
    {
        string CollectionPath { get; }

        string GetItemPath(string id);

        string GetDeleteablePath(string id);

        IEnumerable<string> GetItemNames();

        void CreateCollectionIfNotExists(IDataTransport data);
    }
}
