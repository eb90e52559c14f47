/*
 * Extracts archives under a destination root asynchronously, reporting progress as double values.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Common.NetStandard.Resources {
  public interface IArchivesManager {
    public Task ExtractArchives(string destinationRoot, IProgress<double> progress);
  }
}
