/*
 * Contract for the design manager: its main window, tool list, default tool, selection mode,
 * clipboard style, grid and spray-spacing settings, plus clipboard, Load and SaveUserSettings
 * calls.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Themes;

namespace PelteMex.AppManager;

public interface IDesignManager
{
	MainWindow ToolMainWnd { get; }
	List<DesignTool> ToolList { get; }
	DesignToolType DefaultTool { get; set; }
	SelectionType SelectionType { get; }
	bool RevertToSelectorTool { get; set; }
	AtomStyle ClipboardStyle { get; set; }

	bool GridVisible { get; set; }
	bool GridSnap { get; set; }
	int GridSize { get; set; }

	int SprayToolSpacingX { get; set; }
	int SprayToolSpacingY { get; set; }

	bool ClipboardCanPaste();
	void ClipboardClear();
	void ClipboardClear(MainWindow mainWnd);
	void Load();
	void SaveUserSettings();
}
