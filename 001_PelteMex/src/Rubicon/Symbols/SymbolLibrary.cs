/*
 * Describes one symbol library and defines equality between libraries by LibraryName alone, so a
 * sequence of libraries can be deduplicated by name whatever their other fields hold.
 */
using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Symbols;

public class SymbolLibrary
{
    public string LibraryName { get; set; }
    public string DisplayName { get; set; }
    public string FamilyName { get; set; }
    public List<string> CompositeNameList { get; set; }
    public bool IsActive { get; set; }
    public bool IsReadOnly { get; set; }
    public int SymbolCount { get; set; }
}

internal class SymbolLibraryComparer(): IEqualityComparer<SymbolLibrary>
{
    public bool Equals(SymbolLibrary x, SymbolLibrary y)
    {
        // If either argument is null the result is false, so under this comparer two nulls are not
        // equal to each other.
        if(x is null || y is null)
            return false;

        return x.LibraryName == y.LibraryName;
    }

    public int GetHashCode(SymbolLibrary library)
    {
        if(library is null)
            return 0;

        // A null LibraryName hashes to 0, which agrees with Equals treating two null names as
        // equal.
        return library.LibraryName?.GetHashCode() ?? 0;
    }
}
