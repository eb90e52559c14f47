/*
 * Arranges items into a two-dimensional grid by their on-screen position. BuildGridModel picks
 * items either by bin or by lock state and wraps each in a GridModelItem with row and column -1.
 * It sorts them top to bottom, then left to right. FindWithinThresholdRowCol then fills in row and
 * column indices, one row per recursive call. The array is sized from the largest indices found.
 * CenteringBin gathers a parent's client rectangle, and each CenteringItem.SetBin call grows the
 * bin's extents and count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.AppManager
{
	public class OpHelpers
	{
		/// <summary>
		/// Row membership is tested against a band from 5% to 95% of the seed item's height, so
		/// items that only graze its top or bottom edge are left for another row.
		/// </summary>
		protected static float _rangeStart =  0.05f;
		protected static float _rangeEnd   =  0.95f;

		private static int SortTLBR(GridModelItem item1, GridModelItem item2)
		{
			float X1 = item1.Item.BoundingBox.X;
			float Y1 = item1.Item.BoundingBox.Y;
			float X2 = item2.Item.BoundingBox.X;
			float Y2 = item2.Item.BoundingBox.Y;

			float diffY = Y1 - Y2;
			// BoundingBox is an integer Rectangle, so the differences are whole numbers; Y decides
			// first and X only breaks ties.
			if (diffY != 0) return (int)diffY;
			return (int)(X1 - X2);
		}

		private static int GetMaxRows(List<GridModelItem> scanItemList)
		{
			int maxRow = -1;

			foreach (GridModelItem gridItem in scanItemList)
			{
				if (gridItem.RowIndex > maxRow)
				{
					maxRow = gridItem.RowIndex;
				}
			}
			// Returns the highest index plus one, the size the array dimension needs; an empty
			// list gives 0.
			return maxRow + 1;
		}

		private static int GetMaxCols(List<GridModelItem> scanItemList)
		{
			int maxCol = -1;

			foreach (GridModelItem gridItem in scanItemList)
			{
				if (gridItem.ColIndex > maxCol)
				{
					maxCol = gridItem.ColIndex;
				}
			}
			return maxCol + 1;
		}

		public static GridModelItem[,] BuildGridModel(List<CenteringItem> items, CenteringBin bin)
		{
			List<GridModelItem> scanItemList = new List<GridModelItem>();
			foreach (CenteringItem item in items)
			{
				if (item.Bin == bin)
				{
					scanItemList.Add(new GridModelItem(-1, -1, item));
				}
			}

			//Sort scan list Top-Left to Bottom-Right
			scanItemList.Sort(SortTLBR);

			// The first item after sorting is the topmost one, leftmost among equals, and it seeds
			// row 0; the recursion assigns every other item a row and column.
			FindWithinThresholdRowCol(scanItemList, scanItemList[0], 0);

			int maxRow = GetMaxRows(scanItemList);
			int maxCol = GetMaxCols(scanItemList);

			// Rows can hold different numbers of items, so cells past a short row's last column
			// stay null.
			GridModelItem[,] gridModelItems = new GridModelItem[maxRow, maxCol];
			foreach (GridModelItem gridItem in scanItemList)
			{
				gridModelItems[gridItem.RowIndex, gridItem.ColIndex] = gridItem;
			}
			return gridModelItems;
		}

		/// <summary>
		/// Each atom is wrapped in a new CenteringItem with no bin; locked atoms are skipped unless
		/// allowLocked is true.
		/// </summary>
		public static GridModelItem[,] BuildGridModel(List<Atom.Atom> items, bool allowLocked)
		{
			List<GridModelItem> scanItemList = new List<GridModelItem>();
			foreach (Atom.Atom item in items)
			{
				if (allowLocked || item.Locked == false)
				{
					scanItemList.Add(new GridModelItem(-1, -1, new CenteringItem(item)));
				}
			}

			//Sort scan list Top-Left to Bottom-Right
			scanItemList.Sort(SortTLBR);

			FindWithinThresholdRowCol(scanItemList, scanItemList[0], 0);

			int maxRow = GetMaxRows(scanItemList);
			int maxCol = GetMaxCols(scanItemList);

			GridModelItem[,] gridModelItems = new GridModelItem[maxRow, maxCol];
			foreach (GridModelItem gridItem in scanItemList)
			{
				gridModelItems[gridItem.RowIndex, gridItem.ColIndex] = gridItem;
			}
			return gridModelItems;
		}

		/// <summary>
		/// Find all items in a given row and give them a column index
		/// </summary>
		private static void FindWithinThresholdRowCol(List<GridModelItem> scanItemList, GridModelItem item, int row)
		{
			if (item == null)
				return;
			if (scanItemList == null)
				return;

			item.RowIndex = row;
			int y = item.Item.BoundingBox.Y;
			int h = item.Item.BoundingBox.Height;
			// Worked example: y=100 and h=40 give top=102 and bottom=138.
			int top = (int)((float)y + (float)h * _rangeStart);
			int bottom = (int)((float)y + (float)h * _rangeEnd);

			foreach (GridModelItem gridItem in scanItemList)
			{
				if (gridItem.RowIndex == -1)
				{
					RectangleF itemRect = gridItem.Item.BoundingBox;
					// The test rectangle takes the candidate's own X and width, so only vertical
					// overlap with the band matters. A candidate that merely touches the band
					// gives a zero-height intersection, which counts as empty.
					RectangleF boundsRect = new RectangleF(itemRect.X, top,
						itemRect.Width, (bottom - top));
					RectangleF isectRect = RectangleF.Intersect(itemRect, boundsRect);
					if (!isectRect.IsEmpty)
					{
						gridItem.RowIndex = row;
					}
				}
			}

			// A row member whose top lies at or below another member's bottom is released to -1.
			// Example: with seed A at y=0 and h=100, B at y=10 and h=20 and C at y=40 both overlap
			// the band, but C.Y 40 >= 30, so C waits for a later row.
			for (int idx = 0; idx < scanItemList.Count; idx++)
			{
				if (scanItemList[idx].RowIndex == row)
				{
					for (int j = 0; j < scanItemList.Count; j++)
					{
						if (scanItemList[j].RowIndex == row && scanItemList[j] != scanItemList[idx])
						{
							RectangleF rect1 = scanItemList[idx].Item.BoundingBox;
							RectangleF rect2 = scanItemList[j].Item.BoundingBox;

							if (rect2.Y >= rect1.Y + rect1.Height)
							{
								scanItemList[j].RowIndex = -1;
							}
						}
					}
				}
			}
			// A member lying wholly inside another member's box is also released, so nested items
			// land in a later row instead of sharing this one.
			for (int idx = 0; idx < scanItemList.Count; idx++)
			{
				if (scanItemList[idx].RowIndex == row)
				{
					for (int j = 0; j < scanItemList.Count; j++)
					{
						if (scanItemList[j].RowIndex == row && scanItemList[j] != scanItemList[idx])
						{
							RectangleF rect1 = scanItemList[idx].Item.BoundingBox;
							RectangleF rect2 = scanItemList[j].Item.BoundingBox;

							if (rect1.Contains(rect2))
							{
								scanItemList[j].RowIndex = -1;
							}
						}
					}
				}
			}

			List<GridModelItem> rowItems = new List<GridModelItem>();
			foreach (GridModelItem gridItem in scanItemList)
			{
				if (gridItem.RowIndex == row)
				{
					rowItems.Add(gridItem);
				}
			}
			if (rowItems.Count > 0)
			{
				// The surviving row members are numbered 0, 1, 2 and so on from left to right as
				// their column indices.
				rowItems.Sort(delegate (GridModelItem item1, GridModelItem item2)
				{
					float X1 = item1.Item.BoundingBox.X;
					float X2 = item2.Item.BoundingBox.X;
					return (int)X1 - (int)X2;
				});

				for (int idx = 0; idx < rowItems.Count; idx++)
				{
					rowItems[idx].ColIndex = idx;
				}
			}

			// The first still-unassigned item in sorted order is the topmost one left, and it
			// seeds the next row. The return makes one recursive call per row, so the recursion is
			// as deep as the grid has rows.
			foreach (GridModelItem gridItem in scanItemList)
			{
				if (gridItem.RowIndex == -1)
				{
					FindWithinThresholdRowCol(scanItemList, gridItem, row + 1);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Pairs an item with its grid coordinates; -1 in either index marks it as not yet placed.
	/// </summary>
	public class GridModelItem
	{
		public int RowIndex { get; set; }
		public int ColIndex { get; set; }
		public CenteringItem Item { get; set; }

		public GridModelItem(int rowIdx, int colIdx, CenteringItem inputItem)
		{
			RowIndex = rowIdx;
			ColIndex = colIdx;
			Item = inputItem;
		}
	}

	public class CenteringBin
	{
		public AtomOpen Parent;
		public Rectangle ClientRect;
		public Rectangle ExtentsRect;
		public int Count;

		/// <summary>
		/// The client rectangle comes from the parent when there is one, otherwise from the main
		/// window. ExtentsRect and Count start empty and grow only through CenteringItem.SetBin.
		/// </summary>
		public CenteringBin(Atom.Atom child)
		{
			Parent = child.Parent;
			if (Parent != null)
			{
				ClientRect = Parent.ClientRect;
			}
			else
			{
				ClientRect = child.MainWindow.ClientRect;
			}
		}

	}

	public class CenteringItem
	{

		public Atom.Atom Atom;
		public CenteringBin Bin;
		public Rectangle BoundingBox;

		public CenteringItem(Atom.Atom atom)
		{
			Atom = atom;
			Bin = null;
			// Rectangle is a struct, so this is a snapshot taken at construction, and later
			// changes to the atom's bounds are not seen here.
			BoundingBox = Atom.BoundingBox;
		}

		public void SetBin(CenteringBin bin)
		{
			Bin = bin;
			if (Bin != null)
			{
				// The first item sets the extents directly, because a union with the empty
				// rectangle at (0,0) would stretch the extents out to the origin.
				if (Bin.ExtentsRect.IsEmpty)
				{
					Bin.ExtentsRect = BoundingBox;
				}
				else
				{
					Bin.ExtentsRect = Rectangle.Union(Bin.ExtentsRect, BoundingBox);
				}
				// Count goes up on each call with a non-null bin, so calling SetBin twice for the
				// same item counts it twice.
				Bin.Count++;
			}
		}
	}
}
