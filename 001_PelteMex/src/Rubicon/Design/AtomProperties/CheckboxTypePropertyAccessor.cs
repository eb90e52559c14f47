/*
 * Edits CheckboxType properties. Writes turn the incoming value's text into the enum. Reads return
 * the stored value plus a GenericEnumValues made from the property's declared type name and its
 * ActionValueEnum.ToValueArray result.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class CheckboxTypePropertyAccessor : BaseAtomPropertyAccessor
{
    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // The parse is case-sensitive; an unknown name throws ArgumentException and a null value
        // fails earlier.
        var enumValue = Enum.Parse ( typeof ( CheckboxType ), atomProperty.Value!.ToString()! );
        SetAtomValue ( atom, atomProperty.Name, enumValue );
        return Task.CompletedTask;
    }

    public override AtomPropertyValue GetPropertyValue ( Atom.Atom atom, string propertyName, AtomPropertyType type )
    {
        var prop = GetPropertyInfo ( atom, propertyName );
        object ev = new GenericEnumValues
        {
            Name = prop.PropertyType.Name,
            Values = PelteMex.AseActionCommon.ActionValueEnum.ToValueArray ( prop.PropertyType )
        };
        return new AtomPropertyValue ( propertyName, GetAtomValue ( atom, propertyName ), type, ev );
    }
}
