/*
 * Checks that extracting archives into a shared-data root happens once per packaged version. A
 * repeat run with the same version keeps a user's edits, while a new version extracts again yet
 * leaves other user files in place. A fake resource provider serves the version text and one small
 * zip per archive, and a recording sink keeps every progress value. Each test gets its own
 * temporary root, deleted on dispose.
 */
using System.IO.Compression;
using Boardmaker.Resources;
using Boardmaker.Resources.Services;
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging.Abstractions;

namespace Program.Tests.Resources;

public sealed class ArchivesManagerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("archives").FullName;
    private readonly Package _package = new();

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task ExtractsOnce_AgainOnANewVersion_KeepingUserTemplates()
    {
        var manager = new ArchivesManager(_package, NullLogger<ArchivesManager>.Instance, includeAuthoringArchives: true);
        var progress = new Progress();
        var symbols = Path.Combine(_root, SharedDataFolder.Symbols, "Symbols.txt");
        var userTemplate = Path.Combine(_root, SharedDataFolder.Templates, "mine.txt");

        await manager.ExtractArchives(_root, progress);
        Assert.Equal("Symbols.arh", File.ReadAllText(symbols));
        Assert.Equal(1.0, progress.Values.Max());

        File.WriteAllText(symbols, "edited");
        File.WriteAllText(userTemplate, "mine");
        await manager.ExtractArchives(_root, progress);
        Assert.Equal("edited", File.ReadAllText(symbols));

        // A new version text makes the third run extract again and overwrite the edit, while
        // mine.txt, which no archive contains, survives.
        _package.Version = "2";
        await manager.ExtractArchives(_root, progress);
        Assert.Equal("Symbols.arh", File.ReadAllText(symbols));
        Assert.True(File.Exists(userTemplate));
    }

    /// <summary>
    /// The packaged files: the version file, and each archive holding one file that names it.
    /// </summary>
    private sealed class Package : IResourceProvider
    {
        public string Version { get; set; } = "1";

        public Task<bool> DoesResourceExists(NamedResource resource) => Task.FromResult(true);

        /// <summary>
        /// Each archive becomes a zip with one entry: its file name with a .txt extension, holding
        /// the archive's name. Symbols.arh thus yields Symbols.txt reading Symbols.arh.
        /// </summary>
        public Task<Stream> GetResource(NamedResource resource)
        {
            var stream = new MemoryStream();
            if (resource == ResourceRegistry.VersionFile)
            {
                using var writer = new StreamWriter(stream, leaveOpen: true);
                writer.Write(Version);
            }
            else
            {
                using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
                using var entry = new StreamWriter(zip.CreateEntry(Path.ChangeExtension(resource.FileName, ".txt")).Open());
                entry.Write(resource.FileName);
            }
            // The writer and the zip are disposed at the end of their blocks, which flushes and
            // finishes the data before the stream is rewound for the reader.
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }
    }

    private sealed class Progress : IProgress<double>
    {
        public List<double> Values { get; } = [];

        public void Report(double value)
        {
            // Locked in case reports arrive from more than one thread.
            lock (Values) Values.Add(value);
        }
    }
}
