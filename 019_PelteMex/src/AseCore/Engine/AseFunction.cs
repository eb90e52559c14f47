/*
 * Wraps one reflected method as a callable script function. The constructor merges ActionAttr
 * metadata from the method and its owning type, reduces Task and Task<T> return types to void and
 * T, and builds _params through GetParamTypes. An implicit-this slot comes first when no instance
 * is bound and the method is an instance method, followed by one entry for each CLR parameter.
 * IsMatch only tests whether the script values can be converted. Execute converts them, inserts
 * the context and a params array, invokes the method, and for Task results returns a continuation
 * task. A failure inside Execute returns null instead of throwing.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
// -------------------------------------------------------------------
public class AseFunction : AseFunctionInfo
{
    protected AseFunctionTableItem  _owner;
    protected MethodInfo            _info;

    public override string Name
    {
        get { return _owner.Name; }
    }

    protected internal AseFunction(AseFunctionTableItem owner, object ownerObj, Type ownerType,
                                   MethodInfo info, ActionAttr attr, ActionAttr ownerAttr,
                                   ResourceManager resMngr)
    {
        _owner      = owner;
        _ownerObj   = ownerObj;
        _ownerType  = ownerType;
        _info       = info;
        // With no bound instance and an instance method, the first script argument becomes the
        // target object, and _params gets an extra leading slot for it.
        _implicitThis = ownerObj == null && !info.IsStatic;

        // no defaults for ActionAttr members, so we can inherit/override from owner attr
        _tag         = (attr != null) ? attr.Tag : 0;
        // The category starts from the owning type's attribute, and the method's attribute
        // replaces it only when nonzero: an owner of ScreenObjects with a method category of 0
        // keeps ScreenObjects.
        ActionCategory category  = (ownerAttr != null) ? ownerAttr.Categories : 0;

        if (attr != null)
        {
            _descriptionKey = attr.DescriptionKey;
            if (attr.Categories != 0)
            {
                category = attr.Categories;
            }
        }

        // Return values
        object[] paramAttrs = info.ReturnTypeCustomAttributes.GetCustomAttributes(typeof(ActionParam), false);
        Type returnType = info.ReturnType;

        // Unwrap Task<T> to T; the task itself is unwrapped via ContinueWith at invoke time
        if (returnType == typeof(Task))
        {
            // This only shapes the advertised return type; Execute still receives the Task object
            // at run time.
            returnType = typeof(void);
        }
        else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
        {
            // For example, Task<int> is advertised as int.
            returnType = returnType.GetGenericArguments()[0];
        }

        // The return slot gets the default name "object" and no owner attribute, so only an
        // ActionParam on the return value can rename or describe it.
        _returnParam = CreateParam(returnType, "object", null, resMngr, paramAttrs);

        // This must run after _implicitThis is set, because the size of _params and its first slot
        // depend on it.
        GetParamTypes(ownerType, info, ownerAttr, resMngr);

        _categories = category;
    }
    
    /// <summary>
    /// The request goes up from item to table to engine, so the friendly names match those the
    /// engine registered.
    /// </summary>
    public override string GetTypeName(Type type)
    {
        return _owner.FunctionTable.Engine.GetTypeName(type);
    }

    // ---- public methods ---------------------------------------------------

    public bool IsMatch(AseContext context, object[] paramVals)
    {
        // make sure length is good before continuing
        if (!CheckLength(paramVals.Length))
        {
            return false;
        }

        // The trailing params slot is excluded, so extra arguments beyond the fixed ones are never
        // type-checked here.
        int numInfos = _params.Length;
        if (_isVarArg)
        {
            --numInfos;
        }

        int funcIndex  = 0;
        int paramIndex = 0;

        // funcIndex walks _params while paramIndex walks the script values, and they drift apart
        // at the context slot. For Foo(AseContext c, double x) with implicit this, _params is
        // [this, c, x] and paramVals [obj, 3]: slot 0 checks obj as this, slot 1 is skipped, slot
        // 2 checks 3 against double.
        for (; funcIndex < numInfos; ++funcIndex)
        {
            // skip context param, which doesn't take up a 'paramVals' index
            if (_isContextFunc
                && ( _implicitThis && funcIndex == 1
                  || !_implicitThis && funcIndex == 0 ))
            {
                continue;
            }

            Type destType = _params[ funcIndex ].Type;

            Type paramType;
            if (paramVals[paramIndex] == null)
            {
                // A null value is tested as object, so whether it passes is decided by the
                // destination type alone.
                paramType = typeof(object);
            }
            else
            {
                paramType = paramVals[paramIndex].GetType();
            }

            // Only the implicit-this slot is checked with srcIsThis set to true.
            if (!context.CanConvertType(paramVals[paramIndex], paramType, _implicitThis && funcIndex == 0, destType))
            {
                return false;
            }

            ++paramIndex;
        }

        return true;
    }

    public object Execute(AseContext context, object[] paramVals)
    {
        // make sure length is good before continuing
        if (!CheckLength(paramVals.Length))
        {
            return null;
        }

        object[] funcParams;
        object ownerObj = _ownerObj;

        // _params counts the this slot and the params slot, so the counts below are adjusted down
        // from this total.
        int actualFunctionParamCount = _params.Length;

        int incomingValuesCount = paramVals.Length;
        int nonVarArgsCount     = actualFunctionParamCount;
        int numInfos            = actualFunctionParamCount;
        int paramIndex          = 0;

        if (_isVarArg)
        {
            --nonVarArgsCount;
        }

        try
        {
            if (_implicitThis)
            {
                // The target is converted with srcIsThis true, and the counters shift by one
                // because paramVals[0] and _params[0] no longer map to a CLR argument.
                ownerObj = context.ConvertType(
                        paramVals[0],
                        paramVals[0] == null ? _params[ 0 ].Type : paramVals[0].GetType(),
                        true,
                        _params[ 0 ].Type);
                ++paramIndex;
                --nonVarArgsCount;
                --numInfos;
            }

            // Reuse happens only with no implicit this, no params array and no context; converted
            // values are then written back into the caller's paramVals array.
            if (nonVarArgsCount == actualFunctionParamCount && !_isContextFunc)   // converted in place
            {
                funcParams = paramVals;
            }
            else
            {
                // numInfos is now the CLR parameter count, so this array matches what
                // MethodInfo.Invoke expects.
                funcParams = (numInfos != 0) ? new object[ numInfos ] : Array.Empty<object>();
            }

            int funcIndex  = 0;
            int argIndex = paramIndex;
            for (; funcIndex < nonVarArgsCount; ++funcIndex)
            {
                // The context is placed in the first CLR slot and uses no script value, so
                // argIndex is not advanced here.
                if (_isContextFunc && funcIndex == 0)
                {
                    funcParams[funcIndex] = context;
                    continue;
                }
                
                bool isThis = false;
                // Adding paramIndex skips the this slot, which _params holds but funcParams does
                // not.
                ActionParam attr = _params[ funcIndex + paramIndex ].Attribute;
                if (attr != null)
                {
                    isThis = (attr.ParamType == ActionParamType.This);
                }

                funcParams[ funcIndex ] = context.ConvertType(
                        paramVals[argIndex], paramVals[argIndex] == null ? _params[ funcIndex + paramIndex ].Type
                                                                         : paramVals[argIndex].GetType(),
                        isThis, _params[ funcIndex + paramIndex ].Type);
                ++argIndex;
            }
            
            if (_isVarArg)
            {
                // create param array
                int numVarArgs = incomingValuesCount - paramIndex - nonVarArgsCount;
                if (_isContextFunc)
                {
                    ++numVarArgs;
                }
                object[] paramArray = (numVarArgs != 0) ? new object[ numVarArgs ] : Array.Empty<object>();
                funcIndex = 0;
                for (; argIndex < incomingValuesCount; ++argIndex)
                {
                    // Params values are copied as they are, with no type conversion.
                    paramArray[ funcIndex ] = paramVals[ argIndex ];
                    ++funcIndex;
                }

                // The packed array fills the last CLR parameter.
                funcParams[ (numInfos - 1) ] = paramArray;
            }
        }
        catch
        {
            // A conversion or indexing failure returns null, which callers cannot tell apart from
            // a real null result.
            return null;
        }

        try
        {
            // If the target could not be converted, the method is not invoked at all.
            if (_implicitThis && ownerObj == null)
            {
                return null;
            }

            // Exceptions thrown by the invoked method arrive wrapped in TargetInvocationException
            // and are caught below.
            object result = _info.Invoke(ownerObj, funcParams);

            Task task = result as Task;
            if (task != null)
            {
                // hand back the task's result once it has run to completion
                return task.ContinueWith<object>(
                        t => t.Status == TaskStatus.RanToCompletion ? t.GetType().GetProperty("Result")?.GetValue(t)
                                                                    : null,
                        context.ContextStoppingToken,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
            }

            return result;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void GetParamTypes(Type type, MethodInfo info, ActionAttr ownerAttr, ResourceManager resMngr)
    {
        ParameterInfo[] infos = info.GetParameters();
        int length = infos.Length;
        if (length > 0)
        {
            // C# params parameters carry ParamArrayAttribute, which CheckIsVarArg looks for on the
            // last parameter.
            _isVarArg = CheckIsVarArg(infos[ length - 1 ]);
            // A context function is any method whose first parameter is AseContext or a subclass
            // of it.
            _isContextFunc = infos[ 0 ].ParameterType == typeof(AseContext) || infos[ 0 ].ParameterType.IsSubclassOf(typeof(AseContext));
        }

        _params = new AseParamInfo[ length + (_implicitThis ? 1 : 0) ];

        int i = 0;
        if (_implicitThis)
        {
            // The this slot takes its name and description from the owning type's attribute unless
            // the method carries an ActionParam.
            _params[ i++ ] = CreateParam(type, "object", ownerAttr, resMngr, info.GetCustomAttributes(typeof(ActionParam), false));
        }
        for (int index = 0; index < length; ++index)
        {
            _params[ i++ ] = CreateParam(
                infos[ index ].ParameterType, infos[ index ].Name, null,
                resMngr, infos[ index ].GetCustomAttributes(typeof(ActionParam), false));
        }
    }

    private AseParamInfo CreateParam(Type type, string dfltName, ActionAttr ownerAttr, ResourceManager resMngr,
                                     object[] attrs)
    {
        // Only the first ActionParam is used.
        ActionParam attr = (attrs != null && attrs.Length > 0) ? (ActionParam)attrs[ 0 ] : null;

        string nameOverride = null;
        string key = null;
        if (ownerAttr != null)
        {
            nameOverride = ownerAttr.NameOverride;
            key          = ownerAttr.DescriptionKey;
        }

        // A parameter's ActionParam replaces both owner values, even when its own NameOverride or
        // DescriptionKey is null.
        if (attr != null)
        {
            nameOverride = attr.NameOverride;
            key          = attr.DescriptionKey;
        }

        if (nameOverride == null)
        {
            nameOverride = dfltName;
        }

        if (key != null)
        {
            // The key is replaced by its resource text; a missing resource leaves null.
            key = AseFunctionTable.GetResourceString(resMngr, key, null);
        }

        return new AseParamInfo(type, attr, nameOverride, key);
    }

    private bool CheckIsVarArg(ParameterInfo param)
    {
        object[] attrs = param.GetCustomAttributes(typeof(ParamArrayAttribute), false);
        return attrs.Length > 0;
    }
}
}
