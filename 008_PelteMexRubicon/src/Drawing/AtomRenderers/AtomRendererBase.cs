/*
 * Turns one atom into an AtomRenderData entry queued on a device context. Draw(AtomDC) first
 * filters out atoms that are in a hidden cell, hidden for the current mode, occluded, clipped away
 * or not invalidated, and only then calls OnDraw. Subclasses override OnDraw to fill a richer
 * render-data type and pass it to CompleteDraw, which adds the shared geometry and visibility
 * fields. The GetDC, GetClientDC and GetParentDC helpers prepare the main window's context and
 * hand back its previous state for the caller to restore.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;
using System.Drawing;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Rubicon;
using DrawResult = PelteMex.Atom.Atom.DrawResult;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public abstract class AtomRendererBase<TAtom> : IAtomRenderer<TAtom> where TAtom : Atom.Atom
    {
        /// <summary>
        /// Forces the atom's Enabled and Visible to true on construction; ResetState puts back the
        /// values captured then.
        /// </summary>
        readonly struct DrawEnableData
        {
            private readonly bool _initialEnabled;
            private readonly bool _initialVisible;
            private readonly Atom.Atom _atom;

            public DrawEnableData(Atom.Atom atom)
            {
                _initialEnabled = atom.Enabled;
                _initialVisible = atom.Visible;
                _atom = atom;
                atom.Enabled = true;
                atom.Visible = true;
            }

            public void ResetState()
            {
                _atom.Enabled = _initialEnabled;
                _atom.Visible = _initialVisible;
            }
        }

        private readonly TAtom _atom;
        /// <summary>
        /// Holds the screen transform for the ref overload of Draw; it is set from the context's
        /// transform only when the atom actually reaches OnDraw.
        /// </summary>
        private AtomMatrix _screenMatrix;
        private static readonly string AtomTypeName = typeof(TAtom).Name;

        DrawResult IAtomRenderer.Draw(IAtomDC dc, ref AtomMatrix screenMatrix)
        {
            return Draw((AtomDC)dc, ref screenMatrix);
        }

        protected AtomRendererBase(TAtom atom)
        {
            _atom = atom;
        }

        /// <summary>
        /// Draws into the parent's client space; the state returned by GetParentDC is restored
        /// afterwards, but only when a context was obtained.
        /// </summary>
        public virtual DrawResult Draw()
        {
            if (!_atom.Visible)
            {
                return DrawResult.NotDrawn;
            }

            var dc = (AtomDC)GetParentDC(out var prevState);
            if (dc == null)
            {
                return DrawResult.NotDrawn;
            }

            var result = Draw(dc);
            dc.SetState(prevState);
            return result;
        }

        public virtual void InvalidateCache()
        {
        }

        /// <summary>
        /// The caller's matrix passes through unchanged unless Draw(dc) reaches OnDraw, in which
        /// case it comes back as a clone of the context transform at that point.
        /// </summary>
        public DrawResult Draw(AtomDC dc, ref AtomMatrix screenMatrix)
        {
            _screenMatrix = screenMatrix;
            var drawResult = Draw(dc);
            screenMatrix = _screenMatrix;
            return drawResult;
        }

        public virtual DrawResult Draw(AtomDC dc)
        {
            _atom.UpdateTransform();

            // Atoms in a hidden cell still send an update, marked invisible, so the consumer
            // learns the atom is not shown.
            if (_atom.InHiddenCell)
            {
                CompleteDraw(dc, new AtomRenderData
                {
                    Visible = false
                });
                return DrawResult.NotDrawn;
            }

            // An invisible atom is dropped here only in the listed cases; otherwise, for example
            // in Use mode with the Selectable capability, it goes on to OnDraw and CompleteDraw
            // reports it with Visible false unless on screen in Design mode.
            if (!_atom.Visible
                && (_atom.IsEmbedded
                    || _atom.Mode == ApplicationMode.Design
                    || _atom.MainWindow.InSystemDialog()
                    || _atom.Mode == ApplicationMode.Modify && !_atom.HasCapability(Capability.Modifiable)
                    || _atom.Mode == ApplicationMode.Swap && !_atom.HasCapability(Capability.Swappable)
                    || _atom.Mode == ApplicationMode.Use && !_atom.HasCapability(Capability.Selectable)))
            {
                CompleteDraw(dc, new AtomRenderData
                {
                    Visible = false
                });
                return DrawResult.NotDrawn;
            }

            // Skips atoms covered by something above them in Z order; pages are exempt, and the
            // static IgnoreZOrderInDraw switch turns the check off.
            if (!Atom.Atom.IgnoreZOrderInDraw
                && _atom.TopAtom != null
                && _atom.MainWindow.IsRectOccluded(_atom.ScreenRect, _atom.TopAtom.ZOrder)
                && _atom.GetType() != typeof(Page))
            {
                return DrawResult.NotNeeded;
            }

            var prevState = dc.GetState();

            // Failed clipping means the atom has no visible area; an atom being dragged is still
            // drawn.
            if (!SetClipping(dc)
                && !_atom.IsAtomDragging)
            {
                dc.SetState(prevState);
                CompleteDraw(dc, new AtomRenderData
                {
                    Visible = false
                });
                return DrawResult.NotDrawn;
            }

            // Atoms outside the invalidated region produce no update at all, unlike the earlier
            // cases, which report the atom as invisible.
            if (!dc.IsInvalidated())
            {
                dc.SetState(prevState);
                return DrawResult.NotNeeded;
            }

            _screenMatrix = dc.Transform.Clone();
            DrawResult result = DrawResult.Drawn;

            OnDraw(dc);
            dc.SetState(prevState);
            return result;
        }

        protected virtual void OnDraw(AtomDC dc)
        {
            CompleteDraw(dc, new AtomRenderData());
        }

        /// <summary>
        /// Fills the fields every render-data type shares and queues the result; the incoming
        /// Visible and Hidden values are merged below, not overwritten.
        /// </summary>
        protected virtual void CompleteDraw(AtomDC dc, AtomRenderData renderData)
        {
            var scroll = (_atom.Parent as Atom.Atom)?.Scroll ?? Point.Empty;

            // The position includes the parent's scroll; for example offset (2,3), position
            // (10,20) and scroll (0,-5) give a location of (12,18) before it is converted into the
            // parent's local space.
            var localRect = new Rectangle(_atom.Offset.X + _atom.Position.X + scroll.X,
                                          _atom.Offset.Y + _atom.Position.Y + scroll.Y,
                                          _atom.Size.Width,
                                          _atom.Size.Height);

            if (_atom.Parent != null)
            {
                localRect.Location = _atom.Parent.ClientToLocal(localRect.Location);
            }

            renderData.AtomId = _atom.UniqueId;
            renderData.Enabled = _atom.Enabled;
            renderData.ParentAtomId = _atom.Parent?.UniqueId;
            renderData.AtomType = AtomTypeName;
            renderData.Rect = localRect;
            renderData.Scale = _atom.Scale;
            renderData.Rotation = _atom.Rotation;
            renderData.ZOrder = _atom.ZOrder;
            renderData.ClientRect = _atom.ClientRect;
            // Only container atoms carry a clip setting; all others report None.
            renderData.ClipContent = (_atom as AtomOpen)?.ClipContent ?? ThemeClipContent.None;

            // In Design mode on screen, the Hidden flag is merged and Visible is left as it came.
            // Otherwise Hidden is cleared and Visible also needs the atom to be visible.
            if (_atom.Mode == ApplicationMode.Design
                && !dc.IsPrintDc)
            {
                renderData.Hidden = renderData.Hidden || _atom.Hidden;
            }
            else
            {
                renderData.Hidden = false;
                renderData.Visible = renderData.Visible && _atom.Visible;
            }

            dc.AddRendererUpdate(renderData);
        }

        protected void DrawBkgImage(AtomDC dc, ControlState state)
        {
            _ = _atom.BackgroundAtomImage;
        }

        /// <summary>
        /// Clips to the atom's full size in its local space; a false result makes Draw report the
        /// atom as not drawn unless it is being dragged.
        /// </summary>
        protected virtual bool SetClipping(AtomDC dc)
        {
            return dc.SetClientSpace(_atom.LocalMatrix, _atom.Size);
        }

        /// <summary>
        /// Sets up the main window context for the atom's local space with clipping reset; returns
        /// null and a null state when the atom has no main window.
        /// </summary>
        protected IAtomDC GetDC(out AtomDcState prevState)
        {
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            var dc = _atom.MainWindow.DC;
            prevState = dc.GetState();

            Rectangle localSpace = _atom.LocalRect;
            _atom.LocalToScreen(ref localSpace);
            dc.ResetClipping();
            dc.SetClientSpace(_atom.LocalMatrix, localSpace.Size);
            return dc;
        }

        public IAtomDC GetClientDC(out AtomDcState prevState)
        {
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            var dc = _atom.MainWindow.DC;
            prevState = dc.GetState();

            Rectangle localSpace = _atom.ClientRect;
            _atom.LocalToScreen(ref localSpace);
            dc.ResetClipping();
            dc.SetClientSpace(_atom.LocalClientMatrix, _atom.ClientRect.Size);
            return dc;
        }

        /// <summary>
        /// Prepares the context in the client space of the parent; an atom with no parent uses the
        /// current page, or the main window when there is no page, sized to that container's Size.
        /// </summary>
        protected IAtomDC GetParentDC(out AtomDcState prevState)
        {
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            var atom = _atom.Parent;
            if (_atom.Parent == null)
            {
                atom = (AtomOpen)_atom.MainWindow.CurrentPage
                    ?? _atom.MainWindow;
            }

            var dc = _atom.MainWindow.DC;
            prevState = dc.GetState();

            dc.ResetClipping();
            dc.SetClientSpace(atom.LocalClientMatrix, atom.Size);
            return dc;
        }

        /// <summary>
        /// Disabled atoms get the theme's disabled variant of the colour.
        /// </summary>
        public virtual Color GetAdjustedColor(Color inputColor)
        {
            return _atom.Enabled
                ? inputColor
                : IThemeHelper.StateColor(inputColor, ControlState.Disabled);
        }

        public virtual bool ShowCaret(Atom.Atom atom)
        {
            return false;
        }

        public virtual bool HideCaret(Atom.Atom atom)
        {
            return true;
        }

        /// <summary>
        /// Base renderers return null here and for the rectangle test below; subclasses may return
        /// a definite answer.
        /// </summary>
        public virtual bool? CustomContainsLocalPoint(Point point)
        {
            return null;
        }

        public virtual bool? CustomIntersectsWithScreenRect(Rectangle rect)
        {
            return null;
        }
    }
}
