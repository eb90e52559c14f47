/*
 * Groups every registered method that shares one function name, in registration order. Execution
 * and lookup both scan the list and take the first overload that accepts the arguments, so when
 * several would fit, the one registered earliest wins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Resources;

using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{

// -------------------------------------------------------------------
public class AseFunctionTableItem
{
    protected AseFunctionTable            _owner;
    protected List<AseFunction>           _functionList;
    protected string                      _name;

    public AseFunctionTable FunctionTable
    {
        get { return _owner; }
    }

    public string Name
    {
        get { return _name;}
    }

    public ReadOnlyCollection<AseFunction> FunctionList
    {
        // The wrapper is a read-only view over the live list, not a copy.
        get { return _functionList.AsReadOnly();}
    }

    protected internal AseFunctionTableItem(AseFunctionTable owner, object ownerObj,
                                            Type ownerType, MethodInfo info, string name,
                                            ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
    {
        _owner        = owner;
        _functionList = new List<AseFunction>();

        _name         = name;

        // The constructor always adds the first overload, so a group never has an empty list.
        Add(ownerObj, ownerType, info, name, attr, ownerAttr, resMngr);
    }

    // ---- public methods -------------------------------------------------

    public bool TryExecute(AseContext context, object[] paramVals, out object rtrnVal)
    {
        AseFunction func = FindFunction(context, paramVals);
        if (func == null)
        {
            rtrnVal = null;
            return false;
        }

        rtrnVal = func.Execute(context, paramVals);
        // true means an overload was found, not that it succeeded; Execute returns null on
        // conversion or invocation failure.
        return true;
    }

    public AseFunction FindFunction(AseContext context, object[] paramVals)
    {
        for (int i = 0; i < _functionList.Count; ++i)
        {
            AseFunction func = _functionList[ i ];
            // Matching only tests conversions, so arguments are not changed until Execute runs.
            if (func.IsMatch(context, paramVals))
            {
                return func;
            }
        }

        return null;
    }

    public AseFunctionInfo FindFunction(int numParams)
    {
        for (int i = 0; i < _functionList.Count; ++i)
        {
            AseFunctionInfo func = _functionList[ i ];
            // This matches on argument count alone, not on argument types.
            if (func.IsMatch(numParams))
            {
                return func;
            }
        }

        return null;
    }

    protected internal void Add(object ownerObj, Type ownerType, MethodInfo info, string name,
                                ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
    {
        // New overloads go to the end, after every overload already registered.
        _functionList.Add(new AseFunction(this, ownerObj, ownerType, info, attr, ownerAttr, resMngr));
    }
}
}
