using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Registered for tab smart symbols, which are drawn as part of their tab control instead.
	/// </summary>
	internal class NullAtomRenderer : AtomRendererBase<Atom.Atom>
	{
		public NullAtomRenderer(Atom.Atom atom) 
			: base(atom)
		{
			_atom = atom;
		}
		private new readonly Atom.Atom _atom;

		/// <summary>
		/// There is no native to override. Skip any other logic entirely.
		/// </summary>
		public override Atom.Atom.DrawResult Draw(Drawing.AtomDC dc)
		{
			// Returns Ok without ever calling OnDraw, so base drawing is skipped entirely.
			return Atom.Atom.DrawResult.Ok;
		}

		/// <summary>
		/// Nothing to draw here. Probably shouldn't be using this renderer.
		/// </summary>
		/// <param name="dc">The Draw Context for this draw.</param>
		protected override void OnDraw(Drawing.AtomDC dc)
		{
			// intentionally empty
		}

	}
}
