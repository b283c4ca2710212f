using System.Collections.Generic;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Local;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    /// <summary>
    /// Local storage path for a collection of data without any complex nested file structure
    /// </summary>
    public abstract class LocalSimplePathBuilder : IStoragePathBuilder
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
        protected LocalSimplePathBuilder(IFileReaderWriterSync fileReaderWriter, params string[] pathParts)
        {
            _fileReaderWriter = fileReaderWriter;
            // pathParts fill the placeholders in order, e.g. format "{0}\\Tests" with "C:\\Proj"
            // gives "C:\\Proj\\Tests"; too few parts for the format throws FormatException.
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
            // Flat layout: each document is a file directly in the collection folder, e.g. id "a1"
            // with format "{0}.json" gives "<collection>\\a1.json".
            return _fileReaderWriter.PathCombine(CollectionPath, string.Format(FilenameFormat, id));
        }

        /// <summary>
        /// Returns any additional path and/or mutilations necessary for the local storage service to delete a document from local storage
        /// </summary>
        /// <param name="id">The id of the document</param>
        /// <returns>A valid delete path</returns>
        public virtual string GetDeleteablePath(string id)
        {
            return GetItemPath(id);
        }

        /// <summary>
        /// Generates the item names to be used as documents later on
        /// </summary>
        /// <returns>A collection of document names</returns>
        public virtual IEnumerable<string> GetItemNames()
        {
            // Returns every file in the folder, whatever its extension; throws if the collection
            // folder does not exist.
            var files = _fileReaderWriter.GetFiles(CollectionPath);

            foreach (var file in files)
            {
                yield return file;
            }
        }

        /// <summary>
        /// Creates a collection using the data being stored
        /// </summary>
        /// <param name="data">Data being stored</param>
        public void CreateCollectionIfNotExists(IDataTransport data)
        {
            // The data argument is not used; the whole collection shares one folder.
            if (!_fileReaderWriter.DirectoryExists(CollectionPath))
            {
                _fileReaderWriter.CreateDirectory(CollectionPath); //Create the collection folder
            }
        }
    }
}
