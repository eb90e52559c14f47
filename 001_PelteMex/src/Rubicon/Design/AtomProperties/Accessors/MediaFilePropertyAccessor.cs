/*
 * Stores a media file property on an atom, keeping the incoming value only when it is a string
 * that names a known media cache record or an existing file on disk.
 */
using PelteMex.Atom;
using PelteMex.Core;
using System.IO;

namespace PelteMex.Rubicon.Design.AtomProperties.Accessors;

/// <summary>
/// Saves a file reference while also creating an
/// embed link for it.
/// </summary>
class MediaFilePropertyAccessor : BaseAtomPropertyAccessor
{
    private readonly ProjectSys.MpsMediaCacheManager _mediaCacheManager;

    public MediaFilePropertyAccessor (
        ProjectSys.MpsMediaCacheManager mediaCacheManager
        )
    {
        _mediaCacheManager = mediaCacheManager;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        string? uriString = null;

        if ( value is string strVal )
        {
            // A known cache reference name is stored as given, and an existing file path becomes
            // an embedded link from the cache manager. Anything else, including null and
            // non-strings, stores null.
            if ( _mediaCacheManager.GetRecordByRefName ( strVal, out string? _ ) is not null )
            {
                uriString = strVal;
            }
            else if ( File.Exists ( strVal ) )
            {
                uriString = _mediaCacheManager.CreateEmbeddedLink ( strVal );
            }
        }

        base.SetAtomValue ( atom, propertyName, uriString );
    }
}
