/*
 * Reads any JSON value as T through a private serializer with default settings, so the calling
 * serializer's settings and converters are not used when reading. Writing goes straight to the
 * calling serializer.
 */
using Newtonsoft.Json;
using System;

namespace Telerik.TestStudio.Shared.Storage.Converters
{
    public class StorageMetadataConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The private serializer does not hold this converter, so reading does not call back
            // into ReadJson.
            return _defaultSerializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        private static readonly JsonSerializer _defaultSerializer = JsonSerializer.Create(new JsonSerializerSettings());
    }
}
