/*
 * Scrolls the design view while the left mouse button is held down, and moves it 5 units per arrow
 * key. A left press records the start point in screen coordinates. Each later move adds the change
 * since the last recorded point to the main window's Scroll, clamps it with ValidateScrollBounds,
 * saves the current point as the new start and repaints. Releasing the button ends the drag. Every
 * handler here returns NotConsumed.
 */
using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Design;

namespace PelteMex.AppManager
{
    /// <summary>
    /// This class is responsible for managing mouse and keyboard input when the designer is in a mode that
    /// allows panning the view.
    /// </summary>
    public class PanOp : UiOp
    {
        private bool _mouseDown;
        private Point _mouseStart;
        private MainWindowHost _appWin;

        public override string  Name
        {
            get
            {
                return "Pan";
            }
        }

        public PanOp(DesignMode owner) : base(owner)
        {
            _appWin = owner.Owner;
            // The pan cursor is set as soon as the op is constructed, not when a drag begins.
            _owner.CursorSet(global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Pan);
        }

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if (e.Button != MouseButtons.Left)
            {
                return OpResult.NotConsumed;
            }

            _mouseDown = true;
            // The start point goes through the same PageToScreen conversion as in OnMouseMove, so
            // both points are in the same space when the deltas are taken.
            _mouseStart = _owner.PageToScreen(e.Location);

            return OpResult.NotConsumed;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            if (e.Button == MouseButtons.Right)
            {
                ObjectMenu(e);

                return OpResult.NotConsumed;
            }

            // A release with no earlier left press (for example a middle button) changes nothing.
            if (!_mouseDown)
            {
                return OpResult.NotConsumed;
            }

            _mouseDown = false;

            return OpResult.NotConsumed;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (!_mouseDown)
            {
                return OpResult.NotConsumed;
            }

            Point mousePos = _owner.PageToScreen(e.Location);

            // For example, start (100,100) and current (110,95) give diffs (10,-5), so Scroll
            // (0,0) becomes (10,-5) before clamping.
            int xDiff = (mousePos.X - _mouseStart.X);
            int yDiff = (mousePos.Y - _mouseStart.Y);

            Point newScroll = new Point(_appWin.MainWindow.Scroll.X + xDiff,
                                        _appWin.MainWindow.Scroll.Y + yDiff);
            _appWin.ValidateScrollBounds(ref newScroll);

            _appWin.MainWindow.Scroll = newScroll;
            // Moving the start to the current point makes each move incremental; without this, the
            // distance from the original press would be added again on every move event.
            _mouseStart = mousePos;

            // Invalidate marks the window for repaint, and Update on the host follows right away
            // so the view redraws during the drag.
            _appWin.MainWindow.Invalidate();
            _appWin.Update();

            return OpResult.NotConsumed;
        }

        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            Point oldScroll = _appWin.MainWindow.Scroll;
            Point newScroll = oldScroll;

            switch (e.KeyCode)
            {
                // Left adds 5 to Scroll.X, the same change as dragging the mouse 5 units to the
                // right; the other arrows follow the same pattern.
                case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Left:
                    newScroll = new Point(oldScroll.X + 5, oldScroll.Y);
                    break;
                case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Right:
                    newScroll = new Point(oldScroll.X - 5, oldScroll.Y);
                    break;
                case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Up:
                    newScroll = new Point(oldScroll.X, oldScroll.Y + 5);
                    break;
                case PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Down:
                    newScroll = new Point(oldScroll.X, oldScroll.Y - 5);
                    break;
            }

            // For keys other than the four arrows, newScroll still equals oldScroll, so no
            // clamping or repaint happens.
            if (newScroll != oldScroll)
            {
                _appWin.ValidateScrollBounds(ref newScroll);
                _appWin.MainWindow.Scroll = newScroll;
                _appWin.MainWindow.Invalidate();
                _appWin.Update();
            }

            // UiOp's OnKeyDown returns NotConsumed, so the key is never reported as consumed even
            // after scrolling.
            return base.OnKeyDown(e, ref newOp);
        }

        private void ObjectMenu(MouseEventArgs e)
        {
        }
    }
}
