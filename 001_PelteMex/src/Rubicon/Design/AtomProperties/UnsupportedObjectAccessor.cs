/*
 * Used for unsupported property types: reads always report the literal text "Unsupported" with no
 * extra values, and writes change nothing.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class UnsupportedObjectAccessor : IAtomPropertyAccessor
{
    public Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        return Task.CompletedTask;
    }

    public AtomPropertyValue GetPropertyValue ( Atom.Atom atom, string propertyName, AtomPropertyType type )
    {
        return new AtomPropertyValue ( propertyName, "Unsupported", type, null );
    }
}
