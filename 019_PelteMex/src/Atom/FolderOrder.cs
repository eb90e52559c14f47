/*
 * Folder placement choices: Beginning, which is the default, or End.
 */
namespace PelteMex.Atom
{
	public enum FolderOrder
	{
		Beginning,
		End
	}
}
