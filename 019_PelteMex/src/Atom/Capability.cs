using System;

namespace PelteMex.Atom
{
	/// <summary>
	/// Public capabilities use the low bits; hit-test options live in the top byte.
	/// </summary>
	[Flags]

	public enum Capability : uint
	{
		// Publics
		None = 0x000000,
		Selectable = 0x00001,
		Editable = 0x000002,
		Modifiable = 0x000004,
		AcceptChildren = 0x000008,
		ModifySelectable = 0x000010,
		Movable = 0x000020,
		Saveable = 0x000040,
		EditInPlace = 0x000080,
		Focusable = 0x000100,
		TopLevel = 0x000200,
		Swappable = 0x000400,
		SystemButton = 0x000800,
		Dynamic = 0x001000,
		Sizable = 0x002000,
		// Asked of a parent for each child: whether the child is offered to scripts.
		scripting = 0x004000,
		CanRemove = 0x008000,
		Message = 0x010000,
		ShowOnScreen = 0x020000,
		AllowSend = 0x040000,
		ShowsWhenCovered = 0x080000,
		CapTouch = 0x100000,
		// The designer leaves such an atom out of delete, cut and move-to-page.
		UNDELETABLE = 0x200000,


		HitTestIgnoreSelf = 0x02000000,
		HitTestClientRect = 0x04000000, 
		HitTestAllowDisabled = 0x08000000,
		HitTestAllowHidden = 0x10000000,
		HitTestAllowLocked = 0x20000000,
		/// <summary>
		/// Mask over the whole top byte, covering every hit-test flag.
		/// </summary>
		HitTestAllFlags = 0xFF000000
	}
	
}
