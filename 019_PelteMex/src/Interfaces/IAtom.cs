namespace PelteMex.Interfaces
{
	/// <summary>
	/// A screen object. Atoms implement it, so that interfaces declared outside the atom
	/// namespace (such as the system dialogs) can require one.
	/// </summary>
	public interface IAtom
	{
	}
}
