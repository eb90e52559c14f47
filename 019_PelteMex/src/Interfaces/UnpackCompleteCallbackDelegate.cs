namespace PelteMex.Interfaces
{
	/// <summary>
	/// Called when unpacking has completed.
	/// </summary>
	public delegate void UnpackCompleteCallbackDelegate();
}
