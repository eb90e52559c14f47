/*
 * Edits MovableObjectType properties. Writes parse the value's text into that enum. Reads return
 * the stored value with a GenericEnumValues listing the declared type's name and the values that
 * ActionValueEnum.ToValueArray produces.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Design.AtomProperties;

public class DragTypePropertyAccessor : BaseAtomPropertyAccessor
{
    public override Task SetPropertyValue ( Atom.Atom atom, AtomPropertyValue atomProperty )
    {
        // Unknown names throw ArgumentException because the parse is case-sensitive; a null value
        // fails at ToString.
        var enumValue = Enum.Parse ( typeof ( MovableObjectType ), atomProperty.Value!.ToString()! );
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
