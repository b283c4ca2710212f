/*
 * Gives a file's last write time in UTC, or null.
 */
using System;

namespace Telerik.TestStudio.Interfaces.Storage.Local
{
    public interface IFileMetadata
    {
        DateTime? LastWriteTimeUtc { get; }
    }
}
