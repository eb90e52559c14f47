/*
 * Asks the JavaScript "queryPageService" callback to pick a page and returns its result. The
 * request carries the id of the page to exclude.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Mobile.Services;

public class QueryPageService : IQueryPageService
{
    private readonly ILogger<QueryPageService> _logger;

    public QueryPageService(ILogger<QueryPageService> logger)
    {
        _logger = logger;
    }

    private class QueryPageArgs
    {
        public int ExcludePageId { get; set; }
    }

    public async Task<QueryPageResult> QueryPage(int excludePageId)
    {
        var callbackArgs = new QueryPageArgs { ExcludePageId = excludePageId };
        var result = await JsCallbackContext.RunAsyncCallback<QueryPageResult>("queryPageService", callbackArgs)
            .ConfigureAwait(false);
        // A null reply from the callback becomes a Failed result, so callers never receive null.
        result ??= new QueryPageResult { Result = QueryResult.Failed };

        return result;
    }
}
