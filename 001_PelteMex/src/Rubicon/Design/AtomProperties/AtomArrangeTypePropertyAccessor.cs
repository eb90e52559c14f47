/*
 * Reads and writes atom properties by name through reflection for the property editor.
 * BaseAtomPropertyAccessor finds the PropertyInfo on the atom's runtime type, reads or writes it,
 * and wraps the value in an AtomPropertyValue. On reads it turns a Generic request into a specific
 * kind based on the property's CLR type. The six enum accessors override both directions. Writes
 * turn the incoming value into an enum member via its string form. Reads always attach a
 * GenericEnumValues with the enum's type name and value array, while keeping the caller's property
 * type unchanged.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.AseActionCommon;

namespace PelteMex.Rubicon.Design.AtomProperties
{
    /// <summary>
    /// Accessor for AtomArrangeType properties; the five classes after it repeat the same
    /// parse-and-list pattern for their own enum.
    /// </summary>
    public class AtomArrangeTypePropertyAccessor : BaseAtomPropertyAccessor
    {
        /// <summary>
        /// Enum.Parse takes the string form of Value, either a member name or a numeric string,
        /// matched case-sensitively. An unknown name throws ArgumentException, and a null Value
        /// throws before parsing. The parsed member is written by reflection, so the target
        /// property must accept an AtomArrangeType.
        /// </summary>
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomArrangeType), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the base version, the type argument is passed through unchanged. The choice list
        /// is built from info.PropertyType, so it lists the declared property's enum.
        /// </summary>
        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }
    
    /// <summary>
    /// Same parse-and-list pattern, for AtomGridInsertType.
    /// </summary>
    public class AtomGridInsertTypePropertyAccessor : BaseAtomPropertyAccessor
    {
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomGridInsertType), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues()
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }

    /// <summary>
    /// Same parse-and-list pattern, for AtomGridSnapType.
    /// </summary>
    public class AtomGridSnapTypePropertyAccessor : BaseAtomPropertyAccessor
    {
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomGridSnapType), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues()
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }

    /// <summary>
    /// Same parse-and-list pattern, for AtomImageWrap.
    /// </summary>
    public class AtomImageWrapPropertyAccessor : BaseAtomPropertyAccessor
    {
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomImageWrap), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues()
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }

    /// <summary>
    /// Same parse-and-list pattern, for AtomOptionVisibility.
    /// </summary>
    public class AtomOptionVisibilityPropertyAccessor : BaseAtomPropertyAccessor
    {
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomOptionVisibility), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues()
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }

    /// <summary>
    /// Same parse-and-list pattern, for AtomTargetScanType.
    /// </summary>
    public class AtomTargetScanTypePropertyAccessor : BaseAtomPropertyAccessor
    {
        public override Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, Enum.Parse(typeof(AtomTargetScanType), atomProperty.Value.ToString()));
            return Task.CompletedTask;
        }

        public override AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = new GenericEnumValues()
            {
                Name = info.PropertyType.Name,
                Values = ActionValueEnum.ToValueArray(info.PropertyType)
            };
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }
    }

    /// <summary>
    /// Sent as the enumValues of an AtomPropertyValue: the enum type's simple name, without
    /// namespace, and whatever ActionValueEnum.ToValueArray returns for that type.
    /// </summary>
    public class GenericEnumValues
    {
        public string Name { get; set; }
        public Array Values { get; set; }
    }

    /// <summary>
    /// Default accessor: writes pass the value through untouched and reads classify the type;
    /// derived accessors reuse the protected reflection helpers below.
    /// </summary>
    public abstract class BaseAtomPropertyAccessor : IAtomPropertyAccessor
    {
        /// <summary>
        /// No conversion happens here, so PropertyInfo.SetValue throws ArgumentException if Value
        /// isn't assignable to the property type, e.g. a string sent to an int property.
        /// </summary>
        public virtual Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            SetAtomValue(atom, atomProperty.Name, atomProperty.Value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a Generic request is refined. String, int, float, bool and enum properties map to
        /// their Generic* kinds, while any other type, such as double or a class, stays Generic.
        /// Non-Generic requests keep their type. Only the enum case fills enumValues; every other
        /// case sends null.
        /// </summary>
        public virtual AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            object enumValues = null;
            if (type == AtomPropertyType.Generic)
            {
                if (info.PropertyType != null)
                {
                    if (info.PropertyType == typeof(string))
                        type = AtomPropertyType.GenericText;
                    else if (info.PropertyType == typeof(int))
                        type = AtomPropertyType.GenericInteger;
                    else if (info.PropertyType == typeof(float))
                        type = AtomPropertyType.GenericFloat;
                    else if (info.PropertyType == typeof(bool))
                        type = AtomPropertyType.GenericBool;
                    else if (info.PropertyType.IsEnum)
                    {
                        type = AtomPropertyType.GenericEnum;
                        enumValues = new GenericEnumValues
                        {
                            Name = info.PropertyType.Name,
                            Values = ActionValueEnum.ToValueArray(info.PropertyType)
                        };
                    }
                }
            }
            // The value comes back boxed; for an enum property it is the enum member itself, not
            // its name.
            return new AtomPropertyValue(propertyName, GetAtomValue(atom, propertyName), type, enumValues);
        }

        /// <summary>
        /// Reading a property that has no public getter throws ArgumentException from GetValue.
        /// </summary>
        protected virtual object GetAtomValue(Atom.Atom atom, string propertyName)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            return info.GetValue(atom);
        }

        /// <summary>
        /// Writing a property with no public setter, or a value of the wrong type, throws
        /// ArgumentException from SetValue.
        /// </summary>
        protected virtual void SetAtomValue(Atom.Atom atom, string propertyName, object value)
        {
            PropertyInfo info = GetPropertyInfo(atom, propertyName);
            info.SetValue(atom, value);
        }

        /// <summary>
        /// Uses the runtime type, so properties declared only on a derived atom class are found.
        /// GetProperty matches public members by exact, case-sensitive name and throws
        /// AmbiguousMatchException if several match. A missing name becomes an
        /// InvalidOperationException naming the property and the atom type.
        /// </summary>
        protected PropertyInfo GetPropertyInfo(Atom.Atom atom, string propertyName)
        {
            PropertyInfo info = atom.GetType().GetProperty(propertyName);
            if (info == null)
                throw new InvalidOperationException(string.Format("Property {0} does not exist on {1}", propertyName, atom.GetType().Name));
            return info;
        }
    }
}
