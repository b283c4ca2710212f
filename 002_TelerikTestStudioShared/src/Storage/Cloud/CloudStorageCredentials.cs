/*
 * Pairs a storage service URI with a replaceable factory that turns the URI into a storage
 * session; by default the factory builds a CloudStorageSession.
 */
using System;
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Storage.Cloud;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class CloudStorageCredentials
    {
        public Uri StorageUri { get; set; }

        /// <summary>
        /// The factory is not written to JSON, so it has to be set again in code after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public Func<Uri, ICloudStorageSession> StorageSessionFactory { get; set; }

        public CloudStorageCredentials()
        {
            StorageSessionFactory = (uri) => {
                return new CloudStorageSession(uri);
            };
        }

        public CloudStorageCredentials(Uri storageServiceUri) : this()
        {
            StorageUri = storageServiceUri;
        }

        public ICloudStorageSession CreateStorageSession()
        {
            // StorageUri is read at call time, so a later change to it affects every session
            // created after that.
            return StorageSessionFactory(StorageUri);
        }

    }
}
