/*
 * Edits HorizontalAlign properties. Writes parse the incoming value's text into that enum. Reads
 * pair the stored value with a GenericEnumValues holding the declared type's name and
 * ActionValueEnum.ToValueArray's values for that type.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class HorizontalAlignPropertyAccessor : BaseAtomPropertyAccessor
{
    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // Names are matched case-sensitively; an unknown one throws, and a null value fails at
        // ToString.
        var enumValue = Enum.Parse ( typeof ( HorizontalAlign ), atomProperty.Value!.ToString()! );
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
