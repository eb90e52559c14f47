/*
 * Renders a checkbox or radio button atom. The background, frame and check symbol are each drawn
 * as theme parts, in a state derived from the atom's checked, disabled and pointer state. A custom
 * symbol reference replaces the themed check with an image.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    internal class CheckboxRenderer : AtomOpenRenderer<Atom.Checkbox>
    {
        private readonly Atom.Checkbox _atom;

        public CheckboxRenderer(Atom.Checkbox atom)
            : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new CheckboxRenderData();

            // Runs before the state is read, so the drawing reflects any change it makes to the
            // group.
            _atom.UncheckOthersIfNeeded();
            ControlState state = _atom.State;
            // A checked box shows its background as Hot unless pressed; for example a checked box
            // in Normal state gets a Hot background, while Pressed stays Pressed.
            if (_atom.IsChecked
                && _atom.State != ControlState.Pressed)
            {
                state = ControlState.Hot;
            }
            renderData.Background = _atom.ThemePropHelper.DrawPart((int)CheckboxThemePart.Background,
                                                     _atom.LocalRect,
                                                     _atom.Disabled ? ControlState.Disabled : state);

            if (_atom.SymbolVisible)
            {
                var tempState = _atom.State;
                // Normal, Pressed and Hot map to their Checked counterparts and any other state
                // passes through unchanged; Disabled then overrides all of them with
                // CheckedDisabled.
                if (_atom.IsChecked)
                {
                    switch (tempState)
                    {
                        case ControlState.Normal:
                            tempState = ControlState.CheckedNormal;
                            break;
                        case ControlState.Pressed:
                            tempState = ControlState.CheckedPressed;
                            break;
                        case ControlState.Hot:
                            tempState = ControlState.CheckedHot;
                            break;
                    }
                    if (_atom.Disabled)
                    {
                        tempState = ControlState.CheckedDisabled;
                    }
                }
                else
                {
                    if (_atom.Disabled)
                    {
                        tempState = ControlState.Disabled;
                    }
                }

                if (_atom.ShowFrame)
                {
                    // The CheckBox type uses the square frame part; any other type uses the
                    // radio-button frame.
                    renderData.Frame = _atom.ThemePropHelper.DrawPart(_atom.CheckboxType == CheckboxType.CheckBox
                                                          ? (int)CheckboxThemePart.Frame
                                                          : (int)CheckboxThemePart.FrameRB,
                                                      _atom.SymFrameRect,
                                                      tempState);
                    renderData.FrameRect = _atom.SymFrameRect;
                }

                // With no custom symbol the check comes from the theme, as a check part for
                // CheckBox and a dot otherwise.
                if (_atom.SymbolRef == null)
                {
                    renderData.Check = _atom.ThemePropHelper.DrawPart(_atom.CheckboxType == CheckboxType.CheckBox
                                                         ? (int)CheckboxThemePart.Check
                                                         : (int)CheckboxThemePart.Dot,
                                                     _atom.SymImageRect,
                                                     tempState);
                    renderData.CheckRect = _atom.SymImageRect;
                }
                else
                {
                    renderData.Image = _atom.GetImageDrawShape(dc);
                }
            }

            CompleteDraw(dc, renderData);
        }
    }
}
