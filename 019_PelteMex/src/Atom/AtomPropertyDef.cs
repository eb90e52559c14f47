/*
 * Holds a property name and its AtomPropertyType, both set once in the constructor and read-only
 * afterwards.
 */
namespace PelteMex.Atom;

public class AtomPropertyDef
{
    public string PropertyName { get; }
    public AtomPropertyType Type { get; }

    public AtomPropertyDef(string propertyName, AtomPropertyType type)
    {
        PropertyName = propertyName;
        Type = type;
    }
}
