/*
 * Runs CloudStorageRepository against a storage service that is started before each test and
 * disposed after it. Each repository gets a new session on that service's address, the collection
 * "Tests" and schema "1", plus optional serializer settings and a field list. The tests cover
 * adding and reading by id, attachments kept with a document, listing with filters turned into
 * queries, narrowing to chosen fields, update and delete, and what happens when nothing answers at
 * the session address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs.Services;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Storage;
using Telerik.TestStudio.Shared.Storage.Cloud;
using Xunit;

namespace Tests.Storage
{
    public class CloudStorageRepositoryTests : IAsyncLifetime
    {
        /// <summary>
        /// Started in InitializeAsync and disposed in DisposeAsync, so each test has its own
        /// running service and its own connection count.
        /// </summary>
        private readonly StorageServiceStandIn _storage = new StorageServiceStandIn();

        public Task InitializeAsync() => _storage.StartAsync();

        public async Task DisposeAsync() => await _storage.DisposeAsync();

        /// <summary>
        /// settings supplies serializer settings through a delegate. fields limits which data
        /// values reads return, as the narrowing check below shows.
        /// </summary>
        private CloudStorageRepository<StorageDocument<T>, T> Repository<T>(JsonSerializerSettingsDelegate settings = null, List<string> fields = null)
            where T : class, IDataTransport
        {
            return new CloudStorageRepository<StorageDocument<T>, T>(new CloudStorageSession(_storage.Uri), "Tests", "1", fields, settings);
        }

        private static StorageDocument<ProjectNameTransport> Project(string name)
        {
            var values = new Dictionary<string, string> { ["Name"] = name };
            // The project keeps its Name in __value and gets a new Data.Id, so the filters below
            // can tell the projects apart.
            return new StorageDocument<ProjectNameTransport> { Data = new ProjectNameTransport { Id = Guid.NewGuid(), __value = values } };
        }

        [Fact]
        public async Task AddedDocumentIsReadBackById()
        {
            var repository = Repository<LightTestTransport>();
            var login = Documents.New("login");
            DateTime before = DateTime.UtcNow;
            // Add fills in the storage id, schema and last-update time on the very document it is
            // given.
            await repository.Add(login);

            // Documents.New made the id equal to the data id, so a different value shows that Add
            // replaced it. A failed add leaves it unchanged, as the last test checks.
            Assert.NotEqual(login.Data.Id.ToString(), login.Id);
            Assert.Equal("1", ((StorageMetadata)login.Metadata).Schema);
            // LastUpdate is overwritten during Add, replacing the fixed time set by Documents.New.
            Assert.InRange(login.Metadata.LastUpdate, before, DateTime.UtcNow);

            var read = await repository.GetById(login.Id);
            Assert.Equal(login.Data.Id, read.Data.Id);
            Assert.Equal("login", read.Data.Property("Name"));
            Assert.Equal(login.Metadata.LastUpdate, read.Metadata.LastUpdate);
            // The add and the read together open only one connection to the service.
            Assert.Equal(1, _storage.Connections);
        }

        [Fact]
        public async Task AttachmentsGoWithTheDocument()
        {
            var repository = Repository<LightTestTransport>();
            var shot = Documents.New("shot");
            // No content type is set on the attachment. It comes back as application/octet-stream
            // with its bytes intact, and one attachment id is recorded in the metadata.
            shot.Attachments = new List<IBinaryStorageDocument>
            {
                new CloudBinaryStorageDocument { Filename = "shot.png", StreamData = new MemoryStream(Encoding.UTF8.GetBytes("image")) }
            };
            await repository.Add(shot);

            var read = await repository.GetById(shot.Id);
            Assert.Equal("shot", read.Data.Property("Name"));
            var attachment = Assert.Single(read.Attachments);
            Assert.Equal("shot.png", attachment.Filename);
            Assert.Equal("application/octet-stream", attachment.ContentType);
            Assert.Equal("image", new StreamReader(attachment.StreamData).ReadToEnd());
            Assert.Single(((StorageMetadata)read.Metadata).AttachmentIds);
        }

        [Fact]
        public async Task DocumentsAreListedFilteredAndNarrowedToTheirFields()
        {
            var repository = Repository<LightTestTransport>();
            var tests = new[] { Documents.New("login"), Documents.New("search"), Documents.New("logout") };
            // The extra Steps value lets the narrowed read further down show which values are
            // dropped.
            tests[0].Data.__value["Steps"] = "12";
            await repository.Add(tests);

            var all = await repository.All();
            Assert.Equal(3, all.Count());
            Assert.Equal("12", all.Single(test => test.Data.Id == tests[0].Data.Id).Data.Property("Steps"));

            Guid id = tests[1].Data.Id;
            DateTime old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal("search", Assert.Single(await repository.All(test => test.Data.Id == id)).Data.Property("Name"));
            // The fixed old time lies before every document's last update, so > keeps the two
            // other documents and < in the next query matches none.
            Assert.Equal(2, (await repository.All(test => test.Data.Id != id && test.Metadata.LastUpdate > old)).Count());
            Assert.Empty(await repository.All(test => test.Data.Id == id && test.Metadata.LastUpdate < old));
            Assert.Equal(id, (await repository.GetSingle(test => test.Data.Id == id)).Data.Id);

            // The same kind of query through a repository given serializer settings must still
            // find the document.
            var injected = Repository<LightTestTransport>(() => new JsonSerializerSettings());
            Assert.Equal(id, Assert.Single(await injected.All(test => test.Data.Id == id)).Data.Id);

            // MinimalFields keeps Name but not Steps, which reads back as an empty string.
            var narrowed = await Repository<LightTestTransport>(fields: LightTestTransport.MinimalFields.ToList()).All();
            var login = narrowed.Single(test => test.Data.Id == tests[0].Data.Id);
            Assert.Equal("login", login.Data.Property("Name"));
            Assert.Equal("", login.Data.Property("Steps"));
        }

        [Fact]
        public async Task NamedValuesAreQueriedWithAndWithoutMemberInjection()
        {
            // Names with quotes and a backslash check that escaping holds up on the way to the
            // service and back.
            await Repository<ProjectNameTransport>().Add(new[] { Project("Shop"), Project("Blog \"draft\""), Project(@"C:\Tests") });
            string name = "Blog \"draft\"", path = @"C:\Tests";

            Assert.Equal(name, Assert.Single(await Repository<ProjectNameTransport>().All(project => project.Data.Name == name)).Data.Name);
            Assert.Equal(path, Assert.Single(await Repository<ProjectNameTransport>().All(project => project.Data.Name == path)).Data.Name);
            var injected = Repository<ProjectNameTransport>(() => new JsonSerializerSettings());
            Assert.Equal("Shop", (await injected.GetSingle(project => project.Data.Name == "Shop")).Data.Name);
            // When nothing matches, GetSingle returns null instead of throwing.
            Assert.Null(await injected.GetSingle(project => project.Data.Name == "Mail"));
        }

        [Fact]
        public async Task DocumentsAreUpdatedAndDeleted()
        {
            var repository = Repository<LightTestTransport>();
            var login = Documents.New("login");
            var search = Documents.New("search");
            await repository.Add(login);
            await repository.Add(search);
            DateTime added = login.Metadata.LastUpdate;

            login.Data.__value["Name"] = "sign in";
            // Update moves LastUpdate past the time the document was added.
            await repository.Update(login);
            Assert.True(login.Metadata.LastUpdate > added);
            search.Data.__value["Name"] = "find";
            await repository.Update(new[] { search });
            // Both update overloads, single and array, store the new names.
            Assert.Equal(new[] { "find", "sign in" }, (await repository.All()).Select(test => test.Data.Property("Name")).OrderBy(name => name));

            await repository.Delete(login);
            // Delete marks the metadata as deleted. The document then drops out of GetById and
            // All, and updating it afterwards fails with an HTTP error.
            Assert.True(login.Metadata.Deleted);
            Assert.Null(await repository.GetById(login.Id));
            Assert.Equal(search.Id, Assert.Single(await repository.All()).Id);
            await Assert.ThrowsAsync<HttpRequestException>(() => repository.Update(login));
        }

        [Fact]
        public async Task NothingListeningGivesEmptyReadsAndFailedWrites()
        {
            // The session points at an address that gives no answer, so reads come back empty or
            // null while writes throw HttpRequestException.
            var repository = new CloudStorageRepository<StorageDocument<LightTestTransport>, LightTestTransport>(
                new CloudStorageSession(Tests.Communication.Layers.Unanswered()), "Tests", "1");

            Assert.Empty(await repository.All());
            Assert.Null(await repository.GetById("any"));
            var login = Documents.New("login");
            await Assert.ThrowsAsync<HttpRequestException>(() => repository.Add(login));
            // The failed add leaves the document id as it was.
            Assert.Equal(login.Data.Id.ToString(), login.Id);
            await Assert.ThrowsAsync<HttpRequestException>(() => repository.Add(new[] { login }));
        }
    }
}
