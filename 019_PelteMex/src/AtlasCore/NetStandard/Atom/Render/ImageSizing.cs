/*
 * Fills in missing target dimensions from the current image. A non-positive side is scaled from
 * the other side, and if both are non-positive both are copied.
 */
using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

public static class ImageSizing
{
	public static void CalcNewSize(IImage current, ref int width, ref int height)
	{
		if (width <= 0 && height <= 0)
		{
			width = current.Width;
			height = current.Height;
		}
		else if (width <= 0)
		{
			// Example: on a 200x100 image, height 50 gives width 50*200/100 = 100, and the int
			// cast truncates any fraction.
			width = (int)((float)(height * current.Width) / current.Height);
		}
		else if (height <= 0)
		{
			height = (int)((float)(width * current.Height) / current.Width);
		}
	}
}
