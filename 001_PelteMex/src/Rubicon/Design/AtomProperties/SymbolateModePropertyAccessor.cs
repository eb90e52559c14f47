/*
 * Edits SymbolMode properties. Writes parse the value's text into that enum. Reads return the
 * stored value alongside a GenericEnumValues made from the declared type's name and
 * ActionValueEnum.ToValueArray of that type.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class SymbolateModePropertyAccessor : BaseAtomPropertyAccessor
{
    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // Matching is case-sensitive; an unknown name throws ArgumentException, and a null value
        // fails at ToString.
        var enumValue = Enum.Parse ( typeof ( SymbolMode ), atomProperty.Value!.ToString()! );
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
