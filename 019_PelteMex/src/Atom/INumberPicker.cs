/*
 * Integer picker dialog whose min and max bounds are nullable ints.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom
{
	public interface INumberPicker : IAtomSystemDialog
	{
		void InitializeDialog(int initial_val, int? min, int? max);
		
		public int IntResult { get;}
	}
}
