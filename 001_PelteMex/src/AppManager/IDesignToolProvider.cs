using PelteMex.Atom;

namespace PelteMex.AppManager;

/// <summary>
/// This interface serves as the bridge between this framework and the tools
/// that reside in the server.
/// </summary>
public interface IDesignToolProvider
{
	/// <summary>
	/// Gives the tool items to show for the given main window.
	/// </summary>
	ToolItem[] GetToolAtoms(MainWindow mainWindow);

	/// <summary>
	/// Ends the currently active Op, before a new one has started.
	/// </summary>
	void CancelOp();

	/// <summary>
	/// Completes the operation, often leaving it selected in the tool table so it will
	/// stick around and be perturbed by subsequent user commands like aligning, dragging, etc.
	/// </summary>
	void CommitOp();
}
