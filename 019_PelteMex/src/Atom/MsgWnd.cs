/*
 * Message window action and response kinds; the aliases bind MouseButtons and Keys to the
 * project's own types.
 */
using ProjectSys;
using static PelteMex.Atom.MessageWindow;
using MouseButtons = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Atom
{
	public enum MsgWndActionType
	{
		Clear,
		Delete,
        ClearSelection,
		SetSelection,
		ExtendSelection,
		InsertText,
        UndoRedo,
		Move,
		Refresh
	}

	public enum MsgWndResponse
	{
		Speak,
		MoveCursor,
		SpeakWord,
		ShowSymbol,
	}
}
