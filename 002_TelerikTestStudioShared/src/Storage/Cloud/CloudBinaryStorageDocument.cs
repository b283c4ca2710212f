/*
 * Holds a binary document's content type, file name and data stream, with no behavior of its own.
 */
using Telerik.TestStudio.Interfaces.Storage;
using System.IO;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class CloudBinaryStorageDocument : IBinaryStorageDocument
    {
        public string ContentType { get; set; }

        public string Filename { get; set; }

        public Stream StreamData { get; set; }
    }
}
