/*
 * Holds the script engine's shared registries: a function table filled by reflecting over types, a
 * case-insensitive map of global variables, and a map from CLR type names to friendly names. The
 * constructor only registers four friendly type names, so AddBuiltIns must be called before any
 * built-in function can be found. Each FunctionTable.Add call made with a non-null AseTypeInfo
 * calls back into RegisterType, so type names and functions are registered together. Globals are
 * reached through IAseVariableStore, and every hit is wrapped in a new AseVarRef.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

using PelteMex.Core;

using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;

namespace PelteMex.AseCore.Engine
{
// -------------------------------------------------------------------
public class AseTypeInfo
{
    public string  FriendlyName;
    public string  Description;

    public AseTypeInfo(string friendlyName)
    {
        FriendlyName = friendlyName;
    }
}

// -------------------------------------------------------------------
public class AseEngine : IAseVariableStore
{
    protected const int   _maxStackSize = 1000;

    // builtins and native functions
    protected AseFunctionTable       _functionTable;

    // macros
    protected IAseMacroStore         _macroStore;

    // global variables
    protected Dictionary<string,AseVariable> _globals;

    // type info, keyed by type name
    protected Dictionary<string,AseTypeInfo> _types;

    protected IAseDebugger _debugger;

    public AseFunctionTable FunctionTable
    {
        get { return _functionTable; }
    }

    public IAseMacroStore MacroStore
    {
        get { return _macroStore; }
    }

    public IAseDebugger Debugger
    {
        get { return _debugger; }
    }

    public AseEngine(IAseMacroStore macroStore)
    {
        _macroStore     = macroStore;

        // The table keeps a back-reference to this engine so that functions can resolve friendly
        // type names through Engine.GetTypeName.
        _functionTable  = new AseFunctionTable(this);
        // Keys ignore case, so "Count" and "COUNT" name the same global; 100 is only the initial
        // capacity.
        _globals        = new Dictionary<string,AseVariable>(100, StringComparer.OrdinalIgnoreCase);
        _types          = new Dictionary<string,AseTypeInfo>(100, StringComparer.OrdinalIgnoreCase);

        // With this entry, GetTypeName(typeof(double)) reports "Number" instead of "Double".
        RegisterType(typeof(bool), "Boolean");
        RegisterType(typeof(double), "Number");
        RegisterType(typeof(AseListVar), "List");
        RegisterType(typeof(AseTableVar), "Table");
    }

    // ---- public methods ---------------------------------------------------

    public void AddBuiltIns()
    {
        // math functions
        _functionTable.Add(typeof(MathFuncs), false, null);

        // object functions
        _functionTable.Add(typeof(AseSizePosType), false, new AseTypeInfo("Object"));

        // position functions
        _functionTable.Add(typeof(AsePosition), true, new AseTypeInfo("Position"));

        // size functions
        _functionTable.Add(typeof(AseSize), true, new AseTypeInfo("Size"));

        // rectangle functions
        _functionTable.Add(typeof(AseRectangle), true, new AseTypeInfo("Rectangle"));

        // color functions
        _functionTable.Add(typeof(AseColor), false, new AseTypeInfo("Color"));

        // datetime functions
        _functionTable.Add(typeof(AseDateTime), false, new AseTypeInfo("DateTime"));

        // string functions
        _functionTable.Add(typeof(AseString), false, new AseTypeInfo("String"));

        // engine functions
        _functionTable.Add(typeof(EngineFuncs), false, null);

        // xml node functions
        _functionTable.Add(typeof(AseXmlNode), false, new AseTypeInfo("XmlNode"));

        // application integration functions
        _functionTable.Add(typeof(ApplicationIntegrationFuncs), false, null);

        // QA tool functions
        _functionTable.Add(typeof(TestCompleteFuncs), false, null);
    }

    /// <summary>
    /// The key is Type.Name without its namespace, so two types with the same short name share one
    /// entry and the last registration wins; a null info leaves any earlier entry in place.
    /// </summary>
    public void RegisterType(Type type, AseTypeInfo info)
    {
        if (info == null)
        {
            return;
        }

        _types[ type.Name ] = info;
    }

    /// <summary>
    /// A later call for the same type replaces the earlier entry; a null type is ignored.
    /// </summary>
    public void RegisterType(Type type, string friendlyName)
    {
        if (type == null)
        {
            return;
        }

        _types[ type.Name ] = new AseTypeInfo(friendlyName);
    }

    public AseTypeInfo GetType(Type type)
    {
        if (type == null)
        {
            return null;
        }

        AseTypeInfo info;
        if (!_types.TryGetValue(type.Name, out info))
        {
            return null;
        }

        return info;
    }

    /// <summary>
    /// Falls back from friendly name to CLR short name to "Unknown" for null: typeof(double) gives
    /// "Number", typeof(int) gives "Int32".
    /// </summary>
    public string GetTypeName(Type type)
    {
        AseTypeInfo info = GetType(type);
        if (info != null)
        {
            return info.FriendlyName;
        }

        if (type != null)
        {
            return type.Name;
        }

        return "Unknown";
    }

    // ---- implementation of IAseVariableStore ------------------------------

    public AseVarRef GetVariable(string varName)
    {
        AseVariable var;
        // A missing name returns null rather than throwing; the lookup ignores case.
        if (!_globals.TryGetValue(varName, out var))
        {
            return null;
        }

        return new AseVarRef(this, varName, var);
    }

    public IAseVariableStore SetVariable(string varName, AseVariable var)
    {
        // The indexer adds a new name or overwrites an existing one, and returning this lets calls
        // be chained.
        _globals[ varName ] = var;

        return this;
    }

    public IEnumerable<AseVarRef> GetVariablesEnumerator()
    {
        // Runs lazily, so adding a new name through SetVariable while a caller is still iterating
        // makes the dictionary enumerator throw InvalidOperationException.
        foreach (var kvp in _globals)
        {
            yield return new AseVarRef(this, kvp.Key, kvp.Value);
        }
    }
}

}
