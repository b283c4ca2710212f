using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Storage.Local;
using Debugger = System.Diagnostics.Debugger;

namespace Telerik.TestStudio.Shared.Storage.Local
{
    /// <summary>
    /// Utility class for basic file operations
    /// </summary>
    public class FileReaderWriterSync : IFileReaderWriterSync
    {
        /// <summary>
        /// Retry base; shifting left by 2 multiplies it by 4, giving 40 attempts.
        /// </summary>
        private readonly int _maxRetryTime = 10;

        /// <summary>
        /// Reads a file from the file system
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>The contents of the file as a string</returns>
        public async Task<string> ReadFileAsync(string path)
        {
            // 40 attempts with a 250 ms pause after each failure, so about 10 seconds before
            // giving up.
            int maxRetries = _maxRetryTime << 2;

            for (int retry = 0; retry < maxRetries; ++retry)
            {
                try
                {
                    // Open the stream in read mode and leave the file open for more reads
                    using (FileStream fs = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            // Read asynchronously to the end of the file.
                            return await sr.ReadToEndAsync();
                        }
                    }
                }
                catch (IOException ex)
                {
                    if (retry == 0)
                    {
                        // Logs only the first failure, so a locked file does not flood the
                        // debugger output with 40 traces.
                        Debugger.Log(1, "Telerik.TestStudio.Shared.FileReaderWriterSync", ex.StackTrace);
                    }
                }

                await Task.Delay(250);
            }

            // An empty string means every retry failed, which callers cannot tell apart from an
            // empty file.
            return string.Empty;
        }

        /// <summary>
        /// Writes a file to the file system
        /// </summary>
        /// <param name="path">The path to save the file to</param>
        /// <param name="contents">The contents of the file</param>
        /// <returns>A task which resolves in a bool, when false indicates a failure to write the file (some operations may take a long time, so a task of booleans is used to prevent deadlocks in UI threads).</returns>
        public async Task<bool> WriteFileAsync(string path, string contents)
        {
            // Same budget as reading: 40 attempts, about 10 seconds in all.
            int maxRetries = _maxRetryTime << 2;

            for (int retry = 0; retry < maxRetries; ++retry)
            {
                try
                {
                    // Get directory from file path
                    var directory = GetDirectoryName(path);

                    // Check if directory exists
                    if (!DirectoryExists(directory))
                    {
                        // Creating the folder first lets writes go to a path whose directories do
                        // not exist yet.
                        CreateDirectory(directory);
                    }

                    // Create filestream from path (file will be created if does not exist)
                    using (var fs = System.IO.File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Decorate with stream writer
                        using (var sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            // Write contents and await for completition of the task (we need to be able to know a result from the caller of this method)
                            await sw.WriteAsync(contents);
                        }
                    }

                    // Return true if no errors were raised
                    return true;
                }
                catch (IOException ex)
                {
                    if (retry == 0)
                    {
                        Debugger.Log(1, "Telerik.TestStudio.Shared.FileReaderWriterSync", ex.StackTrace);
                    }
                }

                await Task.Delay(250);
            }

            // False after all retries failed with IOException; other exceptions are not caught and
            // reach the caller.
            return false;
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filename">The file to check.</param>
        /// <returns>true if the caller has the required permissions and path contains the name of an existing file; otherwise, false. This method also returns false if path is null, an invalid path, or a zero-length string. If the caller does not have sufficient permissions to read the specified file, no exception is thrown and the method returns false regardless of the existence of path.</returns>
        public bool FileExists(string filename)
        {
            return System.IO.File.Exists(filename);
        }

        /// <summary>
        /// Determines whether the specified path refers to an existing directory on the disk.
        /// </summary>
        /// <param name="directory">The path to test.</param>
        /// <returns>true if path refers to an existing directory; false if the directory does not exist or an error occurs when trying to determine if the specified directory exists.</returns>
        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(directory);
        }

        /// <summary>
        /// Creates all directories specified by the path in the parameter.
        /// </summary>
        /// <param name="directory">The directory path to create.</param>
        /// <returns>Whether or not the method was successful in creating the directories</returns>
        public bool CreateDirectory(string directory)
        {
            // Directory.CreateDirectory returns an info object or throws, so this never returns
            // false.
            return Directory.CreateDirectory(directory) != null;
        }

        /// <summary>
        /// Returns the file path delimited directories on disk that are immediately under the current directory
        /// </summary>
        /// <param name="directory">The directory path to check</param>
        /// <returns>An array of file paths for the directories</returns>
        public string[] GetDirectories(string directory)
        {
            // Reparse points such as junctions are skipped so listing cannot follow links out of
            // the tree or loop.
            var di = new DirectoryInfo(directory);
            // Don't search if an error occurs retrieve the info or if the directory is invalid
            if (!di.Exists || (di.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                return new string[0];

            // Go through the directories, but accept only those that have a certain file in them already.
            return di.GetDirectories()
                     .Where(tdi => (tdi.Attributes & FileAttributes.ReparsePoint) == 0)
                     .Select(tdi => tdi.FullName).ToArray();
        }

        /// <summary>
        /// Returns all files for the given directory
        /// </summary>
        /// <param name="directory">The file path of the given directory</param>
        /// <returns>An array of file paths for all files in the directory</returns>
        public string[] GetFiles(string directory)
        {
            return Directory.GetFiles(directory);
        }

        /// <summary>
        /// Returns the files for a given directory with a given filter
        /// </summary>
        /// <param name="directory">The file path of the given directory</param>
        /// <param name="filter">A file name filter with no path</param>
        /// <returns>An array of file paths for files in the directory that have the specific filter</returns>
        public string[] GetFiles(string directory, string filter)
        {
            return Directory.GetFiles(directory, filter);
        }

        /// <summary>
        /// Combines a set of directory paths 
        /// </summary>
        /// <param name="parts">Paths with invalid path characters will throw exceptions.</param>
        /// <returns>The combined paths. If one of the specified paths is a zero-length string, this method returns the other path. 
        /// If path2 contains an absolute path, this method returns path2.</returns>
        public string PathCombine(params string[] parts)
        {
            // A later absolute part discards the earlier parts, so an absolute id would escape the
            // collection folder.
            return Path.Combine(parts);
        }

        /// <summary>
        /// Returns the file name without an extension
        /// </summary>
        /// <param name="fullFilePath">The full path of a file name (relative or absolute)</param>
        /// <returns>The string of the file name with no file extension</returns>
        public string GetFileNameWithoutExtension(string fullFilePath)
        {
            return Path.GetFileNameWithoutExtension(fullFilePath);
        }

        /// <summary>
        /// Determines the name of the final node contained within a path.
        /// </summary>
        /// <param name="fullPath">The path from which to obtain the name of the final path node.</param>
        /// <returns>
        /// Returns a <see cref="String"/> containing the name of the final node in <paramref name="fullPath"/>.
        /// If path is a file path, the method returns the file name. 
        /// If path is a directory path, the method returns an empty string or the directory name. 
        /// If the final node is a root directory, the method returns an empty string or the root directory.
        /// </returns>
        public string GetFolderName(string fullPath)
        {
            var directory = new DirectoryInfo(fullPath);

            // The constructor either returns an instance or throws, so the fallback to empty is
            // never reached.
            return directory?.Name ?? string.Empty;
        }

        /// <summary>
        /// Deletes a directory and all its files
        /// </summary>
        /// <param name="path">The path of the directory that should be deleted</param>
        /// <returns>True if the operation was successful. False otherwise.</returns>
        public bool Delete(string path)
        {
            try
            {
                // Check if it is a directory and delete the whole directory. Otherwise simply delete the file.
                FileInfo fi = new FileInfo(path);
                // Reading Attributes on a missing path throws, which the catch turns into a false
                // result.
                if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // Recursive delete removes the folder together with everything inside it.
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                Debugger.Log(1, "Telerik.TestStudio.Shared.FileReaderWriterSync", ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Returns the absolute path for a specified path
        /// </summary>
        /// <param name="path">The file or directory for which absolute path information is to be obtained.</param>
        /// <returns>A string containing the fully qualified location of path, such as "C:\MyFile.txt".</returns>
        public string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Returns a names for a temporary directory
        /// </summary>
        /// <returns>A string containing the name of the temporary file.</returns>
        public string GetTempPath()
        {
            var tempPath = Path.GetTempPath();
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        /// <summary>
        /// Returns a names for a temporary file name
        /// </summary>
        /// <returns>A string containing the name of the temporary file.</returns>
        public string GetTempFileName()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// Returns a random, unique file name or directory name.
        /// </summary>
        /// <returns>A string that contains a random file name that can be used for temporary folders or files.</returns>
        public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }

        /// <summary>
        /// Retrieves a file or directory's parent directory information 
        /// </summary>
        /// <param name="path">The full path of the file</param>
        /// <returns>A string containing directory information for path, or null if path denotes a root directory or is null. Returns System.String.Empty if path does not contain directory information.</returns>
        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Returns a random name.
        /// </summary>
        /// <returns>A string containing the name of the temporary directory.</returns>
        public string GetTempDirectory()
        {
            try
            {
                // Try to find a random directory name to use
                for (int i = 0; i < 10; i++)
                {
                    // A new GUID name is used per attempt; ten collisions in a row end with null.
                    var path = Path.Combine(GetTempPath(), Guid.NewGuid().ToString());

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                        return path;
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(1, "Telerik.TestStudio.Shared.FileReaderWriterSync", ex.StackTrace);
            }
            // Null when no free name was found or creating the folder failed.
            return null;
        }

        /// <summary>
        /// Opens the provided file
        /// </summary>
        /// <param name="path">The path for the file</param>
        /// <returns>Open file stream for reading</returns>
        public FileStream OpenRead(string path)
        {
            // ReadWrite sharing lets other writers keep the file open while it is read.
            return System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Saves a file into a stream
        /// </summary>
        /// <param name="filename">The filename to save</param>
        /// <returns>The stream containing the file data</returns>
        public Task<Stream> SaveFileToStreamAsync(string filename)
        {
            if(FileExists(filename))
            {
                MemoryStream ms = new MemoryStream();

                using (var file = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    file.CopyTo(ms);
                    // Rewinds so callers read from the start instead of the end left by CopyTo.
                    ms.Seek(0, SeekOrigin.Begin); //rewind

                    return Task.FromResult((Stream)ms);
                }
            }

            return Task.FromResult<Stream>(null);
        }

        /// <summary>
        /// Saves a stream to file
        /// </summary>
        /// <param name="filename">The full filename to save to</param>
        /// <param name="stream">The stream</param>
        /// <returns>Task for the save process completed</returns>
        public async Task<bool> SaveStreamToFileAsync(string filename, Stream stream)
        {
            // Get directory from file path
            var directory = GetDirectoryName(filename);

            // Check if directory exists
            if (!DirectoryExists(directory))
            {
                CreateDirectory(directory);
            }

            using (Stream fileStream = System.IO.File.Open(filename, FileMode.Create))
            {
                // The source stream must be seekable; the rewind makes the copy start at byte zero
                // whatever was read before.
                stream.Seek(0, SeekOrigin.Begin); //rewind requeired
                await stream.CopyToAsync(fileStream);
            }

            return true;
        }

        /// <summary>
        /// Wraps a file object for transporting information about a file over networks
        /// </summary>
        /// <param name="path">Path of the local file</param>
        /// <returns>A wrapper object with metadata about the file</returns>
        public IFileMetadata GetFileInfo(string path)
        {
            try
            {
                return new FileMetadata(new FileInfo(path));
            }
            catch (Exception ex)
            {
                Debugger.Log(1, "Telerik.TestStudio.Shared.FileReaderWriterSync", ex.StackTrace);
                // Failures still return a wrapper whose LastWriteTimeUtc is null, so callers never
                // receive null.
                return new FileMetadata(null);
            }
        }
    }
}
