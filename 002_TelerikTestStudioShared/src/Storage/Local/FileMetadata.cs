/*
 * Wraps a FileInfo to expose its UTC last-write time. It yields null when built with null, as
 * GetFileInfo does after a failure.
 */
using System;
using System.IO;
using Telerik.TestStudio.Interfaces.Storage.Local;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    public class FileMetadata : IFileMetadata
    {
        private readonly FileInfo _fileInfo;

        public DateTime? LastWriteTimeUtc
        {
            get
            {
                if (_fileInfo != null)
                {
                    return _fileInfo.LastWriteTimeUtc;
                }

                return null;
            }
        }

        public FileMetadata(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }
    }
}
