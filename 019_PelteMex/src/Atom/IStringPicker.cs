/*
 * Text entry dialog with a prompt, a nullable seed and a numeric flag.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IStringPicker : IAtomSystemDialog
{
	void InitializeDialog(string prompt, string? seed, bool numeric);
	
	string Text { get; }
}
