/*
 * Host override bits; All is 0x7, the union of all three flags.
 */
using System;

namespace PelteMex.Atom;

[Flags]
public enum HostOverrideFlags : uint
{
	None		= 0x0,
	SwipeStyle	= 0x1,
	ScrollVis	= 0x2,
	ScrollSize	= 0x4,
	All			= 0x7
}
