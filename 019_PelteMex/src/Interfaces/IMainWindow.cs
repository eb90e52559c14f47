namespace PelteMex.Interfaces
{
	/// <summary>
	/// The root atom of a window. The main window implements it, so that factories outside the
	/// atom namespace can take one.
	/// </summary>
	public interface IMainWindow
	{
	}
}
