/*
 * Serves resources from the MAUI app package, so a missing asset fails with a
 * FileNotFoundException that names the path.
 */
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace Boardmaker.Resources.Services;

internal sealed class MauiAssetResourceProvider(ILogger<MauiAssetResourceProvider> logger) : IResourceProvider
{
    public async Task<bool> DoesResourceExists(NamedResource resource)
        => await FileSystem.AppPackageFileExistsAsync(resource.ResourcePath).ConfigureAwait(false);

    public async Task<Stream> GetResource(NamedResource resource)
    {
        // The extra existence lookup turns a missing asset into an error that carries the resource
        // path.
        if (!await DoesResourceExists(resource).ConfigureAwait(false))
        {
            throw new FileNotFoundException("Resource not found: " + resource.ResourcePath);
        }

        logger.LogDebug("Loading archive resource '{ResourcePath}' from packaged MAUI assets.", resource.ResourcePath);
        // The callers shown here dispose the returned stream with using.
        return await FileSystem.OpenAppPackageFileAsync(resource.ResourcePath).ConfigureAwait(false);
    }
}
