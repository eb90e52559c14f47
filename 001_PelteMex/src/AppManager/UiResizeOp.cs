/*
 * Resizes the current selection interactively while the mouse is dragged. The constructor fixes a
 * start point on the grabbed handle's edge in page coordinates and groups the selection into bins
 * once, so every later step reuses those bins. Each mouse move passes the offset from that start
 * point to ResizeCenteringItems along with the Shift and Ctrl flags, and a change in those keys
 * replays the last point. Mouse up calls AfterResize on every item and lays out auto-arrange
 * parents again. Escape restores the sizes by resizing with zero offset.
 */
using System.Collections.Generic;
using System.Drawing;

using PelteMex.Atom;
using PelteMex.Core;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

using PelteMex.Rubicon.Drawing.CoordinateConversion;

using RubiconInterface;

namespace PelteMex.AppManager
{
    public class UiResizeOp : UiOp
    {
        protected ResizeMode _resizeMode;
        protected Point      _startPoint;
        protected Point      _curPoint;
        protected bool       _resizing;
        protected bool       _shiftState;
        protected bool       _ctrlState;

        private List<CenteringBin>  _bins;
        private List<CenteringItem> _items;

        public UiResizeOp(DesignMode owner, ResizeMode mode, Point p, Atom.Atom curAtom) : base(owner)
        {
            _resizeMode = mode;
            // The atom's screen rectangle is converted to page coordinates so that the start point
            // is in the same space as later mouse positions.
            RectangleF rect = _owner.ScreenToPageF(CoordinateConverter.ScreenRectF(curAtom));

            _startPoint = Point.Round(GetResizeStartPoint(mode, p, rect));
            _resizing   = false;
            UpdateShiftState(false);
            _bins       = new List<CenteringBin>();
            _items      = new List<CenteringItem>();
            UiOp.BinSelections(_owner.SelectionList, _bins, _items);

            if(_owner.SelectionList.Count > 1)
                _owner.SetStatusText("Drag to resize objects.  <Shift> to resize proportionally.  <Ctrl> to resize individually.", StatusTextType.Permanent);
            else
                _owner.SetStatusText("Drag to resize object.  <Shift> to resize proportionally.", StatusTextType.Permanent);
        }

        /// <summary>
        /// For a corner handle both coordinates come from the rectangle's corner. For an edge
        /// handle only the edge coordinate comes from the rectangle and the other one from the
        /// pointer, so ResizeN, for example, fixes Y at the top edge and keeps the click's X.
        /// </summary>
        private static PointF GetResizeStartPoint(ResizeMode mode, Point p, RectangleF atomPageRect)
        {
            return mode switch
            {
                ResizeMode.ResizeNW => atomPageRect.Location,
                ResizeMode.ResizeN  => new PointF(p.X, atomPageRect.Y),
                ResizeMode.ResizeNE => new PointF(atomPageRect.Right, atomPageRect.Y),
                ResizeMode.ResizeE  => new PointF(atomPageRect.Right, p.Y),
                ResizeMode.ResizeSE => new PointF(atomPageRect.Right, atomPageRect.Bottom),
                ResizeMode.ResizeS  => new PointF(p.X, atomPageRect.Bottom),
                ResizeMode.ResizeSW => new PointF(atomPageRect.X, atomPageRect.Bottom),
                ResizeMode.ResizeW  => new PointF(atomPageRect.X, p.Y),
                _             => p,
            };
        }

        public override string Name
        {
            get
            {
                return "Resize";
            }
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            _resizing           = true;
            // A pointer in line with the start point forces a resize even when the offset is zero.
            bool resizeStraight = (e.Y == _startPoint.Y) || (e.X == _startPoint.X);
            DoResize(e.Location, resizeStraight);
            return OpResult.InProgress;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            _owner.MakeSelectionsDirty();
            FinalizeItems();
            return OpResult.Success;
        }

        private void FinalizeItems()
        {

            foreach (CenteringItem item in _items)
            {
                if (item.Atom != null)
                    item.Atom.AfterResize();
            }
            foreach (CenteringBin bin in _bins)
            {
                if (bin.Parent != null && bin.Parent.IsAutoArrange()) // BinSelections() accounts for auto arrange when forming bins.  So to hit that case we must check the parent to know if it's auto-arrange
                    bin.Parent.LayoutChildren();
            }
            _owner.SelectionsUpdate();
        }

        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (e.KeyCode == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Escape)
            {
                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Error;
            }
            else
                UpdateShiftState(true);

            return OpResult.InProgress;
        }

        public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            UpdateShiftState(true);
            return OpResult.InProgress;
        }

        public override void Cancel(OpCancelReason reason)
        {
            if (_resizing)
                // canceling the resize is the same as a resize with 0 delta
                DoResize(_startPoint, true);
        }

        /// <summary>
        /// Reads the global modifier keys. It resizes again only when Shift or Ctrl actually
        /// changed and a drag has begun; the constructor passes false to record the initial keys
        /// only.
        /// </summary>
        protected void UpdateShiftState(bool doResize)
        {
            bool shift = (((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & (int)PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Shift)   != 0);
            bool ctrl  = (((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & (int)PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Control) != 0);
            if (shift != _shiftState || ctrl != _ctrlState)
            {
                _shiftState = shift;
                _ctrlState = ctrl;
                if (doResize && _resizing)
                {
                    DoResize(_curPoint, true);
                }
            }
        }

        protected void DoResize(Point p, bool force)
        {
            // The point is stored before snapping, so a later modifier change or cancel replays
            // what the pointer actually did.
            _curPoint = p;

            // if we're in grid snapping, snap the coordinates after converting to value consistant with grid.
            _owner.SnapToGrid(ref p);

            // The offset is measured against the fixed start point, not the previous move, so each
            // call recomputes sizes from the drag origin.
            Point delta = new Point(p.X - _startPoint.X, p.Y - _startPoint.Y);

            if (delta.X == 0 && delta.Y == 0 && !force) return;

            ResizeCenteringItems(_bins, _items, delta, _resizeMode, _ctrlState, _shiftState);
            _owner.SetCoordinateText(default);
        }
    }
}
