/*
 * Builds a light test document whose storage id and Data Id are the same new Guid. The name and
 * priority are kept as strings in __value, and the metadata has schema "1" and a constant UTC
 * last-update time, so tests can compare against values they set themselves.
 */
using System;
using System.Collections.Generic;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Storage;

namespace Tests.Storage
{
    internal static class Documents
    {
        public static StorageDocument<LightTestTransport> New(string name, string priority = "1")
        {
            var id = Guid.NewGuid().ToString();
            return new StorageDocument<LightTestTransport>
            {
                Id = id,
                Data = new LightTestTransport { __value = new Dictionary<string, string> { ["Id"] = id, ["Name"] = name, ["Priority"] = priority } },
                Metadata = new StorageMetadata { LastUpdate = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), Schema = "1" }
            };
        }
    }
}
