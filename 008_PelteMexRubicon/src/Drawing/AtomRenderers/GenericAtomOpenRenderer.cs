using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Fallback for containers without a renderer of their own: drawn like any atom, with its
	/// theme background, border and font, and then its children.
	/// </summary>
	public class GenericAtomOpenRenderer : AtomOpenRenderer<AtomOpen>
	{
		private readonly AtomOpen _atom;

		public GenericAtomOpenRenderer(AtomOpen atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(AtomDC dc)
		{
			CompleteDraw(dc, CreateRenderData(_atom));
		}

		/// <summary>
		/// The theme properties are left out for an atom without a theme helper.
		/// </summary>
		internal static GenericAtomRenderData CreateRenderData(Atom.Atom atom)
		{
			var data = new GenericAtomRenderData();
			if (atom.ThemePropHelper != null)
			{
				ThemePropConverter.SetThemeRefProps(data, atom.ThemePropHelper);
			}
			return data;
		}
	}
}
