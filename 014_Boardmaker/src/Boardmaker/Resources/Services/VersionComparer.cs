/*
 * Decides whether extracted content matches the packaged archives by comparing a version file in
 * the destination folder with the packaged version resource. The packaged text is cached after its
 * first successful read and shared by IsUpToDate and Save. Each operation catches its own errors.
 * A failed compare reports not up to date, while failed deletes and saves are only logged, so
 * version bookkeeping never interrupts extraction.
 */
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;

namespace Boardmaker.Resources.Services;

internal sealed class VersionComparer
{
    private readonly NamedResource _versionFile;
    private readonly string _versionFilePath;
    private readonly ILogger _logger;
    private readonly IResourceProvider _resources;

    private string? _resourceVersionInfo;

    public VersionComparer(NamedResource versionFile, string destinationPath, IResourceProvider resourceProvider,
        ILogger logger)
    {
        _versionFile = versionFile;
        _logger = logger;
        _resources = resourceProvider;
        _versionFilePath = Path.Combine(destinationPath, _versionFile.FileName);
    }

    internal async Task<bool> IsUpToDate()
    {
        try
        {
            // Checked before the packaged resource is read, so a fresh destination needs no
            // resource read at all.
            if (!File.Exists(_versionFilePath))
                return false;

            _resourceVersionInfo ??= await ReadResourceVersion().ConfigureAwait(false);

            var actualVersion = await File.ReadAllTextAsync(_versionFilePath).ConfigureAwait(false);
            // The match is an exact ordinal one, so any difference, even a trailing newline or
            // different line endings, counts as outdated.
            return actualVersion.Equals(_resourceVersionInfo, StringComparison.Ordinal);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to compare versions.");
            return false;
        }
    }

    internal void TryDeleteVersionFile()
    {
        try
        {
            if (File.Exists(_versionFilePath))
                File.Delete(_versionFilePath);
        }
        catch (Exception exception)
        {
            // The version file should still be regenerated from the current resources after extraction.
            _logger.LogWarning(exception, "Failed to delete version file before extraction.");
        }
    }

    internal async Task Save()
    {
        try
        {
            _resourceVersionInfo ??= await ReadResourceVersion().ConfigureAwait(false);

            await using FileStream writeStream = File.Create(_versionFilePath);
            // Writes one byte per char, keeping only the low 8 bits of each. For ASCII version
            // text, this gives back exactly what IsUpToDate later reads with
            // File.ReadAllTextAsync.
            await writeStream.WriteAsync(
                _resourceVersionInfo
                    .Aggregate(Enumerable.Empty<byte>(), (bytes, c) => bytes.Append((byte)c))
                    .ToArray()
            ).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to save version file.");
        }
    }
    
    private async Task<string> ReadResourceVersion()
    {
        using var resourceStream = await _resources.GetResource(_versionFile).ConfigureAwait(false);
        using var reader = new StreamReader(resourceStream);
        return await reader.ReadToEndAsync().ConfigureAwait(false);
    }
}
