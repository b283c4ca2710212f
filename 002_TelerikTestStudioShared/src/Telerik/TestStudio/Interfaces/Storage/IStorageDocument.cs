/*
 * Wraps data of type T with a string id, metadata and attachments.
 */
using System.Collections.Generic;

namespace Telerik.TestStudio.Interfaces.Storage
{
    public interface IStorageDocument<T>
    {
        string Id { get; set; }

        T Data { get; set; }

        IStorageMetadata Metadata { get; set; }

        IList<IBinaryStorageDocument> Attachments { get; set; }
    }
}
