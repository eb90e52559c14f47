/*
 * Attribute that describes how an action's parameter or return value is presented: a parameter
 * type, an optional name override and a description resource key. For a number slider it also
 * holds the range ends, step, title, end labels and slider style.
 */
using System;

namespace PelteMex.AseActionCommon
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.ReturnValue,
	 AllowMultiple = false)]
	public sealed class ActionParam : Attribute
	{
		//action param
		ActionParamType _paramType;
		string _nameOverride = null;
		string _descriptionKey = null;

		//properties for a number slider
		int _numLowRange = 0;
		int _numHiRange = 0;
		int _numIncrement;
		string _numTitle = null;
		string _numLowLabel = null;
		string _numHiLabel = null;
		ActionNumberSliderType _numSliderType;

		public string NameOverride { get { return _nameOverride; } }

		public string DescriptionKey { get { return _descriptionKey; } }

		public ActionParamType ParamType { get { return _paramType; } }

		public ActionParam(ActionParamType paramType)
		{
			_paramType = paramType;
		}

		public ActionParam(string descriptionKey)
		{
			// Only the key is set here, so ParamType stays at ActionParamType's zero value.
			_descriptionKey = descriptionKey;
		}

		public ActionParam(string descriptionKey, int lowRange, int hiRange, int inc, string title, string lowLabel, string hiLabel,
		  ActionNumberSliderType sliderType)
		{
			// Any call that gives slider bounds is always a NumSlider, whatever the key.
			_paramType = ActionParamType.NumSlider;
			_descriptionKey = descriptionKey;
			_numLowRange = lowRange;
			_numHiRange = hiRange;
			_numIncrement = inc;
			_numTitle = title;
			_numLowLabel = lowLabel;
			_numHiLabel = hiLabel;
			_numSliderType = sliderType;
		}

		public ActionParam(ActionParamType paramType, string descriptionKey)
		{
			_paramType = paramType;
			_descriptionKey = descriptionKey;
		}

		public ActionParam(ActionParamType paramType, string nameOverride, string descriptionKey)
		{
			_paramType = paramType; _nameOverride = nameOverride; _descriptionKey = descriptionKey;
		}
	}
}
