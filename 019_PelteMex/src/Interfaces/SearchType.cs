using System;

namespace PelteMex.Interfaces
{
	/// <summary>
	/// The kinds of items a search covers.
	/// </summary>
	[Flags]
	public enum SearchType
	{
		/// <summary>
		/// Bits 0x002000, 0x010000 and 0x040000 upward are unused. SenseToken (0x006000) includes
		/// the PartemeToken bit 0x004000, so a HasFlag(PartemeToken) test is also true for
		/// SenseToken. All sets the low 24 bits.
		/// </summary>
		None            = 0x000000,
		Symbol          = 0x000001,
		Page            = 0x000002,
		Vocabulary      = 0x000004,
		MyPhrases       = 0x000008,
		Slots           = 0x000010,
		Audio           = 0x000020,
		Text            = 0x000040,
		Video           = 0x000080,
		EBook           = 0x000100,
		Actions         = 0x000200,
		Macros          = 0x000400,
		Remotes         = 0x000800,
		Project         = 0x001000,
		PartemeToken    = 0x004000,
		SenseToken      = 0x006000,
		ProjectTemplate = 0x008000,
		Gadget          = 0x020000,
		All             = 0xffffff,
		// other names: the symbol searches, and the script editor's search of all actions
		Symphony        = Symbol,
		ClassicSearch   = Symbol,
		all             = Actions,
	}
}
