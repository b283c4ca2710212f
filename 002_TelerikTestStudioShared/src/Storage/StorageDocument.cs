using Newtonsoft.Json;
using System.Collections.Generic;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Shared.Storage.Converters;

namespace Telerik.TestStudio.Shared.Storage
{
    /// <summary>
    /// Represents the storage metadata saved with storage documents
    /// </summary>
    public class StorageMetadata : IStorageMetadata
    {
        /// <summary>
        /// The current date of the metadata entry
        /// </summary>
        public System.DateTime LastUpdate { get; set; }

        /// <summary>
        /// Who made the last update to the document
        /// </summary>
        public string LastUpdatedBy { get; set; }

        /// <summary>
        /// The schema version of the document (not yet used in any shape or form here)
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Whether the document has been deleted (required if using distributed storage options such as OneDrive)
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// A collection of attachment ids for each attachment
        /// </summary>
        public IEnumerable<string> AttachmentIds { get; set; }

        /// <summary>
        /// Metadata tag for arbitrary values
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// Represents a specific data entity(tt document) and its additional storage metadata
    /// </summary>
    /// <typeparam name="T">The type of document held within this storage metadata</typeparam>
    public class StorageDocument<T> : IStorageDocument<T>, IEntity
    {
        /// <summary>
        /// Document id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Document of type T 
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Metadata contents of the document
        /// </summary>
        [JsonConverter(typeof(StorageMetadataConverter<StorageMetadata>))]
        public IStorageMetadata Metadata { get; set; }

        /// <summary>
        /// A collection of attachments for use with this document
        /// </summary>
        [JsonIgnore]
        public IList<IBinaryStorageDocument> Attachments { get; set; }
    }
}
