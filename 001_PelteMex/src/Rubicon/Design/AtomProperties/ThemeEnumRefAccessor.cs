/*
 * Generic accessor for theme enum references. Reads return the stored ThemeEnumRef's SetVal.
 * Writes convert the value to a nullable T and wrap it in a new ThemeEnumRef, replacing the
 * previous one.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class ThemeEnumRefAccessor<T> : BaseAtomPropertyAccessor where T : struct
{
    private readonly IRendererValueConverter _converter;

    public ThemeEnumRefAccessor ( IRendererValueConverter converter )
    {
        _converter = converter;
    }

    protected override object? GetAtomValue ( Atom.Atom atom, string propertyName )
    {
        var colorRef = ( ThemeEnumRef<T> ) base.GetAtomValue ( atom, propertyName );

        return colorRef.SetVal;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        var colorRef = new ThemeEnumRef<T> (
            _converter.ConvertTo<T?> ( value )
        );
        base.SetAtomValue ( atom, propertyName, colorRef );
    }
}
