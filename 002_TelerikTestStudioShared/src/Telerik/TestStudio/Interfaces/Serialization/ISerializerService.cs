using Newtonsoft.Json;

namespace Telerik.TestStudio.Interfaces.Serialization
{
    /// <summary>
    /// The serializer that the library's caller hands in: its settings drive the communication
    /// layers' JSON, and local storage reads documents through it.
    /// </summary>
    public interface ISerializerService
    {
        JsonSerializerSettings SerializerSettings { get; }

        T DeserializeFromJSON<T>(string json, bool useNamespaces);
    }
}
