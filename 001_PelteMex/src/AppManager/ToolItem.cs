/*
 * Holds a target atom and a point offset, both freely settable.
 */
using System.Drawing;

namespace PelteMex.AppManager
{
	public class ToolItem
	{
		public Atom.Atom	TargetAtom {get; set;}

		public	Point		AtomOffset {get; set;}
	}
}
