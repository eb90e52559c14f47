/*
 * Reads atom property values by id; applies batched changes and returns a list of atoms.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Design.AtomProperties;

public interface IAtomPropertyService
{
	AtomValues GetAtomPropertyValues(string atomId);

	Task<List<Atom.Atom>> SetAtomPropertyValues(AtomValueChanges[] values);
}
