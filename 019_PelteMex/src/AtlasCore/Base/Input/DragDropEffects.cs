/*
 * Drag-drop effect bits. Scroll is the sign bit, int.MinValue, so All, which is Copy | Move |
 * Scroll, works out to -2147483645. Link is not part of All.
 */
namespace PelteMex.AtlasCore.Base.Input
{
	using System;

	[Flags]
	public enum DragDropEffects
	{
		All = -2147483645,
		None = 0,
		Copy = 1,
		Move = 2,
		Link = 4,
		Scroll = -2147483648,
	}
}
