/*
 * Copies a chosen atom into either a rectangular grid or a ring around the atom, with a live
 * preview while the user drags. A mouse press on a non-page atom runs StartDrag, which selects the
 * atom and records its screen geometry and coordinate offsets. Once the pointer moves more than
 * five pixels, each move runs CalculatePositions, which fills _items with screen positions and
 * sends them to the renderer in a SprayCommand. Key presses change spacing or copy count, and
 * Shift or Ctrl changes trigger a forced recalculation. On mouse up, DoDone clones the atom at
 * every stored position; Cancel puts back the atom that circular mode moves onto the ring.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.AppManager
{
    #region Array Op

    public class UiArrayOp : UiSelectionOp
    {
        protected const int _spacingMin = 0;
        protected const int _spacingMax = 50;
        /// <summary>
        /// Distance in pixels on either axis that the pointer must exceed, measured from the press
        /// point, before dragging starts.
        /// </summary>
        protected const int _minDragDelta = 5;

        /// <summary>
        /// Bits tested against KeyState.ModifierKeys to read Shift and Ctrl without needing a key
        /// event.
        /// </summary>
        private const int ShiftKeyMask = 0x10000;
        private const int ControlKeyMask = 0x20000;

        protected Type _type;
        protected bool _selected;

        protected Atom.Atom _atom;
        /// <summary>
        /// Screen rectangle of the source atom at drag start. All grid and ring positions are
        /// measured from it.
        /// </summary>
        protected Rectangle _atomRect;
        protected Point _atomOrigCenter;
        /// <summary>
        /// Bounding-box location before circular mode moves the atom onto the ring. Cancel restores
        /// it.
        /// </summary>
        protected Point _atomOrigPoint;
        protected Rectangle _parentRect;
        /// <summary>
        /// Parent's screen rectangle shrunk by the parent's client offset on every side. The
        /// pointer and ring positions are held inside it.
        /// </summary>
        protected Rectangle _clientRect;
        /// <summary>
        /// Screen position of the parent's client origin. Subtracting it turns a screen position
        /// into the atom's bounding-box coordinates.
        /// </summary>
        protected Point _parentOfs;
        /// <summary>
        /// The same kind of offset for the grandparent. It is subtracted from candidate rectangles
        /// before they are passed to the parent's HitTest.
        /// </summary>
        protected Point _intersectOfs;

        /// <summary>
        /// Preview positions in screen coordinates, never including the source atom's own cell.
        /// Rebuilt on every recalculation and used by DoDone to place clones.
        /// </summary>
        protected List<ArrayOpItem> _items;
        /// <summary>
        /// Grid size from the last recalculation, so an unforced call can skip rebuilding when the
        /// size has not changed.
        /// </summary>
        protected int _curRows;
        protected int _curCols;
        protected bool _noIntersections;
        /// <summary>
        /// Step in radians that the ring's start angle is rounded to, unless Ctrl is held.
        /// </summary>
        protected float _snapAngle;

        /// <summary>
        /// These are static, so spacing and copy count carry over from one spray op to the next.
        /// </summary>
        protected static int _spacingX = 10;
        protected static int _spacingY = 10;
        protected static int _circularObjs = 6;
        protected int _circularObjsMin = 3;
        protected int _circularObjsMax = 12;

        protected bool _ctrlState;

        protected Point _startPoint;
        protected bool _dragging;


        public enum Type
        {
            Rectangular,
            Circular
        }

        /// <summary>
        /// Setter clamps to 0..300, so -5 is stored as 0 and 400 as 300.
        /// </summary>
        public static int SpraySpacingX
        {
            get { return _spacingX; }
            set
            {
                if (value < 0.0)
                    value = 0;
                if (value > 300.0)
                    value = 300;
                _spacingX = value;
            }
        }
        public static int SpraySpacingY
        {
            get { return _spacingY; }
            set
            {
                if (value < 0.0)
                    value = 0;
                if (value > 300.0)
                    value = 300;
                _spacingY = value;
            }
        }

        /// <summary>
        /// Modifier state is read here with doResize false because no geometry has been recorded
        /// yet to recalculate.
        /// </summary>
        public UiArrayOp(DesignMode owner, Type type)
            : base(owner, false, null)
        {
            _type = type;
            _selected = false;
            _dragging = false;
            _items = new List<ArrayOpItem>();
            UpdateShiftState(false);

            if (_type == Type.Rectangular)
            {
                _owner.SetStatusText("Drag array of objects.  <Shift> to exclude intersections.  <+/-> to change spacing.",
                                     StatusTextType.UserNotification);
            }
            else if (_type == Type.Circular)
            {
                _owner.SetStatusText(
                    "Drag array of objects.  <Shift> to exclude intersections.  <+/-> to change number of copies.  <Ctrl> any angle.",
                                     StatusTextType.UserNotification);
            }
        }

        public override string Name
        {
            get
            {
                if (_type == Type.Circular)
                    return "Circular Spray";
                else
                    return "Spray";
            }
        }

        /// <summary>
        /// Only a non-null, non-page atom starts the op. The press point is stored in screen
        /// coordinates to match later moves.
        /// </summary>
        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if (_curAtom != null && _curAtom is not PelteMex.Atom.Page)
            {
                _startPoint = _owner.PageToScreen(e.Location);
                StartDrag(_curAtom);
            }
            return OpResult.None;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            // Until StartDrag has marked an atom selected, movement is handled by the base
            // selection op.
            if (!_selected)
                return base.OnMouseMove(e, ref newOp);

            Point p = _owner.PageToScreen(e.Location);

            if (!_dragging)
            {
                // Example: with a press at (100,100), a move to (104,106) starts dragging because
                // dy is 6 and 6 > 5.
                if (Math.Abs(p.X - _startPoint.X) > _minDragDelta || Math.Abs(p.Y - _startPoint.Y) > _minDragDelta)
                {
                    _dragging = true;
                    if (_type == Type.Circular)
                    {
                        // In circular mode the source atom itself becomes the first ring position
                        // and moves, so its selection is dropped during the drag. Cancel and
                        // DoDone add it back.
                        _owner.SelectionsRemoveAll(true); // remove the _atom selection
                    }
                }
            }

            if (_dragging)
            {
                _curPoint = p;
                // Unforced, so in rectangular mode the preview is rebuilt only when the row or
                // column count changes.
                CalculatePositions(p, false);
            }
            
            return OpResult.None;
        }
        
        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            // With no positions there is nothing to create. The argument-less SprayCommand still
            // clears the preview.
            if (_items.Count <= 0)
            {
                _owner.AtomCommander.SendCommandAsync( new SprayCommand() );  // reset any temporary drawing elements.
                return OpResult.Cancel;
            }

            DoDone();
            _owner.AtomCommander.SendCommandAsync( new SprayCommand() );  // reset any temporary drawing elements.
            return OpResult.Do;
        }

        public override OpResult OnKeyPress(KeyPressEventArgs e, ref IOp newOp)
        {
            if (!_selected || !_dragging)
                return OpResult.None;

            int incr = 0;

            // Each pair is one key with and without Shift, so either gives the same step.
            if (e.KeyChar == '+' || e.KeyChar == '=')
                incr = 1;
            else if (e.KeyChar == '-' || e.KeyChar == '_')
                incr = -1;

            if (incr != 0)
            {
                if (_type == Type.Rectangular)
                {
                    if (_spacingX + incr >= 0 && _spacingX + incr <= _spacingMax)
                        _spacingX += incr;
                    if (_spacingY + incr >= 0 && _spacingY + incr < _spacingMax)
                        _spacingY += incr;
                }
                else if (_type == Type.Circular)
                {
                    // Copy count stays within 3..12. For example, '+' at 12 leaves it unchanged,
                    // but the forced recalculation below still runs.
                    if (_circularObjs + incr >= _circularObjsMin && _circularObjs + incr <= _circularObjsMax)
                    {
                        _circularObjs += incr;
                        if (_type == Type.Circular)
                            CalcSnapAngle();
                    }
                }

                // Forced because spacing or count changed even though the pointer did not move.
                CalculatePositions(_curPoint, true);
            }

            return OpResult.None;
        }

        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            // Escape cancels at any stage, even before a drag has started.
            if (e.KeyCode == AtlasCore.Base.RubiconRefactorInterfaces.Keys.Escape)
            {
                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Cancel;
            }

            if (!_selected || !_dragging)
                return OpResult.None;

            // A Shift or Ctrl press reaches the op only as a key event, so the modifiers are
            // re-read here and in OnKeyUp.
            UpdateShiftState(true);
            return OpResult.None;
        }

        public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            if (!_selected || !_dragging)
                return OpResult.None;
            UpdateShiftState(true);
            return OpResult.None;
        }

        public override void Cancel(OpCancelReason reason)
        {
            // Nothing was previewed, so the atom was never moved and there is nothing to restore.
            if (_items.Count <= 0)
                return;

            if (_type == Type.Circular)
            {
                // Only the location is restored, keeping the atom's current size. The atom is
                // reselected only if the drag had removed its selection.
                Rectangle rect = _atom.BoundingBox;
                rect.X = _atomOrigPoint.X;
                rect.Y = _atomOrigPoint.Y;
                _atom.BoundingBox = rect;
                if (_dragging)
                    _owner.SelectionAdd( _atom, false, true );
            }
            _atom.Parent.Invalidate();
        }

        /// <summary>
        /// Recalculates only when a modifier actually changed and doResize is set. This avoids
        /// rebuilding the preview on every repeated key event.
        /// </summary>
        protected void UpdateShiftState(bool doResize)
        {
            bool shiftState = ((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & ShiftKeyMask) != 0;
            bool ctrlState = ((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & ControlKeyMask) != 0;
            if (shiftState != _shiftState || ctrlState != _ctrlState)
            {
                _shiftState = shiftState;
                _ctrlState = ctrlState;
                if (doResize)
                    CalculatePositions(_curPoint, true);
            }
        }
        
        protected void StartDrag(Atom.Atom atom)
        {
            if (atom == null)
                return;

            // If the atom cannot be selected, _selected stays false and the op behaves as a plain
            // selection op.
            DesignSelection selection = _owner.SelectionAdd( atom, false, true );
            if (selection == null || selection.Atom == null )
                return;

            UpdateShiftState(false);

            _selected = true;
            _atom = atom;
            _atomRect = _atom.ScreenRect;
            // Example: a rectangle of (40,60,30,20) gives a centre of (55,70), which the ring is
            // drawn around.
            _atomOrigCenter.X = _atomRect.X + _atomRect.Width / 2;
            _atomOrigCenter.Y = _atomRect.Y + _atomRect.Height / 2;
            _atomOrigPoint = _atom.BoundingBox.Location;
            _parentRect = _atom.Parent.ScreenRect;
            _clientRect = _parentRect;
            // Example: a parent screen rectangle of (0,0,200,100) with a client offset of (5,3)
            // gives (5,3,190,94).
            _clientRect.X += atom.Parent.ClientRect.X;
            _clientRect.Y += atom.Parent.ClientRect.Y;
            _clientRect.Width -= atom.Parent.ClientRect.X * 2;
            _clientRect.Height -= atom.Parent.ClientRect.Y * 2;
            _curRows = 0;
            _curCols = 0;

            // A grid-laid-out parent cannot hold free ring positions, so the op switches to
            // rectangular mode for the rest of its life.
            if (_type == Type.Circular && atom.Parent != null && atom.Parent.LayoutType == AtomLayoutType.Grid)
                _type = Type.Rectangular;
            
            if (_type == Type.Circular)
                CalcSnapAngle();

            // calculate the parent offset.
            if (_atom.Parent != null)
            {
                Point ofs = _atom.Parent.ClientRect.Location;
                // The parent's client origin is mapped through Atom.MapPoint; the result is later
                // subtracted from screen positions when the atom is moved onto the ring.
                PelteMex.Atom.Atom.MapPoint(_atom.Parent, false, null, false, ref ofs);
                _parentOfs = ofs;
            }

            // calculate the intersection offset.
            if (_atom.Parent != null && atom.Parent.Parent != null)
            {
                Point ofs = _atom.Parent.Parent.ClientRect.Location;
                PelteMex.Atom.Atom.MapPoint(_atom.Parent.Parent, false, null, false, ref ofs);
                _intersectOfs = ofs;
            }
        }

        protected void CalcSnapAngle()
        {
            // Fixed at 10 degrees (about 0.1745 radians) whatever the copy count.
            _snapAngle = 10;
            _snapAngle *= (float)Math.PI / 180.0f;    // degrees to radians
        }

        protected void DoDone()
        {
            if (_items.Count <= 0)
                return;

            // In circular mode the source atom was deselected during the drag and now sits at the
            // ring's first position, so it is selected again.
            if( _type == Type.Circular )
                _owner.SelectionAdd(_atom, false, true);

            for (int i = 0; i < _items.Count; i++)
            {
                // Each position gets its own clone with a validated name, added under the source
                // atom's parent at the stored screen point.
                Atom.Atom newAtom = (Atom.Atom)_atom.Clone();
                newAtom.ValidateName();
                _owner.AtomAdd(newAtom, (Point)_items[i].Point, _atom.Parent, true, true, false);
            }

            _atom.Parent.Invalidate();
            _owner.MakeDirty(_atom);
            _owner.SelectionsUpdate();
            _owner.SelectionChangeNotify();
        }

        protected void CalculatePositions(Point p, bool force)
        {
            // Keeps the pointer a spacing's width inside the client area. Example: with a client X
            // range of 5..195 and spacingX 10, p.X 2 becomes 15 and p.X 190 becomes 185.
            if (p.X < _clientRect.X + _spacingX)
                p.X = _clientRect.X + _spacingX;
            else if (p.X >= _clientRect.Right - _spacingX)
                p.X = _clientRect.Right - _spacingX;

            if (p.Y < _clientRect.Y + _spacingY)
                p.Y = _clientRect.Y + _spacingY;
            else if (p.Y >= _clientRect.Bottom - _spacingY)
                p.Y = _clientRect.Bottom - _spacingY;

            int newRows = 0;
            int newCols = 0;

            int newX = _atomRect.X;
            int newY = _atomRect.Y;

            if (_type == Type.Rectangular)
            {
                // horizontal spacing includes rectangle width.
                int spacingW = _atomRect.Width + _spacingX;
                // The pitch is the atom's size plus the gap. For example, height 20 with spacingY
                // 10 gives a row every 30 pixels.
                int spacingH = _atomRect.Height + _spacingY;

                // calculate array dimensions.

                if (p.Y < _atomRect.Y - _spacingY / 2)
                {
                    // The pointer is more than half a gap above the atom, so the array grows
                    // upward. Example: Y=100, pitch 30, spacingY 10, p.Y=60 gives rows = 2 + (100
                    // - 65) / 30 = 3 and newY = 40, so rows sit at 40, 70 and 100.
                    newRows = 2 + (_atomRect.Y - (p.Y + _spacingY / 2)) / spacingH;
                    newY = _atomRect.Y - (newRows - 1) * spacingH;
                }
                else if (p.Y < _atomRect.Y)
                    newRows = 1;
                else
                    newRows = 1 + (p.Y + _spacingY / 2 - _atomRect.Y) / spacingH;

                if (p.X < _atomRect.X - _spacingX / 2)
                {
                    // Columns follow the same rule as rows, using width and spacingX, and grow
                    // leftward when the pointer is left of the atom.
                    newCols = 2 + (_atomRect.X - (p.X + _spacingX / 2)) / spacingW;
                    newX = _atomRect.X - (newCols - 1) * spacingW;
                }
                else if (p.X < _atomRect.X)
                    newCols = 1;
                else
                    newCols = 1 + (p.X + _spacingX / 2 - _atomRect.X) / spacingW;

                if( !force && newRows == _curRows && newCols == _curCols)
                    return;

                _curRows = newRows;
                _curCols = newCols;
                _items.Clear();

                for (int row = 0, y = newY; row < _curRows; row++)
                {
                    for (int col = 0, x = newX; col < _curCols; col++)
                    {
                        // The cell at the source atom's own position is skipped so that no copy
                        // lands on top of the original.
                        if ( x != _atomRect.X || y != _atomRect.Y )
                        {
                            bool intersects = _atom.Parent.HitTest(new Rectangle(x - _intersectOfs.X, y - _intersectOfs.Y, _atomRect.Width, _atomRect.Height), Atom.Capability.Movable, true, null) > 0;

                            // With Shift held, overlapping positions are dropped. Otherwise they
                            // are kept along with their intersects flag.
                            if (!_shiftState || !intersects)
                                _items.Add(new ArrayOpItem((AtomPoint)new Point(x, y), intersects));
                        }
                        x += spacingW;
                    }
                    y += spacingH;
                }
            }
            else if (_type == Type.Circular)
            {
                int dx = p.X - _atomOrigCenter.X;
                int dy = p.Y - _atomOrigCenter.Y;
                int w2 = _atomRect.Width / 2;
                int h2 = _atomRect.Height / 2;
                // Radius and start angle come from the vector between the atom's original centre
                // and the pointer.
                double radius = Math.Sqrt(dx * dx + dy * dy);
                double startRadians = Math.Atan2(dy, dx);
                double deltaRadians = (2 * Math.PI) / _circularObjs;

                if (!_ctrlState)
                    startRadians -= startRadians % _snapAngle;

                _items.Clear();

                for (int i = 0; i < _circularObjs; i++)
                {
                    // Half the atom's size is subtracted so that each copy is centred on the
                    // circle rather than hung from its corner.
                    newX = _atomOrigCenter.X + (int)(radius * Math.Cos(startRadians)) - w2;
                    newY = _atomOrigCenter.Y + (int)(radius * Math.Sin(startRadians)) - h2;
                    Rectangle rect = new Rectangle(newX, newY, _atomRect.Width, _atomRect.Height);
                    Atom.Atom.ValidateRect( ref rect, _clientRect );
                    Rectangle intersectRect = new Rectangle(rect.X - _intersectOfs.X, rect.Y - _intersectOfs.Y, rect.Width, rect.Height);
                    startRadians += deltaRadians;

                    // The first ring position is taken by the source atom itself, moved there in
                    // bounding-box coordinates. So _items holds at most one fewer than the copy
                    // count.
                    if (i == 0)
                    {
                        Rectangle r = _atom.BoundingBox;
                        r.X = rect.X - _parentOfs.X;
                        r.Y = rect.Y - _parentOfs.Y;
                        _atom.BoundingBox = r;
                        continue;
                    }

                    // The source atom now sits on the ring, so the predicate leaves it out of the
                    // overlap test.
                    bool intersects = _atom.Parent.HitTest(intersectRect, Atom.Capability.Movable, true, checkAtom => checkAtom != _atom) > 0;

                    if (!_shiftState || !intersects)
                        _items.Add(new ArrayOpItem((AtomPoint)new Point(rect.X, rect.Y), intersects));
                }
            }

            // The preview is keyed by _curAtom's UniqueId. The parent is then invalidated so the
            // moved atom and the preview are redrawn.
            _owner.AtomCommander.SendCommandAsync( new SprayCommand( _curAtom.UniqueId, _items ) );
            _atom.Parent.Invalidate();
        }
    }


    #endregion
}
