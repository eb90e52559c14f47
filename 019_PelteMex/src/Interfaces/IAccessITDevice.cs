namespace PelteMex.Interfaces
{
	/// <summary>
	/// Input device that emulates mouse movement and can cancel input.
	/// </summary>
	public interface IAccessITDevice
	{
		/// <summary>
		/// The deltas are relative to the current pointer position, not absolute coordinates.
		/// </summary>
		void MouseMove(int deltaX, int deltaY);
		void Cancel();                     // for cancelling keyboard input
		void CancelCurrent();              // for mouse emu menu to deselect a pulldown menu
	}
}
