using System;

namespace Telerik.TestStudio.Interfaces.Storage
{
    /// <summary>
    /// The data held by a storage document; its id names the document's place in local storage.
    /// </summary>
    public interface IDataTransport
    {
        Guid Id { get; set; }
    }
}
