/*
 * Translates font properties between the AtomFont form used on the property side and the FontDescr
 * form stored on the atom. Writes convert the incoming value to AtomFont and cast it to FontDescr.
 * Reads build an AtomFont from the stored name, point size and style.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class FontTypePropertyAccessor : BaseAtomPropertyAccessor
{
    private readonly IRendererValueConverter _converter;

    public FontTypePropertyAccessor ( IRendererValueConverter converter )
    {
        _converter = converter;
    }

    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // The cast goes through a conversion from AtomFont to FontDescr.
        var fontDescr = ( FontDescr ) _converter.ConvertTo<AtomFont> ( atomProperty.Value! );
        SetAtomValue ( atom, atomProperty.Name, fontDescr );
        return Task.CompletedTask;
    }

    public override AtomPropertyValue GetPropertyValue ( Atom.Atom atom, string propertyName, AtomPropertyType type )
    {
        // The property must hold a FontDescr; its Name, PtSize and Style are read directly.
        var value = ( FontDescr ) GetAtomValue ( atom, propertyName );
        return new AtomPropertyValue ( propertyName, new AtomFont ( value.Name, value.PtSize, value.Style
        ), type, null );
    }
}
