/*
 * Maps theme color references to plain colors. Reads unwrap the stored ThemeColorRef to its
 * CurVal. Writes convert the value to Color and store a new ThemeColorRef, replacing the previous
 * reference object.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class ThemeColorRefAccessor : BaseAtomPropertyAccessor
{
    private readonly IRendererValueConverter _converter;

    public ThemeColorRefAccessor ( IRendererValueConverter converter )
    {
        _converter = converter;
    }

    protected override object GetAtomValue ( Atom.Atom atom, string propertyName )
    {
        var colorRef = ( ThemeColorRef ) base.GetAtomValue ( atom, propertyName );

        // CurVal is returned here, whereas the int, enum and string accessors return SetVal.
        return colorRef.CurVal;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        var colorRef = new ThemeColorRef (
            _converter.ConvertTo<Color> ( value )
        );
        base.SetAtomValue ( atom, propertyName, colorRef );
    }
}
