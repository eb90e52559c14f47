/*
 * Dialog that plays a file and reports success as a bool.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IVideoPlayerDialog : IAtomSystemDialog
{
	
	bool PlayFile(string file);
}
