/*
 * Takes a symbol downloader by injection and runs symbol searches on text with a media cache
 * manager.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Infrastructure;
using ProjectSys;

namespace PelteMex.Rubicon.Rubicon;

public interface IQuerySymbolService
{
    void InjectServices(SymbolDownloadService downloader);

    Task<QuerySymbolResult> QuerySymbol(string searchText, MpsMediaCacheManager cacheManager);
}
