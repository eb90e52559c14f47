/*
 * Holds a message window's text, background and misspelling shapes and disposes every one of them;
 * any of the three may be null and is then skipped.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class MessageWindowRenderData : AtomRenderData
	{
		public IEnumerable<IDrawShape> Text { get; set; }

		public List<IDrawShape> Background { get; set; }

		public List<IDrawShape> Misspellings { get; set; }

		public override void Dispose()
		{
			foreach (IDrawShape shape in Text ?? Enumerable.Empty<IDrawShape>())
			{
				shape.Dispose();
			}

			Background?.ForEach(shape => shape.Dispose());
			Misspellings?.ForEach(shape => shape.Dispose());
		}

	}
}
