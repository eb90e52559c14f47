using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Fill mode for path shapes.
	/// </summary>
	public enum FillMode
	{
		/// <summary>Leave current setting, default for most ops.</summary>
		Default = 0,
		/// <summary>Use private data from the path part.</summary>
		Winding,
	};
}
