using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Serialization;

namespace Tests
{
    /// <summary>
    /// The serializer that a caller of the library hands in: plain JSON.
    /// </summary>
    internal class JsonSerializerService : ISerializerService
    {
        public JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings();

        public T DeserializeFromJSON<T>(string json, bool useNamespaces)
        {
            return JsonConvert.DeserializeObject<T>(json, SerializerSettings);
        }
    }
}
