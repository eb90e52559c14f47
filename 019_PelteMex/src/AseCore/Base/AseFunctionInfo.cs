/*
 * Describes a callable function: its owner, parameter list, return parameter, categories and
 * calling flags. The UID, prototype text and arity checks all skip one context parameter when the
 * function is a context function. That parameter is index 0 normally and index 1 when the first
 * parameter is an implicit this. Name and GetTypeName return null here, so readable UIDs and
 * prototypes depend on subclass overrides.
 */
using System;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Base;

public class AseFunctionInfo
{
	protected object _ownerObj;

	protected Type _ownerType;

	protected AseParamInfo[] _params;

	protected object _tag;

	protected string _descriptionKey;

	protected ActionCategory _categories;

	protected AseParamInfo _returnParam;

	protected bool _isVarArg;

	protected bool _implicitThis;

	protected bool _isContextFunc;

	public object Tag => _tag;

	public virtual string Name => null;

	public string DescriptionKey => _descriptionKey;

	public virtual ActionCategory Categories => _categories;

	public AseParamInfo ReturnParam => _returnParam;

	public AseParamInfo[] Params => _params;

	public bool IsVarArg => _isVarArg;

	public bool ImplicitThis => _implicitThis;

	public bool IsContextFunc => _isContextFunc;

	public Type OwnerType => _ownerType;

	public AseFunctionInfo()
	{
	}

	public AseFunctionInfo(AseFunctionInfo info)
	{
		_ownerObj = info._ownerObj;
		_ownerType = info._ownerType;
		_tag = info._tag;
		_descriptionKey = info._descriptionKey;
		_categories = info._categories;
		_returnParam = info._returnParam;
		_isVarArg = info._isVarArg;
		_implicitThis = info._implicitThis;
		_isContextFunc = info._isContextFunc;
		if (info._params == null)
		{
			return;
		}
		// Parameters are cloned one by one, while the owner object, tag and return parameter are
		// shared with the source.
		_params = new AseParamInfo[info._params.Length];
		for (int i = 0; i < _params.Length; i++)
		{
			_params[i] = info._params[i].Clone();
		}
	}

	public AseFunctionInfo Clone()
	{
		return new AseFunctionInfo(this);
	}

	public virtual string GetUID()
	{
		Type type = null;
		// _params.Length is read up front, so _params must be set before a UID is requested.
		_ = _params.Length;
		if (ImplicitThis)
		{
			type = _params[0].Type;
		}
		else if (_ownerObj != null)
		{
			type = _ownerObj.GetType();
		}
		// Example: an owner object of type T, Name F, a context function without implicit this and
		// parameters (ctx, x) give "T_F_" plus GetTypeName of x's type.
		string text = ((!(type != null)) ? Name : (type.Name + "_" + Name));
		for (int i = 0; i < _params.Length; i++)
		{
			if (!_isContextFunc || ((!_implicitThis || i != 1) && (_implicitThis || i != 0)))
			{
				text = text + "_" + GetTypeName(_params[i].Type);
			}
		}
		return text;
	}

	public virtual string GetPrototypeString(bool includeTypes = false)
	{
		string text = ((!includeTypes || _returnParam == null) ? (Name + "(") : (GetTypeName(_returnParam.Type) + " " + Name + "("));
		int i = 0;
		// Counts the parameters actually emitted, so a comma precedes every shown parameter but
		// the first, even when index 0 was skipped.
		int shown = 0;
		for (; i < _params.Length; i++)
		{
			if (_isContextFunc && ((_implicitThis && i == 1) || (!_implicitThis && i == 0)))
			{
				continue;
			}
			if (includeTypes)
			{
				if (shown > 0)
				{
					text = text + ", " + GetTypeName(_params[i].Type) + " " + _params[i].Name;
				}
				else
				{
					text = text + GetTypeName(_params[i].Type) + " " + _params[i].Name;
				}
			}
			else if (shown > 0)
			{
				text = text + ", " + _params[i].Name;
			}
			else
			{
				text += _params[i].Name;
			}
			shown++;
		}
		return text + ")";
	}

	public virtual string GetTypeName(Type type)
	{
		return null;
	}

	public bool IsMatch(string funcName, int numParams)
	{
		if (CheckLength(numParams))
		{
			// The name check ignores case and uses ordinal comparison.
			return string.Equals(Name, funcName, StringComparison.OrdinalIgnoreCase);
		}
		return false;
	}

	public bool IsMatch(int numParams)
	{
		return CheckLength(numParams);
	}

	protected bool CheckLength(int numParams)
	{
		int expectedCount = _params.Length;
		if (_isContextFunc)
		{
			expectedCount--;
		}
		// Example: a context function with three declared parameters expects 2 arguments; as
		// vararg it accepts 2 or more, otherwise exactly 2.
		if (_isVarArg)
		{
			if (numParams < expectedCount)
			{
				return false;
			}
		}
		else if (numParams != expectedCount)
		{
			return false;
		}
		return true;
	}
}
