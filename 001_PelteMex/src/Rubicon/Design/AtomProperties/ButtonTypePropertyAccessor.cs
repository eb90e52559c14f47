/*
 * Edits ButtonTypeForPicker properties. Writes parse the incoming value's text into that enum.
 * Reads return the current value together with a GenericEnumValues built from the property's
 * declared type, carrying its type name and ActionValueEnum.ToValueArray's values for a picker.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class ButtonTypePropertyAccessor : BaseAtomPropertyAccessor
{
    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // Enum.Parse is case-sensitive here and throws on a name it doesn't know; a null value
        // fails before it.
        var value = Enum.Parse ( typeof ( ButtonTypeForPicker ), atomProperty.Value!.ToString()! );
        SetAtomValue ( atom, atomProperty.Name, value );
        return Task.CompletedTask;
    }

    public override AtomPropertyValue GetPropertyValue ( Atom.Atom atom, string propertyName, AtomPropertyType type )
    {
        var prop = GetPropertyInfo ( atom, propertyName );
        var enumValues = PelteMex.AseActionCommon.ActionValueEnum.ToValueArray ( prop.PropertyType );
        var ev = ( object ) new GenericEnumValues { Name = prop.PropertyType.Name, Values = enumValues };

        return new AtomPropertyValue ( propertyName, GetAtomValue ( atom, propertyName ), type, ev );
    }
}
