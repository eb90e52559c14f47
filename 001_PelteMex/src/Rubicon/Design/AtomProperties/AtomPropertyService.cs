/*
 * Reads and writes atom properties by finding atoms by id and passing each property to an accessor
 * picked by its AtomPropertyType. The default accessor is used when the index has none for that
 * type. Reads return null for an unknown id. Writes resolve every id before touching any atom.
 */
using Autofac.Features.Indexed;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class AtomPropertyService : IAtomPropertyService
{
    private readonly IAtomLookup _atomLookup;
    private readonly IAtomPropertyAccessor _defaultAccessor;
    private readonly IIndex<AtomPropertyType, IAtomPropertyAccessor> _accessors;

    public AtomPropertyService (
        IAtomLookup atomLookup,
        IAtomPropertyAccessor defaultAccessor,
        IIndex<AtomPropertyType, IAtomPropertyAccessor> accessors
        )
    {
        _atomLookup = atomLookup;
        _defaultAccessor = defaultAccessor;
        _accessors = accessors;
    }

    public AtomValues? GetAtomPropertyValues ( string atomId )
    {
        var atom = _atomLookup.FindAtomById ( atomId );
        // An unknown id yields null, not an exception.
        if ( atom == null )
        {
            return null;
        }

        var atomType = atom.GetType();
        // Enumerated properties that have no public property of the same name on the atom's
        // runtime type are dropped from the result.
        var props = atom.GetPropertyEnumerator()
            .Where ( p => atomType.GetProperty ( p.PropertyName ) != null )
            .ToList();

        return new AtomValues
        {
            AtomId = atom.UniqueId,
            Type = atom.GetType().Name,
            FriendlyObjectName = atom.FriendlyObjectName,
            PropertyValues = props.Select ( p =>
                    GetAccessor ( p.Type ).GetPropertyValue ( atom, p.PropertyName, p.Type ) )
                .ToList()
        };
    }

    public async Task<List<Atom.Atom>> SetAtomPropertyValues ( AtomValueChanges[] values )
    {
        // Two-phase: resolve ALL atoms first, then apply ALL changes.
        var atomChanges = values.Select ( v =>
        {
            var atom = _atomLookup.FindAtomById ( v.AtomId );
            if ( atom == null )
            {
                // This throw happens inside ToList, before the loop below applies any change, so
                // one bad id leaves every atom unchanged.
                throw new InvalidOperationException ( $"Atom Id does not exist ${v.AtomId}" );
            }

            return new { Atom = atom, ValueChange = v };
        } ).ToList();

        foreach ( var atomChange in atomChanges )
        {
            var atom = atomChange.Atom;

            foreach ( var change in atomChange.ValueChange.Changes )
            {
                // Changes are awaited one at a time in input order. If one throws, earlier changes
                // stay applied and later ones are skipped.
                await GetAccessor ( change.Type ).SetPropertyValue ( atom, change );
            }
        }

        // One atom per input entry, in input order; a repeated id appears once per entry.
        return atomChanges.Select ( a => a.Atom ).ToList();
    }

    private IAtomPropertyAccessor GetAccessor ( AtomPropertyType type )
    {
        return _accessors.TryGetValue ( type, out var accessor ) ? accessor : _defaultAccessor;
    }
}
