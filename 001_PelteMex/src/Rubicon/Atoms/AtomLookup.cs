/*
 * Looks up an atom by unique id by searching from the context's main window, and returns null when
 * nothing matches.
 */
using PelteMex.Atom;
using ProjectSys;

namespace PelteMex.Rubicon.Atoms;

public class AtomLookup : IAtomLookup
{
    readonly MpsContext _context;

    public AtomLookup(MpsContext context)
    {
        _context = context;
    }

    public Atom.Atom? FindAtomById(string atomId)
    {
        return _context.MainWindow.FindUniqueId(atomId);
    }
}
