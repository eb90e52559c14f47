/*
 * Abstracts file-system work: MD5 hashing in plain and Try forms, setting modification times,
 * creating directories, deleting paths.
 */
using System;

namespace Common.NetStandard.Storage {
  public interface IFileOperations {
    string CalculateMD5(string filePath);
    string TryCalculateMD5(string filePath);
    bool TrySetLastModified(string filePath, DateTime modified);
    void EnsureDirectoryCreated(string directoryPath);
    void Delete(string path);
  }
}
