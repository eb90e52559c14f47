/*
 * Creates a system dialog of a requested IAtomSystemDialog type for a main window.
 */
namespace PelteMex.Interfaces
{
	/// <summary>Interface for creating IAtomSystemDialog.</summary>
	public interface ISystemDialogFactory
	{
		T GetSystemDialog<T>(IMainWindow mainWindow, bool display) where T : IAtomSystemDialog;
	}
}
