/*
 * Asks the JavaScript "queryFileService" callback for a file using the given options and returns
 * its string reply as a task.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

public class QueryFileService : IQueryFileService
{
    public Task<string> QueryFile(QueryFileServiceOptions options)
    {
        return JsCallbackContext
            .RunAsyncCallback<string>("queryFileService", options)
            .ContinueWith(task => task.Result, TaskContinuationOptions.ExecuteSynchronously);
    }
}
