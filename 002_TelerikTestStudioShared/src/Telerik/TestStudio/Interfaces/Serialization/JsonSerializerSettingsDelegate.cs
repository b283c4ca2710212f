using Newtonsoft.Json;

namespace Telerik.TestStudio.Interfaces.Serialization
{
    /// <summary>
    /// Supplies the JSON settings that cloud storage uses for a document's data.
    /// </summary>
    public delegate JsonSerializerSettings JsonSerializerSettingsDelegate();
}
