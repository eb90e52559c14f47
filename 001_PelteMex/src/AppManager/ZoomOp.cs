/*
 * Provides a design-mode zoom tool built on a marquee. The cursor shows zoom in, or zoom out while
 * Control is held, and is updated on construction and on every key event. Right clicks are skipped
 * on press and sent to ObjectMenu on release. A left release with a tiny marquee steps the page
 * scale by SCALE_INC (down with Control); a larger marquee sets the scale so the selected area
 * fills the page rect and scrolls to its corner.
 */
using System.Runtime.Versioning;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.AppManager;

namespace PelteMex.AppManager {
	public class ZoomOp : UiMarqueeOp {
		public override string Name {
			get { return "Zoom"; }
		}

		private readonly MainWindowHost _appWin;

		public ZoomOp(DesignMode owner)
			: base(owner) {
			_appWin = _owner.Owner;

			if ((global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & Keys.Control) != 0) {
			  _owner.CursorSet(GetScaleDecCursor());
			} else {
			  _owner.CursorSet(GetScaleIncCursor());
			}
		}

		public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp) {
			//Right mouse button is handled OnMouseUp
      if (e.Button == MouseButtons.Right) {
				return OpResult.DoneNoRedraw;
      }

			return base.OnMouseDown(e, ref newOp);
		}

		public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp) {
      if (e.Button == MouseButtons.Right) {
				ObjectMenu(e);
				return OpResult.DoneNoRedraw;
			}

		  const int EPSILON = 5;
		  // A marquee under 5 pixels on either side counts as a click; 3x40 steps the scale, and
		  // 40x40 zooms to the area.
		  if (_marqueeRect.Width < EPSILON || _marqueeRect.Height < EPSILON) {
			  float deltaScale = ((global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & Keys.Control) == 0) ? DesignMode.SCALE_INC : -DesignMode.SCALE_INC;
        var scale = _appWin.MainWindow.CurrentPage.Scale;
			  _appWin.MainWindow.ScaleCurrentPage(new System.Drawing.PointF(scale.X + deltaScale, scale.Y + deltaScale));
		  } else {
        var fullRect = _appWin.MainWindow.CurrentPage.ScreenRect;
        var xRatio = fullRect.Width/(float)_marqueeRect.Width;
        // The smaller ratio is used so both sides of the marquee fit: an 800x600 page rect and a
        // 200x100 marquee give 4 and 6, so the scale becomes 4, set as the absolute scale.
        var yRatio = fullRect.Height/(float)_marqueeRect.Height;

        // Scale with the shorter of xRatio/yRatio
        var optimalScale = xRatio < yRatio ? xRatio : yRatio;

        System.Diagnostics.Debug.Write("\n" + this.ToString() + " ");
        System.Diagnostics.Debug.Write("------------------------\n");
        System.Diagnostics.Debug.Write("canvas.ScreenRect " + fullRect + "\n");
        System.Diagnostics.Debug.Write("RectRatio: " + new System.Drawing.SizeF(xRatio, yRatio) + "\n");

        // The marquee corner is converted to page coordinates before rescaling and mapped back to
        // the screen afterwards. The scroll then shifts by the difference, clamped by
        // ValidateScrollBounds.
        System.Drawing.Point newScroll = _marqueeRect.Location;
        _appWin.MainWindow.CurrentPage.ScreenToClient(
          ref newScroll);
        _appWin.MainWindow.ScaleCurrentPage(
          new System.Drawing.PointF(optimalScale, optimalScale));

        System.Drawing.Point posPage = _owner.PageToScreen(newScroll);

        // Determine how far we have to scroll and assign scroll value (which updates atom position)
        var initScrollPos = _appWin.MainWindow.Scroll;
        var scrollAmount = new System.Drawing.Point(
          initScrollPos.X - posPage.X,
          initScrollPos.Y - posPage.Y);
        _appWin.ValidateScrollBounds(ref scrollAmount);
        _appWin.MainWindow.Scroll = scrollAmount;
      }

			return base.OnMouseUp(e, ref newOp);
		}

		public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp) {

			if ((global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & Keys.Control) != 0) {
			  _owner.CursorSet(GetScaleDecCursor());
			} else {
			  _owner.CursorSet(GetScaleIncCursor());
			}

			return base.OnKeyDown(e, ref newOp);
		}

		public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp) {

			if ((global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & Keys.Control) != 0) {
			  _owner.CursorSet(GetScaleDecCursor());
			} else {
			  _owner.CursorSet(GetScaleIncCursor());
			}

			return base.OnKeyUp(e, ref newOp);
		}

		private void ObjectMenu(MouseEventArgs e) {
			// Object menus currently unavaliable for Atoms
		}

		private AtomCursor GetScaleIncCursor() {
			return global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.ScaleInc;
		}

		private AtomCursor GetScaleDecCursor() {
			return global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.ScaleDec;
		}
	}
}
