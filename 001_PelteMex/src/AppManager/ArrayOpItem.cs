/*
 * Pairs an AtomPoint with an intersects flag; both are set by the constructor and stay writable.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.AppManager
{
	public class ArrayOpItem
	{
		public AtomPoint Point { get; set; }

		public bool Intersects { get; set; }

		public ArrayOpItem(AtomPoint p, bool intersects)
		{
			Point = p;
			Intersects = intersects;
		}
	}
}
