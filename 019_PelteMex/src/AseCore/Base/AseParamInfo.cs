/*
 * Holds the description of one function parameter: its type, ActionParam attribute, name,
 * description text and whether it is optional. These values are set only through the constructors.
 */
using System;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Base;

public class AseParamInfo
{
	protected Type _type;

	protected string _name;

	protected string _description;

	protected bool _isOptional;

	protected ActionParam _attribute;

	public Type Type => _type;

	public ActionParam Attribute => _attribute;

	public string Name => _name;

	public string Description => _description;

	public bool IsOptional => _isOptional;

	/// <summary>
	/// Shorthand for a required parameter.
	/// </summary>
	public AseParamInfo(Type type, ActionParam attribute, string name, string description)
		: this(type, attribute, name, description, isOptional: false)
	{
	}

	public AseParamInfo(Type type, ActionParam attribute, string name, string description, bool isOptional)
	{
		_type = type;
		_attribute = attribute;
		_name = name;
		_description = description;
		_isOptional = isOptional;
	}

	public AseParamInfo(AseParamInfo info)
		: this(info._type, info._attribute, info._name, info._description, info._isOptional)
	{
	}

	/// <summary>
	/// Clone copies the field values, so the copy shares the same Type and ActionParam instances.
	/// </summary>
	public AseParamInfo Clone()
	{
		return new AseParamInfo(this);
	}
}
