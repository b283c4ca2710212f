/*
 * Document metadata: a read-only last update time and a settable deleted flag.
 */
using System;

namespace Telerik.TestStudio.Interfaces.Storage
{
    public interface IStorageMetadata
    {
        DateTime LastUpdate { get; }

        bool Deleted { get; set; }
    }
}
