/*
 * When a member is declared as IStorageDocument<U>, this Newtonsoft converter deserializes it as
 * the concrete StorageDocument<U>. Writing hands the value back to the serializer unchanged.
 */
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Storage;
using System;

namespace Telerik.TestStudio.Shared.Storage.Converters
{
    // Json converter that reads the storage document interface as the concrete storage document
    public class StorageDocumentConverter<T, U> : JsonConverter where T : IStorageDocument<U> where U : class, IDataTransport
    {
        public override bool CanConvert(Type objectType)
        {
            var type = typeof(IStorageDocument<U>);
            // Only an exact match on the interface type is converted; concrete or derived document
            // types fall through to default handling.
            return objectType.Equals(type);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<StorageDocument<U>>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
