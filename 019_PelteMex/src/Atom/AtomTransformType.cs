/*
 * Transform-kind bit flags; None is 0 and every other member is a single bit.
 */
using System;

namespace PelteMex.Atom
{
	[Flags]

	public enum AtomTransformType
	{	
		Position		=	0x01,
		Size			=	0x02,
		Scale			=	0x04,
		Scroll			=	0x08,
		Offset			=	0x10,
		Rotation		=	0x20,
		None			=	0x00
	}
	
}
