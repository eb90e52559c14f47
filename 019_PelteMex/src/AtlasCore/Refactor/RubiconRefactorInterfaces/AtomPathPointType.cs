using System;

namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
	/// <summary>
	/// The type of a point in a drawing path, with the platform's path point type values:
	/// the low bits give the segment kind, the high bits mark the end of a subpath.
	/// </summary>
	[Flags]
	public enum AtomPathPointType : byte
	{
		Start = 0x00,
		Line = 0x01,
		Bezier = 0x03,
		Bezier3 = 0x03,
		PathTypeMask = 0x07,
		DashMode = 0x10,
		PathMarker = 0x20,
		CloseSubpath = 0x80
	}
}
