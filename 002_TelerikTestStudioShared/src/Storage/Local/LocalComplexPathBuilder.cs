using System.Collections.Generic;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Local;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    /// <summary>
    /// Local storage path for a collection of data with a more advanced, complex file structure
    /// </summary>
    public abstract class LocalComplexPathBuilder : IStoragePathBuilder
    {
        /// <summary>
        /// File implementation
        /// </summary>
        protected readonly IFileReaderWriterSync _fileReaderWriter;

        /// <summary>
        /// Returns the path format for the collection path as a string.Format formattable path.
        /// </summary>
        protected abstract string CollectionPathFormat { get; }

        /// <summary>
        /// Returns the format for a file name as a string.Format formattable path (e.g. info.json)
        /// </summary>
        protected abstract string FilenameFormat { get; }

        /// <summary>
        /// Constructor, which uses the formattable strings from the the subclasses of this abstract class to generate valid paths for this object.
        /// </summary>
        /// <param name="fileReaderWriter"></param>
        /// <param name="pathParts"></param>
        protected LocalComplexPathBuilder(IFileReaderWriterSync fileReaderWriter, params string[] pathParts)
        {
            _fileReaderWriter = fileReaderWriter;
            CollectionPath = string.Format(CollectionPathFormat, pathParts);
        }

        /// <summary>
        /// Reterieves the configured collection path
        /// </summary>
        public string CollectionPath { get; private set; }

        /// <summary>
        /// Combines a file name with a directory to generate a path
        /// </summary>
        /// <param name="id">File name (extension optional)</param>
        /// <returns>The file path</returns>
        public virtual string GetItemPath(string id)
        {
            // Nested layout: each document gets its own folder named by id, e.g. id "a1" with
            // format "{0}.json" gives "<collection>\\a1\\a1.json".
            return _fileReaderWriter.PathCombine(CollectionPath, id, string.Format(FilenameFormat, id));
        }

        /// <summary>
        /// Returns any additional path and/or mutilations necessary for the local storage service to delete a document from local storage
        /// </summary>
        /// <param name="id">The id of the document</param>
        /// <returns>A valid delete path</returns>
        public virtual string GetDeleteablePath(string id)
        {
            // Deleting targets the document folder, so attachments stored next to the file go with
            // it.
            return _fileReaderWriter.PathCombine(CollectionPath, id);
        }

        /// <summary>
        /// Generates the item names to be used as documents later on
        /// </summary>
        /// <returns>A collection of document names</returns>
        public virtual IEnumerable<string> GetItemNames()
        {
            var directories = _fileReaderWriter.GetDirectories(CollectionPath);

            foreach (var dir in directories)
            {
                var directoryName = _fileReaderWriter.GetFolderName(dir);
                // The file name is rebuilt from the folder name, so a folder only yields a
                // document if its file follows that naming.
                var filePath = _fileReaderWriter.PathCombine(dir, string.Format(FilenameFormat, directoryName));

                yield return filePath;
            }
        }

        /// <summary>
        /// Creates a collection using the data being stored
        /// </summary>
        /// <param name="data">Data being stored</param>
        public void CreateCollectionIfNotExists(IDataTransport data)
        {
            // Creates the per-document folder, not just the collection folder, so the later write
            // has a parent.
            string fullPath = _fileReaderWriter.PathCombine(CollectionPath, data.Id.ToString());

            // Create a storage folder for each entity
            if (!_fileReaderWriter.DirectoryExists(fullPath))
            {
                _fileReaderWriter.CreateDirectory(fullPath); //Create the collection folder
            }
        }
    }
}
