/*
 * Atom picker dialog, given an untyped app manager and the atom being edited.
 */
using PelteMex.Interfaces;


namespace PelteMex.Atom;

public interface IPickAnAtom : IAtomSystemDialog
{
	

	void InitializeDialog(object appMngr, Atom atomBeingEdited);

	Atom SelectedAtom { get;}
	
}
