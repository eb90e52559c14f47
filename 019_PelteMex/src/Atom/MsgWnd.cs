using ProjectSys;
using static PelteMex.Atom.MessageWindow;
using PelteMex.AtlasCore.Base.Services;
using PelteMex.AtlasCore.Core;
using PelteMex.AtlasCore.Base.Adapters.MouseService;
using PelteMex.AtlasCore.Base.Adapters.MouseService.Enums;
using MouseButtons = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons;
using PelteMex.AtlasCore.Base.Input.Messages;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Atom
{
	/// <summary>
	/// Actions that can be done on a message window.
	/// </summary>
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

	/// <summary>
	/// Responses a message window can give.
	/// </summary>
	public enum MsgWndResponse
	{
		Speak,
		MoveCursor,
		SpeakWord,
		ShowSymbol,
	}
}
