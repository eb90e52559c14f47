using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Drags a selection rectangle in screen coordinates and sends previews of it to the renderer.
    /// </summary>
    public class UiMarqueeOp : UiOp
    {
        #region Declarations
        protected bool _inMarquee;
		protected Point _marqueeAnchor;
		protected Rectangle _marqueeRect;
        #endregion

        #region Constructors
        public UiMarqueeOp(DesignMode owner) : base(owner)
        {
			_inMarquee = false;
			_owner.SetStatusTextForSelection();
        }
        #endregion

        #region Public Interface
        // Name of this operation.
        public override string Name
        {
            get { return "Marquee"; }
        }
        #endregion

        #region Base Class Overrides
        // Start dragging out rect.
        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
			_marqueeAnchor = _owner.PageToScreen(e.Location); 
			_marqueeRect.Width = _marqueeRect.Height = 0;
			_inMarquee = true;
			_owner.AtomCommander.SendCommandAsync(new MarqueeCommand(_marqueeRect, false));

            return OpResult.Accepted;
        }

        // Resize rect as long as mouse drag is occuring
        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (_inMarquee)
			{
                // Create new rect.
                Point pt = _owner.PageToScreen(e.Location);
				// The +1 makes the rectangle include the pixel under the pointer, e.g. anchor 10
				// and pointer 14 give width 5.
				_marqueeRect = new Rectangle(_marqueeAnchor.X, _marqueeAnchor.Y, pt.X - _marqueeAnchor.X + 1, pt.Y - _marqueeAnchor.Y + 1);
				// Dragging left or up gives a zero or negative size, so the origin is moved and the size
				// flipped to keep it positive.
				if (_marqueeRect.Width <= 0)
				{
					_marqueeRect.X += _marqueeRect.Width - 1;
					_marqueeRect.Width = -_marqueeRect.Width + 2;
				}

				if (_marqueeRect.Height <= 0)
				{
					_marqueeRect.Y += _marqueeRect.Height - 1;
					_marqueeRect.Height = -_marqueeRect.Height + 2;
				}

				// In case of dropping on unprintable area, we need a sensable initial size.
				if (_marqueeRect.Width < 1)
					_marqueeRect.Width = 1;
				if (_marqueeRect.Height < 1)
					_marqueeRect.Height = 1;


				_owner.AtomCommander.SendCommandAsync(new MarqueeCommand(_marqueeRect, true));
			}

            return OpResult.Accepted;
        }

        // Drag ended? Finish the marquee.
        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
			if (_inMarquee)
				DoneMarquee();

            return OpResult.Accepted;
        }

        // Cancel drag?
        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (e.KeyCode == Keys.Escape)
            {
                if (_inMarquee)
                {
                    Cancel(OpCancelReason.EscapePressed);
                    return OpResult.Invalid;
                }
            }

            return OpResult.Accepted;
        }
        #endregion

        #region Protected Methods
        // Cancel this activity by doing a few things such as cleaning up any dangling objects, etc.
        public override void Cancel(OpCancelReason reason)
        {
			if (_inMarquee)
				DoneMarquee();
        }

		protected void DoneMarquee()
		{
			_inMarquee = false;
			// An empty, inactive rectangle clears the preview before the final rectangle is
			// clipped.
			_owner.AtomCommander.SendCommandAsync(new MarqueeCommand(AtomRect.Empty, false));

			// If any part of marquee extends off page, clip it back to the page.
			if (_owner.Owner.MainWindow.CurrentPage != null)
			{
				// Clipping keeps the rectangle within the current page; with no page it is left
				// unclipped.
				_marqueeRect = Rectangle.Intersect(_marqueeRect, _owner.Owner.MainWindow.CurrentPage.ScreenRect);
			}
		}
        #endregion
    }
}
