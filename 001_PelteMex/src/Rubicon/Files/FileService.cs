/*
 * Exposes local file and directory operations as instance methods, mostly thin pass-throughs to
 * System.IO, with deletion and MD5 hashing handed to the injected IFileOperations. Error handling
 * differs per method: WriteText logs and rethrows, ReadText and HasUtf8ByteOrderMark log and
 * return a fallback, Rename wraps any failure in ArgumentException, and GetFileDetails turns
 * failures into a not-exists record. Detail lookups that include an MD5 hash run on the thread
 * pool via Task.Run, while the others complete synchronously. Calls share no state beyond the
 * injected dependencies and the static byte order mark table.
 */
using Common.NetStandard.Storage;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Files
{
    [RubiconObjectProxyable]
    public class FileService
    {
        private readonly IFileOperations _fileOperations;

        private readonly ILogger<FileService> _logger;

        public FileService(IFileOperations fileOperations, ILogger<FileService> logger)
        {
            _fileOperations = fileOperations;
            _logger = logger;
        }

        public string[] GetSubdirectories(string filePath)
            => Directory.GetDirectories(filePath);
        
        /// <summary>
        /// Returns the file's raw bytes; no Base64 encoding is done here.
        /// </summary>
        public byte[] GetBase64(string filePath)
            => File.ReadAllBytes(filePath);

        public string[] GetFiles(string filePath)
            => Directory
                .GetFiles(filePath);

        public string[] GetFilesRecursive(string filePath, string searchPattern = "*.*")
            => Directory.GetFiles(filePath, searchPattern, SearchOption.AllDirectories);

        public void CreateDirectory(string filePath)
            => Directory.CreateDirectory(filePath);

        public long GetFileSizeBytes(string filePath)
            => new FileInfo(filePath).Length;

        public bool DoesFileExist(string filePath)
            => File.Exists(filePath);
        
        public bool DoesDirectoryExist(string folderPath)
            => Directory.Exists(folderPath);

        /// <summary>
        /// Runs synchronously and overwrites an existing destination; because the method is not
        /// async, a copy failure throws to the caller instead of faulting the returned task.
        /// </summary>
        public Task CopyFile(string src, string dest)
        {
            File.Copy(src, dest, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// File.Create truncates any existing file, so the new bytes fully replace the old content.
        /// </summary>
        public virtual async Task WriteFile(string fileName, byte[] fileData)
        {
            await using var destStream = File.Create(fileName);
            _logger.LogDebug("Creating file {FileName}", fileName);
            await destStream.WriteAsync(fileData);
        }

        public void HideFile(string filePath)
            => File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.Hidden);
        
        /// <summary>
        /// Errors are logged and rethrown, so a failed write faults the returned task.
        /// </summary>
        public async Task WriteText(string fileName, string fileData)
        {
            try
            {
                // OpenOrCreate keeps existing content rather than truncating it, which is why the
                // length is trimmed after writing.
                await using var destStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                // UTF8Encoding(false) writes no byte order mark, so the file holds only the text's
                // bytes.
                await using var writer = new StreamWriter(destStream, new System.Text.UTF8Encoding(false));
                await writer.WriteAsync(fileData);
                // Flushing first makes Position count every encoded byte before it is used as the
                // new length.
                await writer.FlushAsync();
                // Cuts off leftover old bytes: if the file held 10 bytes and the new text encodes
                // to 4, Position is 4 and the length drops from 10 to 4.
                destStream.SetLength(destStream.Position);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,$"{nameof(WriteText)} error");
                throw;
            }
        }

        public bool HasUtf8ByteOrderMark(string fileName)
        {
            try
            {
                using var sourceStream = File.OpenRead(fileName);
                // A file shorter than the three-byte mark cannot start with it.
                if (sourceStream.Length < Utf8ByteOrderMark.Length)
                {
                    return false;
                }

                for (var i = 0; i < Utf8ByteOrderMark.Length; i++)
                {
                    // ReadByte returns -1 at end of stream, which never equals a mark byte.
                    if (sourceStream.ReadByte() != Utf8ByteOrderMark[i])
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(HasUtf8ByteOrderMark)} error");
                // Any failure, including a missing file, is reported as no mark.
                return false;
            }
        }

        public async Task<string> ReadText(string fileName)
        {
            try
            {
                using var sourceStream = File.OpenRead(fileName);
                // StreamReader detects and skips a leading byte order mark by default, so the
                // returned text does not include it.
                using var reader = new StreamReader(sourceStream, System.Text.Encoding.UTF8);
                return await reader.ReadToEndAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,$"{nameof(ReadText)} error");
                // An empty result cannot be told apart from an empty file.
                return string.Empty;
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public FileStream ReadFile(string fileName)
        {
            var sourceStream = File.OpenRead(fileName);
            return sourceStream;
        }

        public DateTime GetLastModifiedDate(string filePath)
            => new FileInfo(filePath).LastWriteTimeUtc;

        public void DeleteFile(string filePath)
            => _fileOperations.Delete(filePath);

        public void DeleteFolder(string folderPath)
        {
            try
            {
                // Deletes recursively; only a missing folder is ignored, and other errors still
                // propagate.
                Directory.Delete(folderPath, true);
            }
            catch (DirectoryNotFoundException)
            {
                //folder doesn't exist, if we are deleting, no need to throw an error
            }
        }

        public void Rename(string localPath, string newLocalPath)
        {
            try
            {
                // A path is checked as a file first, then as a directory.
                if (File.Exists(localPath))
                {
                    File.Move(localPath, newLocalPath);
                }
                else if (Directory.Exists(localPath))
                {
                    Directory.Move(localPath, newLocalPath);
                }
                else
                {
                    // Thrown inside the try, so the catch below logs it and replaces it with the
                    // combined message.
                    throw new ArgumentException("The Path provided is invalid.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "There was an error renaming file/folder.localPath = {LocalPath}, newLocalPath = {NewLocalPath}, Exception => {Message}", localPath, newLocalPath, ex.Message);
                // The original exception is kept only as message text; it is not attached as the
                // inner exception.
                throw new ArgumentException
                    ($"There was an error renaming file/folder.localPath = {localPath}, newLocalPath = {newLocalPath}, Exception => {ex.Message}");
            }
        }

        public void SetLastModifiedDate(string filePath, DateTime lastModifiedDate)
            => File.SetLastWriteTimeUtc(filePath, lastModifiedDate);
        
        public Task<string> GetMd5Hash(string filePath)
            => Task.Run(() => _fileOperations.CalculateMD5(filePath));
        
        /// <summary>
        /// With includeMd5 the lookup is moved to the thread pool; without it the details are built
        /// synchronously and wrapped in a completed task.
        /// </summary>
        public Task<FileDetails> GetFileInfo(string filePath, bool includeMd5)
            => includeMd5
                ? Task.Run(() => GetFileDetails(filePath, true))
                : Task.FromResult(GetFileDetails(filePath, false));

        /// <summary>
        /// Paths are processed one after another in input order, and each yields its own record, so
        /// the result array has the same length as the input.
        /// </summary>
        public Task<FileDetails[]> GetFileInfos(string[] filePaths, bool includeMd5)
            => includeMd5
                ? Task.Run(() => filePaths.Select(p => GetFileDetails(p, true)).ToArray())
                : Task.FromResult(filePaths.Select(p => GetFileDetails(p, false)).ToArray());
        
        private FileDetails GetFileDetails(string filePath, bool includeMd5)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                // A missing file yields a record with no timestamp or hash.
                if (!fileInfo.Exists)
                {
                    return new FileDetails
                    {
                        Path = filePath,
                        Exists = false
                    };
                }

                return new FileDetails
                {
                    Path = filePath,
                    Exists = true,
                    LastModified = fileInfo.LastWriteTimeUtc,
                    Md5 = includeMd5
                        ? _fileOperations.TryCalculateMD5(filePath)
                        : null
                };
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and reported as Exists = false, so an unreadable
                // file looks the same as a missing one.
                _logger.LogWarning(ex, "GetFileInfo failed for {FilePath}", filePath);
                return new FileDetails
                {
                    Path = filePath,
                    Exists = false
                };
            }
        }

        /// <summary>
        /// The three bytes of the UTF-8 byte order mark, compared in order by HasUtf8ByteOrderMark.
        /// </summary>
        private static readonly byte[] Utf8ByteOrderMark = [0xEF, 0xBB, 0xBF];
    }
}
