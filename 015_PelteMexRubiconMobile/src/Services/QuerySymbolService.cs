/*
 * Looks up a symbol by search text through the JavaScript "querySymbolService" callback. It then
 * resolves the returned symbol id to a SymbolReference through a SymbolDownloadService. The
 * downloader must be supplied through InjectServices first; until then every query returns null. A
 * resolution failure is logged and replaced by an image-unavailable placeholder.
 */
using PelteMex.AppManager;
using PelteMex.LWData;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using ProjectSys;

namespace PelteMex.Rubicon.Mobile.Services;

public class QuerySymbolService : IQuerySymbolService
{
    private readonly ILogger<QuerySymbolService> _logger;
    private SymbolDownloadService? _downloader;

    public QuerySymbolService(ILogger<QuerySymbolService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// This dependency is set after construction, and QuerySymbol checks it on every call.
    /// </summary>
    public void InjectServices(SymbolDownloadService downloader)
    {
        _downloader = downloader;
    }

    private class QuerySymbolArgs
    {
        public string SearchText { get; set; }
    }

    private class RawQueryResult
    {
        public QueryResult Result { get; set; }
        public string? SymbolId { get; set; }
    }

    public async Task<QuerySymbolResult?> QuerySymbol(string searchText, MpsMediaCacheManager cacheManager)
    {
        if (_downloader == null)
            return null;

        var callbackArgs = new QuerySymbolArgs { SearchText = searchText };
        var result = await JsCallbackContext.RunAsyncCallback<RawQueryResult>("querySymbolService", callbackArgs)
            .ConfigureAwait(false);

        // A null reply yields Failed with no symbol reference, and no download is tried.
        if (result == null)
        {
            return new QuerySymbolResult { Result = QueryResult.Failed };
        }

        ITempEmbeddingLink tempEmbed = _downloader.CreatePlaceholderEmbed(cacheManager);
        SymbolReference? symbolRef = null;

        try
        {
            // The predicate accepts any non-null reference. The query's own Result is reported
            // unchanged, whatever resolution gives.
            symbolRef = await _downloader.ResolveReference(
                (symRef) => symRef != null,
                result.SymbolId,
                tempEmbed)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to resolve symbol image for query '{SearchText}' (symbolId: {SymbolId})",
                searchText, result.SymbolId);
            // Any exception here yields a placeholder instead of propagating, so the caller still
            // gets the query result.
            symbolRef = SymbolDownloadService.CreateImageUnavailablePlaceholder(cacheManager);
        }

        return new QuerySymbolResult
        {
            Result = result.Result,
            SymbolRef = symbolRef
        };
    }
}
