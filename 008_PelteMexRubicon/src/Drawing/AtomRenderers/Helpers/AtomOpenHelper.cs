using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
	/// <summary>
	/// Grid lines of containers laid out as a fixed grid: one dotted outline per cell, placed the
	/// way the container lays out its cells.
	/// </summary>
	public static class AtomOpenHelper
	{
		/// <summary>
		/// Grid lines show for a grid of more than one cell whose lines are visible: always, or
		/// in Design mode on screen when they are shown only while designing.
		/// </summary>
		public static bool ShouldDrawGridLines(AtomOpen atom, AtomDC dc)
		{
			if (atom.LayoutType != AtomLayoutType.Grid || atom.GridRows * atom.GridColumns <= 1)
			{
				return false;
			}

			switch (atom.GridLinesVisible)
			{
				case AtomOptionVisibility.Always:
					return true;
				case AtomOptionVisibility.DesignOnly:
					return atom.Mode == ApplicationMode.Design && !dc.IsPrintDc;
				default:
					return false;
			}
		}

		/// <summary>
		/// The cell outlines in the atom's local space. Cells are as wide and high as the atom's
		/// grid cells and are separated by the grid margin; the grid is centred in the client area
		/// left after the scroll bars, as the atom centres it.
		/// </summary>
		public static List<IDrawShape> DrawGridLines(AtomOpen atom)
		{
			var shapes = new List<IDrawShape>();
			int rows = atom.GridRows, cols = atom.GridColumns, margin = atom.GridMargin;
			int cellWidth = atom.GridColWidth, cellHeight = atom.GridRowHeight;
			if (rows < 1 || cols < 1 || cellWidth <= 0 || cellHeight <= 0)
			{
				return shapes;
			}

			Rectangle client = atom.ClientRect;
			int width = client.Width, height = client.Height;
			// The scroll bars are drawn with the children and take their strip off the grid area.
			foreach (DvScrollBar bar in atom.ChildrenForDrawing.OfType<DvScrollBar>())
			{
				if (bar.HasStyle(DvScrollBar.ScrollStyle.Vertical))
				{
					width -= bar.BoundingBox.Width;
				}
				else
				{
					height -= bar.BoundingBox.Height;
				}
			}

			int x0 = client.X + (width - (cellWidth * cols + (cols - 1) * margin)) / 2;
			int y0 = client.Y + (height - (cellHeight * rows + (rows - 1) * margin)) / 2;
			var pen = new Pen(Color.Gray, 1, ThemeLineStyle.SquareDot);
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < cols; col++)
				{
					var cell = new Rectangle(x0 + col * (cellWidth + margin), y0 + row * (cellHeight + margin), cellWidth, cellHeight);
					shapes.Add(new RectDrawShape(cell, pen));
				}
			}
			return shapes;
		}
	}
}
