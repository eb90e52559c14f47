/*
 * File picker modes: open one file, open a folder, open several files, or save a file.
 */
namespace PelteMex.Atom
{
	public enum FilePickerOperation
	{
		OpenFile,
		OpenDir,
		OpenMultiple,
		SaveFile
	}
}
