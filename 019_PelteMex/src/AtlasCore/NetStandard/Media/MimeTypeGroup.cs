/*
 * Media-kind bit flags, where All sets every bit, plus a player state enum.
 */
using System;

namespace PelteMex.AtlasCore.NetStandard.Media;

[Flags]
public enum MimeTypeGroup : uint
{
	None	=	0x0,
	Audio	=	0x1,
	Video	=	0x2,
	Image	=	0x4,

	All		=	0xFFFFFFFF ,
}
public enum PlayerState
{
	None		=	0,
	Running		=	1,
	Paused		=	2,
	Stopped		=	3
}
