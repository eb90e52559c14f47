/*
 * Flag values naming products, one bit each, so a set of products can be combined with bitwise OR
 * and tested with HasFlag; Unknown is zero and names none.
 */
using System;

namespace PelteMex.Interfaces
{
	/// <summary>
	/// The products a feature applies to.
	/// </summary>
	[Flags]
	public enum ProductType
	{
		Unknown             = 0x0000,
		Xpress              = 0x0001,
		XpressDesktopEditor = 0x0002,
		Series6             = 0x0004,
		Atlas               = 0x0008,
		AtlasPlayer         = 0x0010,
		Rubicon             = 0x0020,
		RubiconPlayer       = 0x0040,
		Briteza             = 0x0080,
		Hmti                = 0x0100,
		LFSEditor           = 0x0200,
		TabbedDialog        = 0x0400,
		ACE_Rehab_Studio_Windows = 0x0800,
	}
}
