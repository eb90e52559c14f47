using System;
using System.Runtime.CompilerServices;

using System.Xml;
using System.Xml.XPath;

using PelteMex.AseCore.Ast;

using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
// -------------------------------------------------------------------
[ActionAttr(null, "", ActionCategory.ScreenObjects)]
public class AseType
{
    /// <summary>
    /// False by default; subclasses override it to be handled as values.
    /// </summary>
    public virtual bool IsValueType
    {
        get { return false; }
    }
    
    // virtual conversion methods
    protected virtual bool DoCanConvertToType(Type destType)
    {
        return false;
    }

    protected virtual object DoConvertToType(Type destType)
    {
        return null;
    }

    // leave these alone - this is the intended call - AseType derived classes call this
    // method to let the virtuals run for conversion
    public static bool CanConvertToType(object srcObj, Type srcType, bool srcIsThis, Type destType)
    {
        // this is a hack, but we have to make sure nulls convert according to what they're trying to
        // convert to, and the only way to do that is through dest type
        if (srcObj == null)
        {
            // we'll allow the single case where we're converting to a string
            if (destType == typeof(string) || destType == typeof(AseListVar) || destType == typeof(AseTableVar) || destType == typeof(object))
            {
                return true;
            }

            return false;
        }

        if (destType == typeof(object))
        {
            // we can convert everything to an object
            return true;
        }

        // Exact type, subclass and by-ref element matches are passed through unchanged.
        if (srcType == destType)
        {
            return true;
        }
        if (srcType.IsSubclassOf(destType))
        {
            return true;
        }
        if (destType.IsByRef && srcType == destType.GetElementType())
        {
            return true;
        }

        // anything and everything can be converted to a string
        if (destType == typeof(string))
        {
            return true;
        }

        // we can convert ints -> floats/doubles; floats->doubles/ints; and doubles->floats/ints
        if ( (srcType == typeof(int) && destType == typeof(double))
             || (srcType == typeof(int) && (destType == typeof(float) || destType == typeof(int) || destType == typeof(bool)))
           )
        {
            return true;
        }

        if ( (srcType == typeof(float) && destType == typeof(double))
             || (srcType == typeof(float) && (destType == typeof(float) || destType == typeof(int) || destType == typeof(bool)))
           )
        {
            return true;
        }

        if (srcType == typeof(double))
        {
            if (destType == typeof(float) || destType == typeof(int) || destType == typeof(bool))
            {
                return true;
            }
        }

        // Strings construct colors, sizes, positions and enum values, but never when the string is
        // the call's target.
        if (!srcIsThis && srcType == typeof(string))
        {
            if (destType == typeof(AseColor) || destType == typeof(AseSize) || destType == typeof(AsePosition) || destType.IsSubclassOf(typeof(Enum)))
            {
                return true;
            }
        }

        // Script object types decide their own conversions through the virtual hooks.
        if (srcType.IsSubclassOf(typeof(AseType)))
        {
            // ok - let the other guy handle it (we pop him out to stop C# from getting confused on the following statement)
            return ((AseType)srcObj).DoCanConvertToType(destType);
        }

        return false;
    }

    public static object ConvertToType(object srcObj, Type srcType, bool srcIsThis, Type destType)
    {
        // this is a hack, but we have to make sure nulls convert according to what they're trying to
        // convert to, and the only way to do that is through dest type
        if (srcObj == null)
        {
            return null;
        }

        if (destType == typeof(object))
        {
            return srcObj;
        }

        // Checked before the identity test, so every non-null value, strings included, goes
        // through ToString.
        if (destType == typeof(string))
        {
            return srcObj.ToString();
        }

        if (srcType == destType)
        {
            return srcObj;
        }
        if (srcType.IsSubclassOf(destType))
        {
            return srcObj;
        }

        if (destType.IsByRef && srcType == destType.GetElementType())
        {
            return srcObj;
        }

        if (srcType == typeof(int))
        {
            if (destType == typeof(float))
            {
                // Convert.ToInt32 rounds to nearest, with halves going to the even number, so 2.5
                // gives 2 and 3.5 gives 4; out-of-range values throw, which Execute turns into a
                // null result.
                return Convert.ToSingle(srcObj);
            }
            if (destType == typeof(int))
            {
                return Convert.ToInt32(srcObj);
            }
            if (destType == typeof(double))
            {
                return Convert.ToDouble(srcObj);
            }
            if (destType == typeof(bool))
            {
                return Convert.ToBoolean(srcObj);
            }
        }
        if (srcType == typeof(float))
        {
            if (destType == typeof(float))
            {
                return Convert.ToSingle(srcObj);
            }
            if (destType == typeof(int))
            {
                return Convert.ToInt32(srcObj);
            }
            if (destType == typeof(double))
            {
                return Convert.ToDouble(srcObj);
            }
            if (destType == typeof(bool))
            {
                return Convert.ToBoolean(srcObj);
            }
        }
        if (srcType == typeof(double))
        {
            if (destType == typeof(float))
            {
                return Convert.ToSingle(srcObj);
            }
            if (destType == typeof(int))
            {
                return Convert.ToInt32(srcObj);
            }
            if (destType == typeof(bool))
            {
                return Convert.ToBoolean(srcObj);
            }
        }

        if (!srcIsThis && srcType == typeof(string))
        {
            // this is a "constructor wrapper", converting a string into an object

            if (destType.IsSubclassOf(typeof(Enum)))
            {
                try
                {
                    // Case-insensitive; an unknown name gives null.
                    return Enum.Parse(destType, (string)srcObj, true);
                }
                catch
                {
                    return null;
                }
            }

            if (destType == typeof(AseColor))
            {
                return new AseColor((string)srcObj);
            }
            if (destType == typeof(AseSize))
            {
                return new AseSize((string)srcObj);
            }
            if (destType == typeof(AsePosition))
            {
                return new AsePosition((string)srcObj);
            }
        }

        if (srcType.IsSubclassOf(typeof(AseType)))
        {
            return ((AseType)srcObj).DoConvertToType(destType);
        }

        return null;
    }

    // ---- advertised methods -----------------------------------------------

    // font overrides can be added here for objects that support it

    [ActionAttr(true)]
    public virtual string FontFace { get { return "";} set {} }

    [ActionAttr(true)]
    public virtual double FontSize { get {return 0;} set {} }

    [ActionAttr(true)]
    public virtual bool FontBold { get {return false;} set {} }

    [ActionAttr(true)]
    public virtual bool FontItalic { get {return false;} set {} }

    [ActionAttr(true)]
    public virtual bool FontUnderline { get {return false;} set {} }

    [ActionAttr(true)]
    public virtual bool FontStrikethrough { get {return false;} set {} }

    [ActionAttr(true)]
    public virtual AseColor Color { get {return null;} set {} }

    [ActionAttr(true)]
    public virtual AseColor BorderColor { get {return null;} set {} }

    [ActionAttr(true)]
    public virtual int BorderWidth { get {return 0 ;} set {} }

    // ---- virtual methods --------------------------------------------------
    public virtual AseType Clone()
    {
        // Null means the type does not support copying.
        return null;
    }

    // ---- virtual methods --------------------------------------------------

    // helper function for actions to check support of
    public static bool IsActionSupported(object data = null, [CallerMemberName]string actionName = null)
    {
        // With no service registered, every action counts as supported; the caller's member name
        // is the action name by default.
        return SupportedActionService.Instance?.IsActionSupported(actionName, data) ?? true;
    }

    // called when loading from a profile - could be virtual, but I figure most things won't have
    // unique loading needs
    public virtual bool Load(XPathNavigator node, string valStr)  // where valStr is the current attribute value
    {
        // False means nothing was loaded from the node.
        return false;
    }
    
    public virtual bool Save(XmlWriter writer, out string valStr, ref string className)
    {
        // False means nothing was written.
        valStr = null;
        return false;
    }
}
}
