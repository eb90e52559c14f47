/*
 * Marks a field with a ShapeType; only fields can carry it, and the value is fixed.
 */
using System;
using PelteMex.Themes;

namespace PelteMex.AppManager
{
    [AttributeUsage( AttributeTargets.Field )]
    sealed internal class ShapeToolAttribute : Attribute
	{
		public ShapeToolAttribute( ShapeType shapeType )
		{
			ShapeType = shapeType;
		}

		public ShapeType ShapeType { get; }
	}
}
