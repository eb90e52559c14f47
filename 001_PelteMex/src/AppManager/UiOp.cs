/*
 * Serves as the base for design-mode input operations. Every input, drag-drop and focus handler is
 * virtual and by default returns NotConsumed, does nothing or returns false, so a subclass
 * overrides only the events it handles. The static HitTestForParent looks for an atom that can
 * take a dragged atom as a child. Resizing a multi-selection takes two steps: BinSelections wraps
 * each selection and groups the wrappers into CenteringBins by shared parent. ResizeCenteringItems
 * then resizes each item alone or scales each bin as a unit, and afterwards tells the owner
 * through SelectionsUpdate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom;
using PelteMex.Rubicon;
using PelteMex.Rubicon.Design;

namespace PelteMex.AppManager
{
    public abstract class UiOp : Op
    {
        protected UiOp(DesignMode owner) : base(owner)
        {

        }

        public virtual void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {

        }

        public virtual OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnMouseDoubleClick(MouseEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnKeyPress(KeyPressEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnSysButtonDown(SysButton eBtn, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        /// <summary>
        /// Drag-drop is off by default, and the drag handlers below also report NotConsumed.
        /// </summary>
        public virtual bool SupportDragDrop()
        {
            return false;
        }

        public virtual OpResult OnDragEnter(DragEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnDragOver(DragEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnDragDrop(DragEventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnDragLeave(EventArgs e, ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual OpResult OnLostFocus(ref IOp newOp)
        {
            return OpResult.NotConsumed;
        }

        public virtual void Cancel(OpCancelReason reason)
        {

        }

        /// <summary>
        /// Returns null for a null parent; otherwise it returns whatever parent.HitTest finds at
        /// point. The required capabilities always include AcceptChildren, and the callback below
        /// filters the candidates.
        /// </summary>
        public static PelteMex.Atom.Atom HitTestForParent(PelteMex.Atom.Atom parent, Point point, Capability eCapabilities, Atom.Atom dragAtom, Atom.Atom.AtomCallbackDelegate eligibleParent)
        {
            if (parent == null)
            {
                return null;
            }
            Point atomPoint;
            atomPoint = new Point();
            // AcceptChildren is always added to whatever capabilities the caller asks for, so a
            // candidate parent must be able to take children.
            eCapabilities = eCapabilities | Capability.AcceptChildren;
            return parent.HitTest(point, ref atomPoint, eCapabilities, HitTestContext.Unspecified, delegate (Atom.Atom checkAtom)
            {
                // A candidate is rejected if it is the dragged atom itself, if it fails the
                // optional eligibleParent check (a null delegate means no extra check), or if it
                // refuses dragAtom through CanAddChild.
                return (checkAtom != dragAtom) && ((eligibleParent == null) || eligibleParent(checkAtom)) && checkAtom.CanAddChild(dragAtom);
            });
        }

        /// <summary>
        /// Returns false and changes nothing if any argument is null. Otherwise it appends to items
        /// and bins without clearing them, and returns true. For example, selections A and B under
        /// parent P and C under Q give items [A,B,C] and two bins: one seeded from A that holds A
        /// and B, and one seeded from C.
        /// </summary>
        protected internal static bool BinSelections(DesignSelectionList selectionList, List<CenteringBin> bins, List<CenteringItem> items)
        {
            if (selectionList == null || bins == null || items == null)
            {
                return false;
            }

            // The set of items need to be separated so that items still in the
            // same bin as a result of resizing are handled together.

            int itemIndex;

            // Do the initial setup of items.
            for (itemIndex = 0; itemIndex < selectionList.Count; itemIndex++)
            {
                // Any entries already in items are also visited by the binning loop below, because
                // that loop runs over the whole list.
                items.Add(new DesignSelectionCenteringItem(selectionList[itemIndex]));
            }

            // Now create bins, first pass.
            for (itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                // Items given a bin by an earlier outer pass are skipped, so each item with no bin
                // at the start lands in exactly one bin.
                if (items[itemIndex].Bin == null)
                {
                    // Create a new bin and set it in the item.
                    CenteringBin bin = new CenteringBin(items[itemIndex].Atom);

                    bins.Add(bin);
                    items[itemIndex].SetBin(bin);

                    for (int checkedItemIndex = 0; checkedItemIndex < items.Count; checkedItemIndex++)
                    {
                        if (checkedItemIndex != itemIndex)
                        {
                            // Grouping compares Parent references, so atoms that all have a null
                            // parent also end up in one bin.
                            if (items[checkedItemIndex].Bin == null && items[checkedItemIndex].Atom.Parent == items[itemIndex].Atom.Parent)
                            {
                                items[checkedItemIndex].SetBin(items[itemIndex].Bin);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Ctrl held or a single item means each atom is resized on its own; otherwise each bin is
        /// scaled as a group. SelectionsUpdate runs after either path.
        /// </summary>
        protected void ResizeCenteringItems(List<CenteringBin> bins, List<CenteringItem> items, Point offset, ResizeMode resizeMode, bool ctrlState, bool shiftState)
        {
            if (ctrlState || items.Count == 1)
            {
                FreeResizeCenteringItems(items, offset, resizeMode, shiftState);
            }
            else
            {
                GroupResizeCenteringItems(bins, items, offset, resizeMode, shiftState);
            }
            _owner.SelectionsUpdate();
        }

        private void FreeResizeCenteringItems(List<CenteringItem> items, Point offset, ResizeMode resizeMode, bool shiftState)
        {
            int itemIndex;
            CenteringItem item;
            Atom.Atom atom;
            Rectangle rect = new Rectangle();

            for (itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                item = items[itemIndex];
                atom = item.Atom;

                // Atoms without Sizable are left untouched. offset is passed by ref and reused on
                // every pass, so any change ResizeRect makes to it carries into later items.
                if (atom.HasCapability(Capability.Sizable))
                {
                    atom.ResizeRect(item.BoundingBox, ref rect, ref offset, resizeMode, shiftState);
                    DoResize(item, rect);
                }
            }
        }

        private void GroupResizeCenteringItems(List<CenteringBin> bins, List<CenteringItem> items, Point offset, ResizeMode resizeMode, bool shiftState)
        {
            int binIndex;
            int itemIndex;
            CenteringBin bin;
            int minimumSize;
            Rectangle rectFirstPass = new Rectangle();

            for (binIndex = 0; binIndex < bins.Count; binIndex++)
            {
                bin = bins[binIndex];

                // Find the highest minumum size in this bin.
                minimumSize = 0;
                itemIndex = 0;
                for (; itemIndex < items.Count; itemIndex++)
                {
                    CenteringItem sel = items[itemIndex];
                    if (sel.Bin == bin &&
                       sel.Atom.HasCapability(Capability.Sizable))
                    {
                        if (sel.Atom.MinimumSize > minimumSize)
                        {
                            minimumSize = sel.Atom.MinimumSize;
                        }
                    }
                }

                // Determine the size of the encompassing rect of all the items in this bin.
                PelteMex.Atom.Atom.ResizeRect(bin.ExtentsRect, ref rectFirstPass, ref offset, resizeMode, shiftState, minimumSize);

                // Determine the x and y ratios.  Everything in the bin will be resized by this amount to maintain
                // relative sizes/spacing.
                float xRatio = 1.0f / items.Count;	// Default ratio, in case an element is 0 wide or high.
                // The default divides by the count of all items, not only those in this bin; with
                // 4 items the default is 0.25.
                float yRatio = 1.0f / items.Count;

                // For example, extents 200 wide resized to 300 gives xRatio 1.5.
                if (bin.ExtentsRect.Width > 0)
                {
                    xRatio = (float)rectFirstPass.Width / (float)bin.ExtentsRect.Width;
                }

                if (bin.ExtentsRect.Height > 0)
                {
                    yRatio = (float)rectFirstPass.Height / (float)bin.ExtentsRect.Height;
                }

                // Now resize the atoms in the current bin.
                itemIndex = 0;
                for (; itemIndex < items.Count; itemIndex++)
                {
                    CenteringItem item = items[itemIndex];
                    if (item.Bin == bin &&
                       item.Atom.HasCapability(Capability.Sizable))
                    {
                        Rectangle itemRect = item.BoundingBox;

                        int newWidth;
                        if (itemRect.Width > 0)
                        {
                            // With xRatio 1.5, a 40-wide item becomes 60. The width is truncated
                            // to an int here, while the position below is rounded.
                            newWidth = (int)((float)itemRect.Width * xRatio);
                        }
                        else
                        {
                            newWidth = (int)((float)rectFirstPass.Width * xRatio);
                        }

                        int newHeight;
                        if (itemRect.Height > 0)
                        {
                            newHeight = (int)((float)itemRect.Height * yRatio);
                        }
                        else
                        {
                            newHeight = (int)((float)rectFirstPass.Height * yRatio);
                        }

                        // Each item keeps its scaled distance from the bin's origin. For example,
                        // extents X 100, item X 140, new extents X 90 and ratio 1.5 give 90 + 40 ×
                        // 1.5 = 150.
                        Rectangle newRect = Rectangle.Round(new RectangleF(rectFirstPass.X + (itemRect.X - bin.ExtentsRect.X) * xRatio,
                            rectFirstPass.Y + (itemRect.Y - bin.ExtentsRect.Y) * yRatio,
                            newWidth,
                            newHeight));

                        // Grid snapping works in page coordinates. The rect goes from the parent's
                        // client space to screen to page, is snapped, and is then converted back.
                        if (_owner.DesignMngr.GridSnap && item.Atom.Parent != null)
                        {
                            Rectangle pageRect = newRect;
                            item.Atom.Parent.ClientToScreen(ref pageRect);
                            pageRect = _owner.ScreenToPage(pageRect);

                            int gridSize = _owner.DesignMngr.GridSize;
                            // Only edges that moved relative to the original box are snapped.
                            // Snapping X keeps the saved right edge fixed by recomputing the
                            // width.
                            if (newRect.X != itemRect.X)
                            {
                                int right = pageRect.Right;
                                pageRect.X = DesignSnap.SnapToGrid(pageRect.X, gridSize, DesignSnapType.Nearest);
                                pageRect.Width = right - pageRect.X;
                            }
                            if (newRect.Y != itemRect.Y)
                            {
                                int bottom = pageRect.Bottom;
                                pageRect.Y = DesignSnap.SnapToGrid(pageRect.Y, gridSize, DesignSnapType.Nearest);
                                pageRect.Height = bottom - pageRect.Y;
                            }
                            // The right edge is snapped after any X change, so the width is
                            // measured from the current, possibly snapped, X.
                            if (newRect.Right != itemRect.Right)
                            {
                                pageRect.Width = DesignSnap.SnapToGrid(pageRect.Right, gridSize, DesignSnapType.Nearest) - pageRect.X;
                            }
                            if (newRect.Bottom != itemRect.Bottom)
                            {
                                pageRect.Height = DesignSnap.SnapToGrid(pageRect.Bottom, gridSize, DesignSnapType.Nearest) - pageRect.Y;
                            }
                            // The inverse conversions return the rect to the parent's client
                            // space, which DoResize expects.
                            pageRect = _owner.PageToScreen(pageRect);
                            item.Atom.Parent.ScreenToClient(ref pageRect);
                            newRect = pageRect;
                        }

                        DoResize(item, newRect);
                    }
                }
            }
        }

        /// <summary>
        /// Only DesignSelectionCenteringItem entries are resized; any other CenteringItem type
        /// passes through without effect.
        /// </summary>
        private static void DoResize(CenteringItem item, Rectangle rect)
        {
            DesignSelectionCenteringItem designSelectionItem = item as DesignSelectionCenteringItem;
            if (designSelectionItem != null)
            {
                DoResize(designSelectionItem.Selection, rect);
            }
        }

        /// <summary>
        /// A selection with no atom is skipped. For a parented atom, the rect first goes through
        /// ValidateBoundingBox against the parent's ClientRect, and the result is applied with
        /// ResizeBoundingBox.
        /// </summary>
        private static void DoResize(DesignSelection sel, Rectangle rect)
        {
            if (sel.Atom == null)
            {
                return;
            }

            if (sel.Atom.Parent != null)
            {
                Atom.Atom.ValidateBoundingBox(ref rect, sel.Atom.Parent.ClientRect);
            }

            sel.Atom.ResizeBoundingBox(rect);
        }
    }
}
