using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// A video atom: the background and control strip shapes, the preview frame shown until the
	/// video plays, where the video goes and how it plays.
	/// </summary>
	public class VideoRenderData : AtomRenderData
	{
		public List<IDrawShape> Background { get; set; }
		public AtomBackgroundImageRenderData PreviewImage { get; set; }
		public string VideoUri { get; set; }
		public AtomRect VideoRect { get; set; }
		public bool PlayOnLoad { get; set; }
		public bool Repeat { get; set; }
		public bool ShowControls { get; set; }

		/// <summary>True while a modal page covers the video's page.</summary>
		public bool IsObscured { get; set; }

		public override void Dispose()
		{
			Background?.ForEach(s => s.Dispose());
			PreviewImage?.Dispose();
		}
	}
}
