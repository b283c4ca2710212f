// Replacement for the remote document storage service that cloud storage repositories talk to.
// It keeps the collections in memory: documents hold the JSON data a client sends, metadata and
// attachments, and are listed, filtered by the Query header, read, replaced and removed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telerik.TestStudio.Shared.Storage;

namespace Stubs.Services
{
    public class StorageServiceStandIn : StandInService
    {
        private class Attachment
        {
            public string Id, ContentType, FileName;
            public byte[] Bytes;
        }

        private class Document
        {
            public string Id;
            public JToken Data;
            public StorageMetadata Metadata;
            public List<Attachment> Attachments = new List<Attachment>();
        }

        private static readonly JsonSerializerSettings HeaderJson = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };

        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Document>> _collections =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, Document>>();

        protected override void MapRoutes(WebApplication app)
        {
            app.MapGet("/{collection}", (string collection, int take, string schema, HttpRequest request) =>
            {
                var query = request.Headers["Query"].FirstOrDefault() is string text ? Parse(text) : null;
                var documents = Collection(collection).Values
                    .Where(document => string.IsNullOrEmpty(schema) || document.Metadata.Schema == schema)
                    .Where(document => query == null || Matches(ToJson(document, null), query))
                    .Select(document => ToJson(document, request));
                return Json(take > 0 ? documents.Take(take) : documents);
            });

            app.MapPost("/{collection}", async (string collection, string schema, HttpRequest request, HttpResponse response) =>
            {
                var (data, attachments) = await ReadBody(request);
                if (data is JArray array)
                {
                    foreach (var item in array)
                    {
                        Store(collection, new Document { Id = Guid.NewGuid().ToString() }, item, null, schema);
                    }
                    return;
                }
                var document = Store(collection, new Document { Id = Guid.NewGuid().ToString() }, data, attachments, schema);
                response.Headers["Added"] = JsonConvert.SerializeObject(ToJson(document, request), HeaderJson);
            });

            app.MapGet("/{collection}/{id}", async (string collection, string id, HttpRequest request, HttpResponse response) =>
            {
                if (!Collection(collection).TryGetValue(id, out var document))
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                HttpContent content = new StringContent(ToJson(document, request).ToString(Formatting.None), Encoding.UTF8, "application/json");
                if (document.Attachments.Count > 0)
                {
                    var multipart = new MultipartContent("mixed") { content };
                    foreach (var attachment in document.Attachments)
                    {
                        var part = new ByteArrayContent(attachment.Bytes);
                        part.Headers.ContentType = MediaTypeHeaderValue.Parse(attachment.ContentType);
                        part.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "\"" + attachment.FileName + "\"" };
                        multipart.Add(part);
                    }
                    content = multipart;
                }
                response.ContentType = content.Headers.ContentType.ToString();
                await content.CopyToAsync(response.Body);
            });

            app.MapPut("/{collection}/{id}", async (string collection, string id, HttpRequest request, HttpResponse response) =>
            {
                if (!Collection(collection).TryGetValue(id, out var document))
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                var (data, attachments) = await ReadBody(request);
                Store(collection, document, data, attachments, document.Metadata.Schema);
                var updated = new JObject { ["UpdatedDocuments"] = new JArray(ToJson(document, request)) };
                response.Headers["Updated"] = JsonConvert.SerializeObject(updated, HeaderJson);
            });

            app.MapDelete("/{collection}/{id}", (string collection, string id) =>
                Collection(collection).TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
        }

        private ConcurrentDictionary<string, Document> Collection(string name)
        {
            return _collections.GetOrAdd(name, _ => new ConcurrentDictionary<string, Document>());
        }

        /// <summary>
        /// Sets the document's data, and its attachments when some were sent, and stamps its metadata.
        /// </summary>
        private Document Store(string collection, Document document, JToken data, List<Attachment> attachments, string schema)
        {
            document.Data = data;
            document.Attachments = attachments ?? document.Attachments;
            document.Metadata = new StorageMetadata
            {
                LastUpdate = DateTime.UtcNow,
                Schema = schema,
                AttachmentIds = document.Attachments.Select(attachment => attachment.Id).ToList()
            };
            Collection(collection)[document.Id] = document;
            return document;
        }

        /// <summary>
        /// A JSON body is the data (an array: the data of many documents); a multipart body is the
        /// data followed by one part per attachment.
        /// </summary>
        private static async Task<(JToken, List<Attachment>)> ReadBody(HttpRequest request)
        {
            var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            buffer.Position = 0;
            var content = new StreamContent(buffer);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            if (!content.IsMimeMultipartContent())
            {
                return (Parse(await content.ReadAsStringAsync()), null);
            }

            var parts = (await content.ReadAsMultipartAsync()).Contents;
            var attachments = new List<Attachment>();
            foreach (var part in parts.Skip(1))
            {
                attachments.Add(new Attachment
                {
                    Id = Guid.NewGuid().ToString(),
                    ContentType = part.Headers.ContentType.ToString(),
                    FileName = part.Headers.ContentDisposition.FileName.Trim('"'),
                    Bytes = await part.ReadAsByteArrayAsync()
                });
            }
            return (Parse(await parts[0].ReadAsStringAsync()), attachments);
        }

        private static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        /// <summary>
        /// The document as clients read it; the fields header keeps only the listed fields of its
        /// data's value store (__value), or of the data itself when it has none.
        /// </summary>
        private static JObject ToJson(Document document, HttpRequest request)
        {
            var data = document.Data.DeepClone();
            var fields = request?.Headers["fields"].FirstOrDefault()?.Split(',');
            if (fields != null && (data["__value"] ?? data) is JObject store)
            {
                foreach (var property in store.Properties().Where(property => !fields.Contains(property.Name)).ToList())
                {
                    property.Remove();
                }
            }
            return new JObject { ["Id"] = document.Id, ["Data"] = data, ["Metadata"] = JObject.FromObject(document.Metadata) };
        }

        /// <summary>
        /// Whether a document meets a query: { "a.b" : v }, { "a.b" : { $op : v } } or { $and : [ q, q ] }.
        /// </summary>
        private static bool Matches(JObject document, JToken query)
        {
            foreach (var clause in ((JObject)query).Properties())
            {
                if (clause.Name == "$and")
                {
                    if (!clause.Value.All(part => Matches(document, part)))
                    {
                        return false;
                    }
                    continue;
                }

                var actual = document.SelectToken(clause.Name);
                var conditions = clause.Value is JObject operators
                    ? operators.Properties().Select(condition => (condition.Name, condition.Value))
                    : new[] { ("$eq", clause.Value) };
                if (!conditions.All(condition => Holds(condition.Item1, actual, condition.Item2)))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Holds(string operation, JToken actual, JToken expected)
        {
            IComparable left = Comparable(actual), right = Comparable(expected);
            int? order = left != null && right != null && left.GetType() == right.GetType() ? left.CompareTo(right) : null;
            switch (operation)
            {
                case "$ne": return order != 0;
                case "$lt": return order < 0;
                case "$lte": return order <= 0;
                case "$gt": return order > 0;
                case "$gte": return order >= 0;
                default: return order == 0;
            }
        }

        /// <summary>
        /// Numbers compare as numbers, dates (also those written as text) as dates, then booleans and text.
        /// </summary>
        private static IComparable Comparable(JToken token)
        {
            switch (token?.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Date:
                    return token.Value<DateTime>().ToUniversalTime();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.String:
                    string text = token.Value<string>();
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                        ? date : text;
                default:
                    return null;
            }
        }
    }
}
