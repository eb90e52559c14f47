/*
 * Renders a button atom as a ButtonRenderData and, when a theme helper is set, clips its children
 * through the theme. Drawing uses a background image when the image has a variant for the current
 * state, otherwise it falls back to the theme's shapes.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class ButtonRenderer : AtomOpenRenderer<Atom.Button>
    {
        private readonly AtomBackgroundImageRenderer _backgroundRenderer = new AtomBackgroundImageRenderer();
        private readonly Atom.Button _atom;

        public ButtonRenderer(Atom.Button atom)
            : base(atom)
        {
            _atom = atom;
        }

        /// <summary>
        /// Without a theme helper the children use the plain client space; with one, the clip is
        /// computed from the bounding box, the client margin and the clip setting.
        /// </summary>
        protected override bool SetChildClipping(AtomDC dc)
        {
            if (_atom.ThemePropHelper == null)
            {
                return base.SetChildClipping(dc);
            }

            return _atom.ThemePropHelper.SetClientClipping(
                dc,
                _atom.LocalMatrix.Clone(),
                _atom.BoundingBox.Size,
                _atom.ClientMargin,
                _atom.ClipContent);
        }

        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new ButtonRenderData();
            // Grid lines are added only when the helper decides they apply to this atom and
            // context.
            if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
            {
                renderData.GridLines = AtomOpenHelper.DrawGridLines(_atom);
            }

            // The image path uses the raw state, while the theme path below maps a disabled button
            // to Disabled.
            if (_atom.BackgroundAtomImage != null
                && _atom.BackgroundAtomImage.HasStateImage(_atom.State))
            {
                renderData.BackgroundImage = _backgroundRenderer.Draw(_atom, _atom.State, dc);
            }
            else if (_atom.ThemePropHelper != null)
            {
                renderData.Background = _atom.ThemePropHelper.Draw(
                    _atom.LocalRect,
                    !_atom.Enabled
                        ? ControlState.Disabled
                        : _atom.State);
            }

            CompleteDraw(dc, renderData);
        }
    }
}
