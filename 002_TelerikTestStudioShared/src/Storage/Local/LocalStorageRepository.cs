using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Debugger = System.Diagnostics.Debugger;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Local;
using Newtonsoft.Json;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    /// <summary>
    /// Repository responsible for reading native test studio files
    /// </summary>
    /// <typeparam name="T">The type of the document to be stored/read</typeparam>
    /// <typeparam name="U">The data transport that the document contains</typeparam>
    public class LocalStorageRepository<T, U> : IStorageRepository<T>
        where T : class, IStorageDocument<U>
        where U : class, IDataTransport
    {
        /// <summary>
        /// The path builder decides the flat or nested layout; this class only reads and writes the
        /// paths it returns.
        /// </summary>
        private readonly IStoragePathBuilder _pathBuilder;
        private readonly IFileReaderWriterSync _fileReaderWriter;
        private readonly Func<ISerializerService> _serializerFactory;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="fileReaderWriter">File reader and writer to use for local storage</param>
        /// <param name="pathBuilder">Storage path transformer for local material</param>
        /// <param name="serializerFactory">Serializer</param>
        public LocalStorageRepository(IFileReaderWriterSync fileReaderWriter, IStoragePathBuilder pathBuilder, Func<ISerializerService> serializerFactory = null)
        {
            _fileReaderWriter = fileReaderWriter;
            _pathBuilder = pathBuilder;
            _serializerFactory = serializerFactory;
        }

        /// <summary>
        /// Reterieve all data asynchronously
        /// </summary>
        /// <returns>Enumeration of IQueryable items of type T </returns>
        public async Task<IQueryable<T>> All()
        {
            return await All(CancellationToken.None);
        }

        /// <summary>
        /// Reterieve all data asynchronously
        /// </summary>
        /// <returns>Enumeration of IQueryable items of type T </returns>
        public async Task<IQueryable<T>> All(CancellationToken token)
        {
            var files = _pathBuilder.GetItemNames();

            // The result file sits next to the collection folder, at the collection path with
            // ".aiiresult" appended.
            var resultFileExists = _fileReaderWriter.FileExists(_pathBuilder.CollectionPath + ".aiiresult");

            List<T> listOfItems = new List<T>();

            // Nothing to read when neither the collection folder nor a result file exists
            if (!_fileReaderWriter.DirectoryExists(_pathBuilder.CollectionPath) && !resultFileExists)
            {
                // Returns an empty result before enumeration, since listing a missing folder would
                // throw.
                return listOfItems.AsQueryable();
            }

            try
            {
                foreach (var file in files)
                {
                    // Documents load one at a time; an unreadable file yields null and is skipped
                    // without stopping the rest.
                    var item = await LoadLocalDocumentAsync(file);

                    if (item != null)
                        listOfItems.Add(item);
                }

                return listOfItems.AsQueryable();
            }
            catch (Exception ex)
            {
                // An exception while listing is logged and the items read so far are returned.
                Debugger.Log(1, "Telerik.TestStudio.Shared.LocalStorageRepository", ex.StackTrace);
            }

            //Then return whatever was able to be read from local storage
            return listOfItems.AsQueryable();
        }

        private async Task<T> LoadLocalDocumentAsync(string file)
        {
            if (!_fileReaderWriter.FileExists(file))
            {
                return null;
            }

            try
            {
                var text = await _fileReaderWriter.ReadFileAsync(file);
                StorageDocument<U> deserializedDocument;
                // Read the data entry
                
                if(_serializerFactory != null)
                {
                    // use the .NET serializer with namespace support
                    deserializedDocument = _serializerFactory().DeserializeFromJSON<StorageDocument<U>>(text, true);
                }
                else
                {
                    // fall back to newtonsoft (no namespaces, this was the previous way of doing this)
                    deserializedDocument = JsonConvert.DeserializeObject<StorageDocument<U>>(text);
                }

                // If no data was found in the document wrapper, read the contents as the data itself
                if(_serializerFactory != null && deserializedDocument.Data == null)
                {
                    // Files holding a bare U, with no document wrapper, are read again as U and
                    // wrapped without id or metadata.
                    var copy = _serializerFactory().DeserializeFromJSON<U>(text, true);
                    deserializedDocument = new StorageDocument<U>
                    {
                        Data = copy
                    };
                }

                // Returns null when T is a type other than StorageDocument<U>, so such documents
                // are dropped.
                return deserializedDocument as T;
            }
            catch(Exception ex)
            {
                Debugger.Log(1, "Telerik.TestStudio.Shared.LocalStorageRepository", ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Queries all documents asynchronously
        /// </summary>
        /// <param name="criteria">Search filter to match</param>
        /// <returns><see cref="IQueryable"/> of <see cref="T">Filter matches</see></returns>
        public async Task<IQueryable<T>> All(Expression<Func<T, bool>> criteria)
        {
            return await All(criteria, CancellationToken.None);
        }

        /// <summary>
        /// Queries all documents asynchronously
        /// </summary>
        /// <param name="criteria">Search filter to match</param>
        /// <returns><see cref="IQueryable"/> of <see cref="T">Filter matches</see></returns>
        public async Task<IQueryable<T>> All(Expression<Func<T, bool>> criteria, CancellationToken token)
        {
            // Loads every document then filters in memory; cost grows with the whole collection.
            var items = await All();

            return items.Where(criteria);
        }

        /// <summary>
        /// Queries for a specific document by Id asynchronously
        /// </summary>
        /// <param name="id">The id of the document</param>
        /// <returns><see cref="Task"/>Filter matches</returns>
        public async Task<T> GetById(string id)
        {
            return await GetById(id, CancellationToken.None);
        }

        /// <summary>
        /// Queries for a specific document by Id asynchronously
        /// </summary>
        /// <param name="id">The id of the document</param>
        /// <returns><see cref="Task"/>Filter matches</returns>
        public async Task<T> GetById(string id, CancellationToken token)
        {
            var file = _pathBuilder.GetItemPath(id);
            return await LoadLocalDocumentAsync(file);
        }

        /// <summary>
        /// Queries for the first occurance of a document matching a criteria asynchronously
        /// </summary>
        /// <param name="criteria">The filters to match</param>
        /// <returns><see cref="Task"/>The first filter matched or default type <typeparamref name="T"/></returns>
        public async Task<T> GetSingle(Expression<Func<T, bool>> criteria)
        {
            return await GetSingle(criteria, CancellationToken.None);
        }

        /// <summary>
        /// Queries for the first occurance of a document matching a criteria asynchronously
        /// </summary>
        /// <param name="criteria">The filters to match</param>
        /// <returns><see cref="Task"/>The first filter matched or default type <typeparamref name="T"/></returns>
        public async Task<T> GetSingle(Expression<Func<T, bool>> criteria, CancellationToken token)
        {
            var matches = await All(criteria);
            return matches.FirstOrDefault();
        }

        /// <summary>
        /// Adds an item to local storage asynchronously
        /// </summary>
        /// <param name="entity">The item to add</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Add(T entity)
        {
            await Add(entity, CancellationToken.None);
        }

        /// <summary>
        /// Adds an item to local storage asynchronously
        /// </summary>
        /// <param name="entity">The item to add</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Add(T entity, CancellationToken token)
        {
            // Folders are created before writing; in nested layout Update alone would also
            // succeed, since the write creates missing directories.
            _pathBuilder.CreateCollectionIfNotExists(entity.Data);

            //For the local storage, we're going to have to simply take the entity and write it (it's basically the naive storage implementation in this case)
            await Update(entity);
        }

        /// <summary>
        /// Adds a series of items to local storage as one transaction asynchronously
        /// </summary>
        /// <param name="entities">The items to add</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Add(IEnumerable<T> entities)
        {
            await Add(entities, CancellationToken.None);
        }
        
        /// <summary>
        /// Adds a series of items to local storage as one transaction asynchronously
        /// </summary>
        /// <param name="entities">The items to add</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Add(IEnumerable<T> entities, CancellationToken token)
        {
            foreach (var entity in entities)
            {
                await Add(entity);
            }
        }

        /// <summary>
        /// Updates an item in local storage
        /// </summary>
        /// <param name="entity">The item to update</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Update(T entity)
        {
            await Update(entity, CancellationToken.None);
        }

        /// <summary>
        /// Updates an item in local storage
        /// </summary>
        /// <param name="entity">The item to update</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Update(T entity, CancellationToken token)
        {
            // Update the data and replace the document
            string entityRaw = JsonConvert.SerializeObject(entity);

            // The file path is derived from Data.Id, not the document Id, so the two can differ on
            // disk.
            string path = _pathBuilder.GetItemPath(entity.Data.Id.ToString());
            // The write's false result is not checked, so a failed write still completes normally.
            await _fileReaderWriter.WriteFileAsync(path, entityRaw);
        }

        /// <summary>
        /// Updates a collection of items in local storage as one transaction
        /// </summary>
        /// <param name="entities">The items to update</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Update(IEnumerable<T> entities)
        {
            await Update(entities, CancellationToken.None);
        }

        /// <summary>
        /// Updates a collection of items in local storage as one transaction
        /// </summary>
        /// <param name="entities">The items to update</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public async Task Update(IEnumerable<T> entities, CancellationToken token)
        {
            foreach (var entity in entities)
            {
                await Update(entity);
            }
        }

        /// <summary>
        /// Deletes a document from local storage
        /// </summary>
        /// <param name="entity">The document to delete</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public Task Delete(T entity)
        {
            return Delete(entity, CancellationToken.None);
        }

        /// <summary>
        /// Deletes a document from local storage
        /// </summary>
        /// <param name="entity">The document to delete</param>
        /// <returns><see cref="Task"/>A task, handling the asynchronous process</returns>
        public Task Delete(T entity, CancellationToken token)
        {
            var directory = _pathBuilder.GetDeleteablePath(entity.Data.Id.ToString());

            // The boolean result is not checked; a failed delete still completes normally.
            _fileReaderWriter.Delete(directory);

            return Task.FromResult(0);
        }
    }
}
