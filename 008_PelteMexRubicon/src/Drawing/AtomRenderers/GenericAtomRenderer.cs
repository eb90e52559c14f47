namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Fallback for atoms without a renderer of their own: the atom's box with the background,
	/// border and font of its theme properties.
	/// </summary>
	public class GenericAtomRenderer : AtomRendererBase<Atom.Atom>
	{
		private readonly Atom.Atom _atom;

		public GenericAtomRenderer(Atom.Atom atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(AtomDC dc)
		{
			CompleteDraw(dc, GenericAtomOpenRenderer.CreateRenderData(_atom));
		}
	}
}
