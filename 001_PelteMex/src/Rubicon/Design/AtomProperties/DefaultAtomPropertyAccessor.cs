/*
 * Fallback accessor: the incoming value is converted by the renderer value converter to the
 * declared type of the target property before the base class stores it.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class DefaultAtomPropertyAccessor : BaseAtomPropertyAccessor
{
    private readonly IRendererValueConverter _converter;

    public DefaultAtomPropertyAccessor ( IRendererValueConverter converter )
    {
        _converter = converter;
    }

    protected override void SetAtomValue ( Atom.Atom atom, string propertyName, object? value )
    {
        var prop = GetPropertyInfo ( atom, propertyName );
        // The target type comes from reflection, so one accessor serves every property type the
        // converter handles.
        value = _converter.ConvertTo ( value!, prop.PropertyType );

        base.SetAtomValue ( atom, propertyName, value );
    }
}
