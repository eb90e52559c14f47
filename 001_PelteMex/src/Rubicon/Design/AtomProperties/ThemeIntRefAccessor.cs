/*
 * Maps theme integer references to plain ints. Reads return SetVal. Writes convert the value to
 * int and build a new ThemeIntRef.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class ThemeIntRefAccessor : BaseAtomPropertyAccessor
{
    private readonly IRendererValueConverter _converter;

    public ThemeIntRefAccessor ( IRendererValueConverter converter )
    {
        _converter = converter;
    }

    protected override object GetAtomValue ( Atom.Atom atom, string propertyName )
    {
        var colorRef = ( ThemeIntRef ) base.GetAtomValue ( atom, propertyName );

        return colorRef.SetVal;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        var intValue = _converter.ConvertTo<int> ( value );
        // The same converted int fills both constructor arguments; for example, 12 gives
        // ThemeIntRef(12, 12).
        var colorRef = new ThemeIntRef ( intValue, intValue );
        base.SetAtomValue ( atom, propertyName, colorRef );
    }
}
