/*
 * Exposes a fixed set of named cursors as shared static instances, each built once from its name
 * string when the class is first used, so every caller gets the same object for a given cursor.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;


namespace AtlasCore.Base.RubiconRefactorInterfaces
{
	// Cursor names
	public static class AtomCursors
	{
		/// <summary>
		/// Each name string is identical to its field name, so renaming a field leaves the name
		/// passed to AtomCursor unchanged unless the string is edited too; the fields are readonly,
		/// so the references can never be reassigned.
		/// </summary>
		public static readonly AtomCursor Default = new AtomCursor("Default");
		public static readonly AtomCursor Hand = new AtomCursor("Hand");
		public static readonly AtomCursor IBeam = new AtomCursor("IBeam");
		public static readonly AtomCursor HSplit = new AtomCursor("HSplit");
		public static readonly AtomCursor VSplit = new AtomCursor("VSplit");
		public static readonly AtomCursor Arrow = new AtomCursor("Arrow");
		public static readonly AtomCursor SizeNESW = new AtomCursor("SizeNESW");
		public static readonly AtomCursor SizeNWSE = new AtomCursor("SizeNWSE");
		public static readonly AtomCursor SizeNS = new AtomCursor("SizeNS");
		public static readonly AtomCursor SizeWE = new AtomCursor("SizeWE");
		public static readonly AtomCursor SizeAll = new AtomCursor("SizeAll");
		public static readonly AtomCursor Cross = new AtomCursor("Cross");
		public static readonly AtomCursor WaitCursor = new AtomCursor("WaitCursor");
		public static readonly AtomCursor MoveArrowCursor = new AtomCursor("MoveArrowCursor");
		public static readonly AtomCursor Pan = new AtomCursor("Pan");
		public static readonly AtomCursor Lock = new AtomCursor("Lock");
		public static readonly AtomCursor DynamicSel = new AtomCursor("DynamicSel");
		public static readonly AtomCursor ScaleInc = new AtomCursor("ScaleInc");
		public static readonly AtomCursor ScaleDec = new AtomCursor("ScaleDec");
	}
}
