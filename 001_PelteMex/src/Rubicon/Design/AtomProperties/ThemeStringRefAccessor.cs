/*
 * Maps theme string references to plain strings. Reads return SetVal. Writes wrap the value in a
 * new ThemeStringRef.
 */
using PelteMex.Themes;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class ThemeStringRefAccessor : BaseAtomPropertyAccessor
{
    protected override object GetAtomValue ( Atom.Atom atom, string propertyName )
    {
        var colorRef = ( ThemeStringRef ) base.GetAtomValue ( atom, propertyName );

        return colorRef.SetVal;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        // A non-string value throws InvalidCastException here; null passes the cast.
        var colorRef = new ThemeStringRef ( ( string ) value! );
        base.SetAtomValue ( atom, propertyName, colorRef );
    }
}
