/*
 * Bit flags for selection-frame capabilities; [Flags] lets them combine, e.g. HasNS|HasEW = 0x03.
 */
using System;

namespace PelteMex.AppManager;

[Flags]
public enum SelectionFrameCaps : byte
{
	None = 0x00,
	HasNS = 0x01,
	HasEW = 0x02,
	IsSelection = 0x04,
	IsResize = 0x08
}
