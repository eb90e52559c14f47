/*
 * Reads an atom's property by name and type, and writes a property value asynchronously.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Design.AtomProperties
{
	public interface IAtomPropertyAccessor
	{
		Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty);
		AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, Atom.AtomPropertyType type);
	}
}
