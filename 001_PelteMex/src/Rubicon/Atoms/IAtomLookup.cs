/*
 * Resolves an atom from its string id.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Atoms;

public interface IAtomLookup
{
    Atom.Atom FindAtomById(string atomId);
}
