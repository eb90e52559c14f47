/*
 * Sets symbol properties from raw text and reads them back as an identifier. A write resolves the
 * text through SymbolDownloadService, giving it a placeholder embed link made with the media cache
 * and a predicate that accepts any non-null reference. A null value clears the property. A read
 * returns the stored SymbolReference's Identifier, or null when none is set.
 */
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Infrastructure;
using ProjectSys;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class SymbolPropertyAccessor : BaseAtomPropertyAccessor
{
    private readonly SymbolDownloadService _downloader;
    private readonly MpsMediaCacheManager _cacheManager;

    public SymbolPropertyAccessor (
        SymbolDownloadService downloader,
        MpsMediaCacheManager cacheManager
        )
    {
        _downloader = downloader;
        _cacheManager = cacheManager;
    }

    public override async Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // Every set call is written to the console, null values included.
        Console.WriteLine ( $"Setting symbol property on atom {atom.UniqueId}: {atomProperty.Value?.ToString() ?? "null"}" );

        if ( atomProperty.Value != null )
        {
            var raw = atomProperty.Value.ToString()!;

            // A fresh placeholder link is created for each non-null write and handed to
            // ResolveReference.
            var placeholderLink = _downloader.CreatePlaceholderEmbed ( _cacheManager );

            var symRef = await _downloader.ResolveReference ( symRef => symRef != null, raw, placeholderLink );

            SetAtomValue ( atom, atomProperty.Name, symRef );
        }
        else
        {
            SetAtomValue ( atom, atomProperty.Name, null );
        }
    }

    public override AtomPropertyValue GetPropertyValue ( Atom.Atom atom, string propertyName, AtomPropertyType type )
    {
        // An unset property casts to null, so the identifier below is null too.
        var symbol = ( SymbolReference ) GetAtomValue ( atom, propertyName );
        var ev = symbol?.Identifier;

        return new AtomPropertyValue ( propertyName, ev, type, null );
    }
}
