/*
 * Puts file-system access behind an interface, so local storage can read and write text files,
 * walk folders, build and split paths, get temporary names, and move data between files and
 * streams. Reading and writing contents is asynchronous, while checks, listings and path work
 * return at once.
 */
using System.IO;
using System.Threading.Tasks;

namespace Telerik.TestStudio.Interfaces.Storage.Local
{
    /// <summary>
    /// Basic file operations for local storage.
    /// </summary>
    public interface IFileReaderWriterSync
    {
        Task<string> ReadFileAsync(string path);
        Task<bool> WriteFileAsync(string path, string contents);
        bool FileExists(string filename);
        bool DirectoryExists(string directory);
        bool CreateDirectory(string directory);
        string[] GetDirectories(string directory);
        string[] GetFiles(string directory);
        string[] GetFiles(string directory, string filter);
        string PathCombine(params string[] parts);
        string GetFileNameWithoutExtension(string fullFilePath);
        string GetFolderName(string fullPath);
        bool Delete(string path);
        string GetFullPath(string path);
        string GetTempPath();
        string GetTempFileName();
        string GetRandomFileName();
        string GetDirectoryName(string path);
        string GetTempDirectory();
        FileStream OpenRead(string path);
        Task<Stream> SaveFileToStreamAsync(string filename);
        Task<bool> SaveStreamToFileAsync(string filename, Stream stream);
        IFileMetadata GetFileInfo(string path);
    }
}
