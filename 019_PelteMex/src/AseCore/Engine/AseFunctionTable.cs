/*
 * Maps function names, ignoring case, to overload groups that are filled by reflecting over types.
 * Add(type, ...) registers optional type info and then scans public static and instance members
 * declared on that type. ActionAttr decides inclusion, renaming and descriptions, and property
 * accessors become Get<Name> and Set<Name> functions. A name that is already present gets another
 * overload appended to its AseFunctionTableItem rather than a new entry. Descriptions come from
 * the type's own embedded resources, or else from a shared builtins resource manager that is
 * cached statically.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Globalization;

using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;

using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
// -------------------------------------------------------------------
public class AseFunctionTable : IAseFunctionInfoStore
{
    /// <summary>
    /// This cache is shared by all tables and filled on the first type that has no resources of its
    /// own.
    /// </summary>
    static private ResourceManager _aseBuiltinsResourceMngr;

    protected AseEngine                 _owner;
    protected Dictionary<string,AseFunctionTableItem> _table;

    public AseEngine Engine
    {
        get { return _owner; }
    }

    public AseFunctionTable(AseEngine owner)
    {
        _owner      = owner;

        // Names ignore case, so "sin" and "Sin" reach the same overload group.
        _table      = new Dictionary<string,AseFunctionTableItem>(100, StringComparer.OrdinalIgnoreCase);

    }

    public void Add(Type type, bool requireAttribute, AseTypeInfo info)
    {
        if (type == null)
        {
            return;
        }

        if (info != null)
        {
            _owner.RegisterType(type, info);
        }

        // No instance is bound, so instance methods of the type get an implicit-this first
        // argument.
        Add(null, type, requireAttribute);
    }

    public bool TryExecute(AseContext context, string funcName, out object rtrnVal, params object[] paramVals)
    {
        AseFunctionTableItem func;
        if (!_table.TryGetValue(funcName, out func))
        {
            // An unknown name gives false with a null result.
            rtrnVal = null;
            return false;
        }

        // Once an overload matches this returns true, even if the call itself produced null.
        return func.TryExecute(context, paramVals, out rtrnVal);
    }

    public AseFunctionInfo FindFunction(string funcName, int numParams)
    {
        AseFunctionTableItem func;
        if (!_table.TryGetValue(funcName, out func))
        {
            return null;
        }

        return func.FindFunction(numParams);
    }

    public void EnumFunctions(AseFunctionEnumDelegate callback)
    {
        if (callback == null)
        {
            return;
        }

        // Callbacks run in dictionary order, group by group, each overload in registration order.
        foreach (KeyValuePair<string, AseFunctionTableItem> item in _table)
        {
            foreach (AseFunctionInfo func in item.Value.FunctionList)
            {
                callback(func);
            }
        }
    }

    #region Delegate creation

    private void Add(object ownerObj, Type type, bool requireAttribute)
    {
        object[] attrs = type.GetCustomAttributes(typeof(ActionAttr), false);
        // The class-level attribute is passed down as ownerAttr for category, names and
        // descriptions.
        ActionAttr group = attrs.Length > 0 ? (ActionAttr)attrs[0] : null;

        // DeclaredOnly skips inherited members, so a base type's functions appear only if that
        // type is added itself.
        MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static
                                                | BindingFlags.Instance | BindingFlags.InvokeMethod
                                                | BindingFlags.DeclaredOnly);

        ResourceManager resMngr = GetResourceMngr(type);
        if (resMngr == null)
        {
            // Types without their own resources all share the builtins manager, which is created
            // once.
            resMngr = (_aseBuiltinsResourceMngr == null) ? (_aseBuiltinsResourceMngr = GetResourceMngr(typeof(AseBuiltins)))
                                                         : _aseBuiltinsResourceMngr;
        }

        foreach (MethodInfo method in methods)
        {
            attrs = method.GetCustomAttributes(typeof(ActionAttr), false);
            ActionAttr attr = attrs.Length > 0 ? (ActionAttr)attrs[0] : null;

            // don't register explicit Ignore actions or ones not explicitly Registered when only
            // registering when explicit attribute is present
            if (requireAttribute && attr == null)
            {
                continue;
            }

            // if explicit attribute present, check for ignore
            if (attr != null && attr.Ignore)
            {
                // skip this guy
                continue;
            }

            // certain methods shouldn't be registered as functions
            if (method.IsSpecialName)
            {
                // skip this guy
                continue;
            }

            // Property accessors were skipped as special names above so that AddProperties can
            // register them under Get/Set names instead.
            Add(ownerObj, type, method, attr != null ? attr.NameOverride : null, attr, group, resMngr);
        }

        AddProperties(ownerObj, type, group, resMngr, requireAttribute);
    }

    private void AddProperties(object ownerObj, Type type, ActionAttr ownerAttr, ResourceManager resMngr, bool requireAttribute)
    {
        PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Static
                                                  | BindingFlags.Instance | BindingFlags.GetProperty
                                                  | BindingFlags.DeclaredOnly);

        foreach (PropertyInfo prop in props)
        {
            bool reqAttr = requireAttribute;

            // An attribute on the property lifts requireAttribute for both of its accessors.
            ActionAttr attr = prop.GetCustomAttributes(typeof(ActionAttr), false).Length > 0 ? (ActionAttr)prop.GetCustomAttributes(typeof(ActionAttr), false)[0] : null;

            if (reqAttr)
            {
                if (attr != null)
                {
                    reqAttr = false;
                }
            }

            if (attr?.Ignore == true)
            {
                // skip this guy
                continue;
            }

            // name override on the property attribute
            string overrideName = attr?.NameOverride;

            // Readable and writable sides are registered separately, so a read-write property
            // produces two functions.
            if (prop.CanRead)
            {
                AddProperty(ownerObj, type, prop, overrideName, attr, ownerAttr, resMngr, reqAttr, true);
            }

            if (prop.CanWrite)
            {
                AddProperty(ownerObj, type, prop, overrideName, attr, ownerAttr, resMngr, reqAttr, false);
            }
        }
    }

    private void AddProperty(object ownerObj, Type type, PropertyInfo info,
                             string nameOverride, ActionAttr attr, ActionAttr ownerAttr,
                             ResourceManager resMngr, bool requireAttribute, bool isGet)
    {
        // Passing false returns public accessors only, so a property with a private setter
        // registers only its getter.
        MethodInfo method = (isGet) ? info.GetGetMethod(false)
                                    : info.GetSetMethod(false);
        if (method == null)
        {
            return;
        }

        object[] attrs = method.GetCustomAttributes(typeof(ActionAttr), false);
        ActionAttr methAttr = null;
        if (attrs.Length > 0)
        {
            methAttr = (ActionAttr)attrs[0];
            // When the accessor carries its own ActionAttr, the property's attribute is combined
            // into it through Override and the accessor's attribute is then used.
            methAttr.Override(attr);
            attr = methAttr;
        }

        if (requireAttribute && attr == null)
        {
            return;
        }

        // For property Width: no overrides gives GetWidth and SetWidth; a property override "W"
        // gives GetW; an accessor override "Wide" is used exactly as written.
        string name;
        if (methAttr != null && methAttr.NameOverride != null && methAttr.NameOverride.Length > 0)
        {
            name = methAttr.NameOverride;
        }
        else if (nameOverride != null && nameOverride.Length > 0)
        {
            name = (isGet ? "Get" : "Set") + nameOverride;
        }
        else
        {
            name = (isGet ? "Get" : "Set") + info.Name;
        }

        Add(ownerObj, type, method, name, attr, ownerAttr, resMngr);
    }

    private void Add(object ownerObj, Type ownerType, MethodInfo info, string nameOverride,
                     ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
    {
        if (info == null)
        {
            return;
        }

        // An empty override is treated the same as none.
        string name = (nameOverride != null && nameOverride.Length > 0) ? nameOverride
                                                                            : info.Name;

        AseFunctionTableItem item;
        // Overloads are kept in registration order, and lookups take the first match, so earlier
        // types win ties.
        if (_table.TryGetValue(name, out item))
        {
            // another function by the same name added, just add to func list rather than
            // registering a new one
            item.Add(ownerObj, ownerType, info, name, attr, ownerAttr, resMngr);
        }
        else
        {
            _table.Add(name, new AseFunctionTableItem(this, ownerObj, ownerType, info, name, attr, ownerAttr, resMngr));
        }
    }

    private ResourceManager GetResourceMngr(Type type)
    {
        if (type == null)
        {
            return null;
        }

        // The match is exact and case-sensitive against "<FullName>.resources".
        string[] resFiles = type.Assembly.GetManifestResourceNames();
        string resFile = $"{type.FullName}.resources";
        foreach (string name in resFiles)
        {
            if (name == resFile)
            {
                return new ResourceManager(type.FullName, type.Assembly);
            }
        }

        return null;
    }

    internal static string GetResourceString(ResourceManager resMngr, string keyVal, string defVal)
    {
        string desc = null;
        if (resMngr != null && keyVal != null)
        {
            // Ignore localization exceptions here so localizers don't have to aggregate/aggravate errors
            try
            {
                // The invariant culture is used, so descriptions do not follow the current UI
                // culture; any exception falls through to defVal.
                desc = resMngr.GetString(keyVal, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
        }

        return desc ?? defVal;
    }
    #endregion
}
}
