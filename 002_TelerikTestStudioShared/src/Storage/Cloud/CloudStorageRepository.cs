/*
 * Reads and writes documents of type T in one server-side collection over HTTP, with a URL built
 * from the session's repository URI and the collection name. Each operation builds its URL and
 * query (schema, includeDeleted/take, or lastUpdate), sends it through the session's GetResponse
 * or GetBulkPostResponse, checks the status, and decodes the body with a JSON formatter that
 * carries the optional serializer settings plus a StorageDocumentConverter. Multipart bodies are
 * split into one JSON document and its binary attachments. Read methods log failures and return an
 * empty result or null, Add and Update log and rethrow, and Delete logs and swallows. Add and
 * Update copy server-assigned values back onto the entity the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Cloud;
using Telerik.TestStudio.Shared.Communication;
using Telerik.TestStudio.Shared.Serialization;
using Telerik.TestStudio.Shared.Serialization.Cloud;
using Telerik.TestStudio.Shared.Storage.Converters;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    /// <summary>
    /// T is the stored document type and U its transport type. The only state shared between calls
    /// is _collection, which the two criteria-less and criteria-based All overloads both overwrite.
    /// </summary>
    public class CloudStorageRepository<T, U> : IStorageRepository<T>
        where T : class, IStorageDocument<U>
        where U : class, IDataTransport
    {
        /// <summary>
        /// The pattern is passed to DateTime.ToString with the invariant culture; the server parses
        /// the lastUpdate query value in this form.
        /// </summary>
        const string ISO8601 = "yyyy-MM-ddTHH:mm:ss.fffZ";
        readonly ICloudStorageSession _repositorySession;
        readonly string _collectionPath;
        /// <summary>
        /// Replaced only after a successful, non-null read; a failed read returns a fresh empty
        /// list and leaves the previous value in place.
        /// </summary>
        IEnumerable<T> _collection;
        readonly string _schema;
        /// <summary>
        /// One converter instance is added to every formatter that GetJsonFormatter creates.
        /// </summary>
        readonly Newtonsoft.Json.JsonConverter _extraConverter = new StorageDocumentConverter<T, U>();
        readonly ISerializationSchemaSettings _schemaSettings;
        /// <summary>
        /// When null, formatters keep their default settings and _schemaSettings stays null, so
        /// requests are sent without schema settings.
        /// </summary>
        readonly JsonSerializerSettingsDelegate _getSerializationSettings;
        /// <summary>
        /// Passed to every session call except Delete, which passes null.
        /// </summary>
        readonly List<string> _fieldsList;

        /// <summary>
        /// A new formatter is built on each call. When doCustomSerialization is true and a delegate
        /// exists, the delegate's settings replace the defaults. The converter is then added to
        /// whichever settings object the formatter ends up with. Add and Update pass false so that
        /// server copies from response headers are parsed with default settings plus the converter.
        /// </summary>
        MediaTypeFormatter GetJsonFormatter(bool doCustomSerialization = true)
        {
            var formatter = new TelerikJsonMediaTypeFormatter();
            if (doCustomSerialization && _getSerializationSettings != null)
            {
                formatter.SerializerSettings = _getSerializationSettings.Invoke();
            }
            formatter.SerializerSettings.Converters.Add(_extraConverter);
            return formatter;
        }

        /// <summary>
        /// The JSON part is deserialized into V, and every other part becomes a
        /// CloudBinaryStorageDocument. When V is T, the result is handed the attachments list
        /// itself, so parts that come after the JSON part still show up on it. With no JSON part
        /// the result is default(V); with several, the last one wins.
        /// </summary>
        async Task<V> GetMultipartContentAsync<V>(HttpContent content, bool doCustomSerialization = true)
        {
            var jsonFormatter = GetJsonFormatter(doCustomSerialization);
            var parts = (await content.ReadAsMultipartAsync()).Contents;
            V result = default(V);
            List<IBinaryStorageDocument> attachments = new List<IBinaryStorageDocument>();
            foreach (var part in parts)
            {
                if (part.Headers.ContentType.MediaType == MediaTypes.ApplicationJson)
                {
                    result = await part.ReadAsAsync<V>(new List<MediaTypeFormatter>() { jsonFormatter });
                    if (typeof (V) == typeof (T))
                    {
                        (result as T).Attachments = attachments;
                    }
                }
                else
                {
                    var attachment = new CloudBinaryStorageDocument()
                    {
                        ContentType = part.Headers.ContentType.MediaType,
                        Filename = part.Headers.ContentDisposition.FileName.Trim(new[] { '"' }),
                        StreamData = await part.ReadAsStreamAsync()
                    };
                    attachments.Add(attachment);
                }
            }

            return result;
        }

        async Task<V> GetContentAsync<V>(HttpContent content, bool doCustomSerialization = true)
        {
            // Multipart bodies carry attachments; anything else is read as a single JSON body.
            if (content.IsMimeMultipartContent())
            {
                return await GetMultipartContentAsync<V>(content, doCustomSerialization);
            }
            else
            {
                return await content.ReadAsAsync<V>(new List<MediaTypeFormatter>() { GetJsonFormatter(doCustomSerialization) });
            }
        }

        /// <summary>
        /// Wraps a JSON string taken from a response header, so it can go through the same
        /// GetContentAsync path as a response body.
        /// </summary>
        StringContent CreateJsonContent(string content)
        {
            return new StringContent(content, Encoding.UTF8, MediaTypes.ApplicationJson);
        }

        public CloudStorageRepository(ICloudStorageSession repositorySession, string collectionName, string schema, List<string> fieldsList = null, 
            JsonSerializerSettingsDelegate getSerializationDelegate = null)
        {
            _repositorySession = repositorySession;
            // The trailing slash is forced because Uri combination replaces the last path segment
            // of a base that lacks one. A base ending in /api combined with tests gives
            // /api/tests, not /tests.
            var url = new Uri(new Uri(repositorySession.RepositoryUri.TrimEnd('/') + "/"), collectionName);
            _collectionPath = url.ToString();
            _schema = schema;
            _fieldsList = fieldsList;

            //if deserialization is needed, create the corresponding schema settings
            _getSerializationSettings = getSerializationDelegate;
            if (_getSerializationSettings != null)
            {
                _schemaSettings = new CloudTypeSerializationSchemaSettings(_getSerializationSettings);
            }
        }

        #region IStorageRepository<T> Members

        public async Task<IQueryable<T>> All()
        {
            // A new CancellationToken is the default token, which never signals cancellation.
            return await All(new CancellationToken());
        }

        public async Task<IQueryable<T>> All(CancellationToken token)
        {
            var url = new UriBuilder(_collectionPath);
            // The schema value is concatenated into the query unescaped.
            url.Query = "includeDeleted=false&take=0&schema=" + _schema;
            try
            {

                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Get,
                    url.ToString(), token, default(T), _fieldsList);
                //the response might be null for websocket error
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.All", "response is null due to a hardware connnection error.");
                    // Callers cannot tell a connection failure from an empty collection, because
                    // both yield an empty queryable.
                    return new List<T>().AsQueryable();
                }
                // A non-success status throws here; the catch below logs it and returns an empty
                // queryable instead.
                response.EnsureSuccessStatusCode();
                IEnumerable<T> collection = await GetContentAsync<IEnumerable<T>>(response.Content, true);
                if (collection == null)
                {
                    return new List<T>().AsQueryable();
                }
                _collection = collection;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.All", ex.Message);
                return new List<T>().AsQueryable();
            }
            return _collection.AsQueryable();
        }


        public async Task<IQueryable<T>> All(Expression<Func<T, bool>> criteria)
        {
            return await All(criteria, new CancellationToken());
        }

        public async Task<IQueryable<T>> All(Expression<Func<T, bool>> criteria, CancellationToken token)
        {
            var url = new UriBuilder(_collectionPath);
            url.Query = "includeDeleted=false&take=0&schema=" + _schema;

            try
            {
                // Uses the same query string as the unfiltered All, but also hands the session
                // _schemaSettings and the criteria expression.
                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Get, url.ToString(),
                    token, default(T), _fieldsList, _schemaSettings, criteria);
                //the response might be null for websocket error
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.All(criteria)", "response is null due to a hardware connnection error.");
                    return new List<T>().AsQueryable();
                }
                response.EnsureSuccessStatusCode();

                var collection = await GetContentAsync<IEnumerable<T>>(response.Content, true);
                if (collection == null)
                {
                    return new List<T>().AsQueryable();
                }

                _collection = collection;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.All(criteria)", ex.Message);
                return new List<T>().AsQueryable();
            }
            return _collection.AsQueryable();
        }

        public async Task<T> GetById(string id)
        {
            return await GetById(id, new CancellationToken());
        }

        public async Task<T> GetById(string id, CancellationToken token)
        {
            // The "/" keeps the collection name when the id is combined, so the URL becomes the
            // collection path followed by /id.
            var url = new Uri(new Uri(_collectionPath + "/"), id);

            try
            {
                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Get,
                    url.ToString(), token, default(T), _fieldsList);
                //the response might be null for websocket error
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.GetById", "response is null due to a hardware connnection error.");
                    // Null, an error status, or an exception all return null, so a missing
                    // document and a failed request look the same to the caller.
                    return default(T);
                }
                response.EnsureSuccessStatusCode();
                return await GetContentAsync<T>(response.Content, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.GetById", ex.Message);
                return default(T);
            }
        }

        public async Task<T> GetSingle(Expression<Func<T, bool>> criteria)
        {
            return await GetSingle(criteria, new CancellationToken());
        }

        public async Task<T> GetSingle(Expression<Func<T, bool>> criteria, CancellationToken token)
        {
            // The first match is returned, or null when nothing matches or the request failed.
            var result = await All(criteria, token);
            // All(criteria) returns a non-null queryable on every path, so a failed request
            // surfaces here as null from FirstOrDefault.
            if (result != null)
            {
                return result.FirstOrDefault();
            }
            return default(T);
        }


        public async Task Add(T entity)
        {
            await Add(entity, new CancellationToken());
        }
        public async Task Add(T entity, CancellationToken token)
        {
            var url = new UriBuilder(_collectionPath);
            // Unlike the reads, the POST sends only the schema, with no includeDeleted or take.
            url.Query = "schema=" + _schema;

            var addedDocument = string.Empty;
            try
            {
                //if serialization is needed, post data using delegate settings 
                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Post, url.ToString(),
                    token, entity, _fieldsList, _schemaSettings);

                // the response might be null if later some websocket error occurred
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Add",
                        "response is null due to a hardware connnection error.");
                    // On a null response, a cancelled token turns into OperationCanceledException;
                    // otherwise an HttpRequestException is raised. Either one is logged by the
                    // catch and rethrown.
                    token.ThrowIfCancellationRequested();
                    throw new HttpRequestException("response is null due to a hardware connnection error.");
                }
                response.EnsureSuccessStatusCode();
                // The "Added" header carries the server's JSON copy of the new document; GetValues
                // throws if the header is absent, which the catch logs and passes on.
                addedDocument = response.Headers.GetValues("Added").FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Add", ex.Message);
                throw;
            }

            // Nothing is written back when the header value is empty.
            if (!string.IsNullOrEmpty(addedDocument))
            {
                using (var content = this.CreateJsonContent(addedDocument))
                {
                    // response content contains same object with populated fields from server
                    var obj = await GetContentAsync<T>(content, false);
                    entity.Id = obj.Id;
                    entity.Metadata = obj.Metadata;
                }
            }
        }


        public async Task Add(IEnumerable<T> entities)
        {
            await Add(entities, new CancellationToken());
        }

        public async Task Add(IEnumerable<T> entities, CancellationToken token)
        {
            var url = new UriBuilder(_collectionPath);
            url.Query = "schema=" + _schema;

            try
            {
                // Errors in the bulk add are logged and passed on; ids and metadata are not written
                // back to the entities.
                var response = await _repositorySession.GetBulkPostResponse<T, U>(HttpMethod.Post, url.ToString(),
                token, entities, _fieldsList, _schemaSettings);

                // the response might be null if later some websocket error occurred
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Add bulk",
                        "response is null due to a hardware connnection error.");
                    token.ThrowIfCancellationRequested();
                    throw new HttpRequestException("response is null due to a hardware connnection error.");
                }
                // A non-success status throws, and the catch logs it and rethrows it to the
                // caller.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Add bulk", ex.Message);
                throw;
            }
        }

        public async Task Update(T entity)
        {
            await Update(entity, new CancellationToken());
        }
        public async Task Update(T entity, CancellationToken token)
        {
            string metadataString = string.Empty;

            //timestamp
            string lastUpdateDateTime = entity.Metadata.LastUpdate.ToString(ISO8601, CultureInfo.InvariantCulture);

            // The document URL is the collection path followed by /Id. The lastUpdate query sends
            // the timestamp the client last saw.
            var url = new UriBuilder(new Uri(new Uri(_collectionPath + "/"), entity.Id));
            url.Query = "lastUpdate=" + lastUpdateDateTime;
            try
            {
                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Put, url.ToString(),
                    token, entity, _fieldsList, _schemaSettings);

                // the response might be null if later some websocket error occurred
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Update",
                        "response is null due to a hardware connnection error.");
                    token.ThrowIfCancellationRequested();
                    throw new HttpRequestException("response is null due to a hardware connnection error.");
                }
                response.EnsureSuccessStatusCode();
                // The "Updated" header holds JSON with an UpdatedDocuments array. A missing header
                // makes GetValues throw, and that is logged and rethrown.
                metadataString = response.Headers.GetValues("Updated").FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Update", ex.Message);
                throw;

            }

            if (!string.IsNullOrEmpty(metadataString))
            {
                using (var content = this.CreateJsonContent(metadataString))
                {
                    var rootNode = await GetContentAsync<DummyRootNodeForUpdates>(content, false);
                    // Only the first updated document is used, and only its Metadata is copied;
                    // the entity's Id is left unchanged.
                    var storageDocument = rootNode.UpdatedDocuments.FirstOrDefault();
                    if (storageDocument != null )
                    {
                        entity.Metadata = storageDocument.Metadata;
                    }
                }
            }

        }

        public async Task Update(IEnumerable<T> entities)
        {
            await Update(entities, new CancellationToken());
        }

        /// <summary>
        /// Because the updates are sequential, entities before a failing one have already been
        /// saved and have new Metadata.
        /// </summary>
        public async Task Update(IEnumerable<T> entities, CancellationToken token)
        {
            /* CloudRepository has a single document storage format for all entities.
             * Bulk document update via HTTP POSTs thus is not supported.
             */
            foreach (var entity in entities)
            {
                // Entities are updated one at a time in order, each as its own request; a failure
                // in one stops the rest and is passed on.
                await Update(entity, token);
            }
        }

        public async Task Delete(T entity)
        {
            await Delete(entity, new CancellationToken());
        }

        // hint: we cannot not return the deletion timestamp since this is a hard delete
        // no references can be found on server and so the timestamp is not returned 
        // as we use HTTP DELETE - so no body or documents
        public async Task Delete(T entity, CancellationToken token)
        {
            //timestamp
            string lastUpdateDateTime = entity.Metadata.LastUpdate.ToString(ISO8601, CultureInfo.InvariantCulture);

            var url = new UriBuilder(new Uri(new Uri(_collectionPath + "/"), entity.Id));
            url.Query = "lastUpdate=" + lastUpdateDateTime;
            try
            {
                // No body and no fields list are sent with the DELETE.
                var response = await _repositorySession.GetResponse<T, U>(HttpMethod.Delete, url.ToString(),
                    token, default(T), null);

                // the response might be null if later some websocket error occurred
                if (response == null)
                {
                    System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Delete",
                        "response is null due to a hardware connnection error.");
                    // A null response returns silently, with no exception and without marking the
                    // entity deleted.
                    return;
                }
                response.EnsureSuccessStatusCode();
                // The Deleted flag is set locally and only after a success status; the rest of
                // Metadata is left unchanged.
                entity.Metadata.Deleted = true;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers learn the outcome only from
                // Metadata.Deleted.
                System.Diagnostics.Debugger.Log(1, "CloudStorageRepository.Delete", ex.Message);
            }
        }

        #endregion

        // dummy root node to retrieve a single document from a multi part response
        private class DummyRootNodeForUpdates
        {
            /// <summary>
            /// List containing all updated documents from an update operation. Within the 
            /// CloudStorageBackend design it is never expected to have more than one instance
            /// within this collection.
            /// </summary>
            public IEnumerable<T> UpdatedDocuments { get; set; }
        }
    }
}
