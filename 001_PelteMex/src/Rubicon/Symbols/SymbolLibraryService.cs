/*
 * Exposes symbol library data held by the shared language manager. The library list is filtered,
 * sorted, mapped into SymbolLibrary objects and deduplicated by name. The family list is returned
 * as the manager gives it. A reload of the library files can also be awaited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common.NetStandard.Diagnostics;

using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Symbols;

[RubiconObjectProxyableAttribute]
public class SymbolLibraryService
{
    public List<SymbolLibrary> GetSymbolLibraries()
    {
        var libraryList = LWDataManager.LanguageManager.GetLibraryList();
        // The entry named "None" is dropped. Sorting by DisplayName comes before Distinct, so when
        // two entries share a LibraryName the one with the earlier DisplayName is kept.
        return libraryList
            .Where(lib => lib.LibraryName != "None")
            .OrderBy(lib => lib.DisplayName)
            .Select(lib => new SymbolLibrary
                {
                    LibraryName = lib.LibraryName,
                    DisplayName = lib.DisplayName,
                    FamilyName = lib.FamilyName,
                    IsActive = lib.IsActive,
                    IsReadOnly = lib.IsReadOnly,
                    CompositeNameList = lib.CompositeNameList,
                    SymbolCount = lib.SymbolCount
                })
            .Distinct(new SymbolLibraryComparer())
            .ToList();
    }
    
    public List<string> GetLibraryFamilies()
    {
        return LWDataManager.LanguageManager.GetFamilyList();
    }

    public async Task RefreshSymbolLibraryFiles()
    {
        // NoProgress is passed, so nothing reports progress while the library files reload.
        await LWDataManager.LoadLibraryFiles(StartupProgress.NoProgress());
    }
}
