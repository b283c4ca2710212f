using System.IO;

namespace Telerik.TestStudio.Interfaces.Storage
{
    /// <summary>
    /// An attachment of a storage document.
    /// </summary>
    public interface IBinaryStorageDocument
    {
        string ContentType { get; }

        string Filename { get; }

        Stream StreamData { get; }
    }
}
