using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Rubicon
{
	/// <summary>
	/// Generates compressed thumbnails (40x40).
	/// </summary>
	public interface IThumbnailGeneratorService
	{
		/// <summary>
		/// Generates a thumbnail from an array of atom render data.
		/// Implementation should take the viewing rect (0,0, AtomRenderData.Size.Width, AtomRenderData.Size.Height),
		/// rotate the data a flattened set, scale the flattened set coordinates to fit within 40x40 and then
		/// draw the set to a 40x40 image. The result should be compressed to some commonly readable format in C#.
		/// </summary>
		byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression);
	}
}
