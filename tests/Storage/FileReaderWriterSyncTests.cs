/*
 * Exercises FileReaderWriterSync inside a temporary directory that the constructor creates for
 * each test and Dispose deletes. The tests cover writing, reading, listing and deleting files,
 * directory listing in the presence of a symbolic link, and copying streams to files and back.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Telerik.TestStudio.Shared.Storage.Local;
using Xunit;

namespace Tests.Storage
{
    public class FileReaderWriterSyncTests : IDisposable
    {
        private readonly FileReaderWriterSync _files = new FileReaderWriterSync();
        private readonly string _root;

        public FileReaderWriterSyncTests()
        {
            _root = _files.GetTempDirectory();
        }

        public void Dispose() => _files.Delete(_root);

        [Fact]
        public async Task FilesAreWrittenReadListedAndDeleted()
        {
            string file = _files.PathCombine(_root, "suite", "login.json");
            // The suite folder does not exist yet, and writing creates it along the way and
            // reports success.
            Assert.True(await _files.WriteFileAsync(file, "{ \"Name\": \"login\" }"));
            Assert.Equal("{ \"Name\": \"login\" }", await _files.ReadFileAsync(file));
            await _files.WriteFileAsync(_files.PathCombine(_root, "suite", "notes.txt"), "notes");

            string suite = _files.GetDirectoryName(file);
            Assert.Equal("suite", _files.GetFolderName(suite));
            Assert.Equal("login", _files.GetFileNameWithoutExtension(file));
            // The pattern keeps only the json file; without a pattern both files are listed.
            Assert.Equal(new[] { file }, _files.GetFiles(suite, "*.json"));
            Assert.Equal(2, _files.GetFiles(suite).Length);
            Assert.True(_files.FileExists(file));
            Assert.NotNull(_files.GetFileInfo(file).LastWriteTimeUtc);

            // Deleting removes the directory together with its files and returns true. A second
            // delete of the directory, now gone, returns false.
            Assert.True(_files.Delete(suite));
            Assert.False(_files.DirectoryExists(suite));
            Assert.False(_files.Delete(suite));
        }

        [Fact]
        public void DirectoriesLeaveOutSymbolicLinks()
        {
            string real = _files.PathCombine(_root, "real");
            _files.CreateDirectory(real);
            // The link points at real, yet only real is listed, and listing a missing directory
            // gives an empty result rather than an error.
            Directory.CreateSymbolicLink(_files.PathCombine(_root, "link"), real);

            Assert.Equal(new[] { real }, _files.GetDirectories(_root));
            Assert.Empty(_files.GetDirectories(_files.PathCombine(_root, "missing")));
        }

        [Fact]
        public async Task StreamsGoToFilesAndBack()
        {
            string file = _files.PathCombine(_root, "attachments", "shot.png");
            var source = new MemoryStream(Encoding.UTF8.GetBytes("image bytes"));
            // The source is left partway in, yet all eleven bytes come back, so the whole content
            // is saved no matter where the stream is positioned.
            source.Position = 5;

            Assert.True(await _files.SaveStreamToFileAsync(file, source));
            using (var stream = await _files.SaveFileToStreamAsync(file))
            {
                Assert.Equal("image bytes", new StreamReader(stream).ReadToEnd());
            }
            using (var opened = _files.OpenRead(file))
            {
                Assert.Equal(11, opened.Length);
            }

            string missing = _files.PathCombine(_root, "missing.png");
            // A missing file gives a null stream, and its info reports file time zero as the last
            // write.
            Assert.Null(await _files.SaveFileToStreamAsync(missing));
            Assert.Equal(DateTime.FromFileTimeUtc(0), _files.GetFileInfo(missing).LastWriteTimeUtc);
        }
    }
}
