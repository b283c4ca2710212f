/*
 * Runs LocalStorageRepository over real files in a temporary directory, once with a flat path
 * builder and once with a nested one. Both builders put the collection in a Tests folder under the
 * root but lay out files differently: flat puts <id>.json directly in it, while nested puts
 * <id>.tstest inside a folder named after the id. The second test writes a bare transport file and
 * reads it through a given serializer service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Storage.Local;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Storage;
using Telerik.TestStudio.Shared.Storage.Local;
using Xunit;

namespace Tests.Storage
{
    public class LocalStorageRepositoryTests : IDisposable
    {
        private readonly FileReaderWriterSync _files = new FileReaderWriterSync();
        private readonly string _root;

        public LocalStorageRepositoryTests()
        {
            _root = _files.GetTempDirectory();
        }

        public void Dispose() => _files.Delete(_root);

        private class FlatTests : LocalSimplePathBuilder
        {
            public FlatTests(IFileReaderWriterSync files, string root) : base(files, root) { }
            /// <summary>
            /// The {0} is filled with the root, giving root/Tests as the collection folder, and the
            /// file name takes the id.
            /// </summary>
            protected override string CollectionPathFormat => "{0}" + Path.DirectorySeparatorChar + "Tests";
            protected override string FilenameFormat => "{0}.json";
        }

        /// <summary>
        /// The complex builder nests each document in a folder of its own, as the expected path
        /// below shows.
        /// </summary>
        private class NestedTests : LocalComplexPathBuilder
        {
            public NestedTests(IFileReaderWriterSync files, string root) : base(files, root) { }
            protected override string CollectionPathFormat => "{0}" + Path.DirectorySeparatorChar + "Tests";
            protected override string FilenameFormat => "{0}.tstest";
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task DocumentsAreAddedReadUpdatedAndDeleted(bool nested)
        {
            IStoragePathBuilder paths = nested ? new NestedTests(_files, _root) : new FlatTests(_files, _root);
            var repository = new LocalStorageRepository<StorageDocument<LightTestTransport>, LightTestTransport>(_files, paths);
            Assert.Empty(await repository.All());

            var login = Documents.New("login");
            await repository.Add(login);
            // The array overload adds the two documents with priority 2 that the filter count
            // below relies on.
            await repository.Add(new[] { Documents.New("search", "2"), Documents.New("logout", "2") });

            // For an id X, the flat builder gives root/Tests/X.json and the nested one gives
            // root/Tests/X/X.tstest.
            string file = Path.Combine(_root, "Tests", nested ? Path.Combine(login.Id, login.Id + ".tstest") : login.Id + ".json");
            Assert.True(File.Exists(file));
            var read = await repository.GetById(login.Id);
            Assert.Equal(login.Id, read.Id);
            Assert.Equal("login", read.Data.Property("Name"));
            Assert.Equal(login.Metadata.LastUpdate, read.Metadata.LastUpdate);

            Assert.Equal(3, (await repository.All()).Count());
            // Filters here can call Property on the data; only the two documents added with
            // priority 2 match.
            Assert.Equal(2, (await repository.All(doc => doc.Data.Property("Priority") == "2")).Count());
            Assert.Equal("search", (await repository.GetSingle(doc => doc.Data.Property("Name") == "search")).Data.Property("Name"));

            login.Data.__value["Name"] = "sign in";
            await repository.Update(login);
            // Updating again through the array overload keeps the same stored name.
            await repository.Update(new[] { login });
            Assert.Equal("sign in", (await repository.GetById(login.Id)).Data.Property("Name"));

            await repository.Delete(login);
            // Delete removes the file itself, not just the entry.
            Assert.False(File.Exists(file));
            Assert.Null(await repository.GetById(login.Id));
            Assert.Equal(2, (await repository.All()).Count());
        }

        [Fact]
        public async Task SerializerReadsAFileHoldingABareTransport()
        {
            var paths = new FlatTests(_files, _root);
            var repository = new LocalStorageRepository<StorageDocument<LightTestTransport>, LightTestTransport>(
                _files, paths, () => new JsonSerializerService());
            var test = Documents.New("bare").Data;
            // The file holds only the serialized transport, with no document id or metadata around
            // it, at the path the builder gives for the data id.
            await _files.WriteFileAsync(paths.GetItemPath(test.Id.ToString()), JsonConvert.SerializeObject(test));

            // Read through the JsonSerializerService, it still gives a document whose Data has the
            // stored id and name.
            var read = await repository.GetById(test.Id.ToString());
            Assert.Equal(test.Id, read.Data.Id);
            Assert.Equal("bare", read.Data.Property("Name"));
        }
    }
}
