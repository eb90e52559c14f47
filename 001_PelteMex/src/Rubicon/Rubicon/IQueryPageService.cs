/*
 * Asks for a page asynchronously, passing a page id to exclude.
 */
using PelteMex.AppManager;

namespace PelteMex.Rubicon.Rubicon;

public interface IQueryPageService
{
    Task<QueryPageResult> QueryPage(int excludePageId);
}
