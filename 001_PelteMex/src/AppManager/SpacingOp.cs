/*
 * Evens out, widens, narrows or closes the gaps between selected atoms along one axis. Execute
 * cancels when there is no owner or no more than two selections; otherwise it runs DoSpacing, then
 * marks the selections dirty and refreshes them, returning Undoable. DoSpacing groups the
 * selections with UiOp.BinSelections and sorts the items by left edge for horizontal types or by
 * top edge for the rest. For each bin holding at least three items that pass the position
 * capability check, it calls SpacingMakeSame, SpacingAdjust or RemoveSpacing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager;

public class SpacingOp : Op
{
    /// <summary>
    /// Items whose atoms fail HasCapability with these flags are left out of every bin and keep
    /// their positions.
    /// </summary>
    protected static Capability _positionCaps = Capability.Movable | Capability.Selectable;

    protected SpacingType _type;

    public SpacingOp(DesignMode owner, SpacingType type) : base(owner)
    {
        _type = type;
    }

    #region Op methods

    public override string Name => "Spacing " + _type.ToString();

    public override OpResult Execute()
    {
        if (_owner is null)
            return OpResult.Cancel;
        if (_owner.SelectionList.Count <= 2)
            return OpResult.Cancel;

        DoSpacing(_type);

        _owner.MakeSelectionsDirty();
        _owner.SelectionsUpdate();

        return OpResult.Undoable;

    }
    #endregion

    #region misc support
    protected void DoSpacing(SpacingType type)
    {
        List<CenteringBin> bins = [];
        List<CenteringItem> items = [];
        bool horizontal = false;
        if (type == SpacingType.HorzSame || type == SpacingType.HorzInc || type == SpacingType.HorzDec || type == SpacingType.HorzRemove)
        {
            horizontal = true;
        }
        UiOp.BinSelections(_owner.SelectionList, bins, items);
        // Sorts ascending by the leading edge; List.Sort is not stable, so items sharing that edge
        // may land in either order.
        items.Sort(
            delegate(CenteringItem a, CenteringItem b)
            {
                if (horizontal)
                {
                    if (a.BoundingBox.X < b.BoundingBox.X)
                    {
                        return -1;
                    }

                    if (a.BoundingBox.X > b.BoundingBox.X)
                    {
                        return 1;
                    }
                }
                else
                {
                    if (a.BoundingBox.Y < b.BoundingBox.Y)
                    {
                        return -1;
                    }

                    if (a.BoundingBox.Y > b.BoundingBox.Y)
                    {
                        return 1;
                    }
                }

                return 0;
            }
        );

		// Items were sorted once as a whole, so each bin's list comes out already in edge order.
		for (int binCount = 0; binCount < bins.Count; binCount++)
        {
            int itemCount;
            CenteringBin bin = bins[binCount];
            List<CenteringItem> binItems = [];
            for (itemCount = 0; itemCount < items.Count; itemCount++)
            {
                CenteringItem item = items[itemCount];
                if (item.Bin == bin && item.Atom.HasCapability(_positionCaps))
                {
                    binItems.Add(item);
                }
            }

            // Bins with fewer than three qualifying items are left untouched, which also keeps the
            // divisor in SpacingMakeSame at two or more.
            if (binItems.Count >= 3)
            {
                //this is the one that moves them as required:
                if (type == SpacingType.HorzSame)
                {
                    SpacingMakeSame(bin, binItems, horizontal);
                }
                else if (type == SpacingType.HorzInc)
                {
                    SpacingAdjust(binItems, true, horizontal);
                }
                else if (type == SpacingType.HorzDec)
                {
                    SpacingAdjust(binItems, false, horizontal);
                }
                else if (type == SpacingType.HorzRemove)
                {
                    RemoveSpacing(binItems, horizontal);
                }
                else if (type == SpacingType.VertSame)
                {
                    SpacingMakeSame(bin, binItems, horizontal);
                }
                else if (type == SpacingType.VertInc)
                {
                    SpacingAdjust(binItems, true, horizontal);
                }
                else if (type == SpacingType.VertDec)
                {
                    SpacingAdjust(binItems, false, horizontal);
                }
                else if (type == SpacingType.VertRemove)
                {
                    RemoveSpacing(binItems, horizontal);
                }
            }
        }

        return;
    }

	/// <summary>
	/// Shifts item i by 5*i pixels, positive for inc and negative otherwise, so each gap changes by
	/// 5 while the first item stays put. For example, with horizontal dec, X 0, 50, 100 and width
	/// 48: item 1 aims at 45 but is pushed to the previous right edge 48, and item 2 aims at 90 but
	/// is pushed to 96.
	/// </summary>
	internal void SpacingAdjust(List<CenteringItem> items, bool inc, bool horizontal)
	{
		const int inc_step = 5;
		int nStep = inc_step * (inc ? 1 : -1);

		const int firstIndex = 1;

		for (int itemCount = firstIndex; itemCount < items.Count; itemCount++)
		{
			Atom.Atom atom = items[itemCount].Atom;
			Atom.Atom prevAtom = items[itemCount - 1].Atom;

			int targetX = atom.BoundingBox.X;
			int targetY = atom.BoundingBox.Y;

			int nInc = nStep * itemCount;

			if (horizontal)
			{
				targetX += nInc;
				// The previous atom's box is the one already moved in this loop, so no item is
				// placed before its predecessor's far edge ahead of validation.
				if (targetX < prevAtom.BoundingBox.Right)
				{
					targetX = prevAtom.BoundingBox.Right;
				}
			}
			else
			{
				targetY += nInc;
				if (targetY < prevAtom.BoundingBox.Bottom)
				{
					targetY = prevAtom.BoundingBox.Bottom;
				}
			}

			Rectangle newRect = atom.BoundingBox;
			newRect.X = targetX;
			newRect.Y = targetY;
			// The moved box goes through ValidateBoundingBox against the parent's client area
			// before it is assigned.
			Atom.Atom.ValidateBoundingBox(ref newRect, atom.Parent.ClientRect);
			atom.BoundingBox = newRect;
		}
	}

	/// <summary>
	/// Packs the items edge to edge from the first item's position. For example, horizontal widths
	/// 40, 30, 20 with the first at X 10 give new X values of 10, 50, 80.
	/// </summary>
	internal void RemoveSpacing(List<CenteringItem> items, bool horizontal)
	{
		int newX = items[0].BoundingBox.X;
		int newY = items[0].BoundingBox.Y;

		for (int i = 0; i < items.Count; i++)
		{
			CenteringItem item = items[i];
			if (horizontal)
			{
				item.Atom.BoundingBox = new Rectangle(newX, item.Atom.BoundingBox.Y, item.Atom.BoundingBox.Width, item.Atom.BoundingBox.Height);
				newX += item.Atom.BoundingBox.Width;
			}
			else
			{
				item.Atom.BoundingBox = new Rectangle(item.Atom.BoundingBox.X, newY, item.Atom.BoundingBox.Width, item.Atom.BoundingBox.Height);
				newY += item.Atom.BoundingBox.Height;
			}
		}
	}

	/// <summary>
	/// Spreads items from the extent's left or top edge with equal gaps, where gap = (extent size -
	/// sum of sizes) / (count - 1), truncated. For example, an extent width of 205 with three
	/// widths of 40 gives a gap of 85/2 = 42, so X is 0, 82, 164, ending one pixel short. Both gaps
	/// are computed; only the one for the chosen axis is used.
	/// </summary>
	internal void SpacingMakeSame(CenteringBin bin, List<CenteringItem> items, bool horizontal)
	{
        int totalWidth = 0;
        int totalHeight = 0;
        
        for (int i = 0; i < items.Count; i++)
        {
            totalWidth += items[i].BoundingBox.Width;
            totalHeight += items[i].BoundingBox.Height;
        }

        int spacing = (bin.ExtentsRect.Width - totalWidth) / (items.Count - 1);
		
        int vertSpacing = (bin.ExtentsRect.Height - totalHeight) / (items.Count - 1);

		int nX = bin.ExtentsRect.X;
		int nY = bin.ExtentsRect.Y;

		for (int i = 0; i < items.Count; i++)
		{
			CenteringItem item = items[i];
			if (horizontal)
			{
				item.Atom.BoundingBox = new Rectangle(nX, item.Atom.BoundingBox.Y, item.Atom.BoundingBox.Width, item.Atom.BoundingBox.Height);
				nX += item.Atom.BoundingBox.Width + spacing;
			}
			else
			{
				item.Atom.BoundingBox = new Rectangle(item.Atom.BoundingBox.X, nY, item.Atom.BoundingBox.Width, item.Atom.BoundingBox.Height);
				nY += item.Atom.BoundingBox.Height + vertSpacing;
			}
		}
	}
	#endregion
}
