/*
 * Builds the render data for a message window atom on each draw: a themed background, then either
 * a translated title placeholder or the atom's visible text with highlights and misspelling
 * underlines, all handed to CompleteDraw. The constructor also subscribes to the atom's
 * symbol-window events and forwards them to the main window's command service as
 * ShowSymbolWindowCommand messages. _titleText is set in the constructor and read on every
 * design-mode draw, so a subclass can replace it after the base constructor runs.
 */
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Themes;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class MessageWindowRenderer : AtomOpenRenderer<MessageWindow>
    {
        private readonly MessageWindow _atom;

        protected string _titleText;

        public MessageWindowRenderer(MessageWindow atom) : base(atom)
        {
            _atom = atom;
            _titleText = TranslationService.Instance.Translate(new TranslatableString("editor.atoms.messageWindow.designModeTitle", "Message Window"));
            _atom.ShowSymbolWindow += ShowSymbolWindow;
            _atom.HideSymbolWindow += HideSymbolWindow;
        }

        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new MessageWindowRenderData();
            DrawBackground(dc, renderData);
            // The placeholder title appears only when the application is in Design mode and the
            // atom's edit mode is PlayMode. Every other combination draws the live text and the
            // misspellings.
            if (_atom.Mode == ApplicationMode.Design && _atom.EditMode == MessageWindowEditMode.PlayMode)
            {
                DrawDesignMode(dc, renderData);
            }
            else
            {
                DrawPlayMode(dc, renderData);
                DrawMisspellings(dc, renderData);
            }

            CompleteDraw(dc, renderData);
        }

        private void DrawBackground(AtomDC dc, MessageWindowRenderData renderData)
        {
            // Without a theme helper, Background stays unset in the render data.
            if (_atom.ThemePropHelper != null)
            {
                renderData.Background = ThemePropHelperRenderer.Draw(_atom.ThemePropHelper, _atom.LocalRect, _atom.Enabled ? Core.ControlState.Normal : Core.ControlState.Disabled);
            }
        }

        private void DrawDesignMode(AtomDC dc, MessageWindowRenderData renderData)
        {
            // The text color is picked for contrast: a background brightness below 0.5 gets yellow
            // text, and anything brighter gets dark red.
            var dark = _atom.BgColor.CurVal.GetBrightness() < 0.5;
            var color = dark ? Color.Yellow : Color.DarkRed;
            var designModeTextFormatting = new TextFormatting(_atom.GetTextFormattingStyle().FontDescr, color, Color.Transparent);
            var designModeText = new TextContent(_atom, _titleText, _atom.LocalRect.Width, _atom.LocalRect.Height, designModeTextFormatting, new ParaFormatting(0,0,_atom.HorzJust,0), _atom.VertJust, false, false, false);
            renderData.Text = DrawText(dc, designModeText.GetFirstLine(), designModeText.GetLastLine(), new());
        }

        private void DrawPlayMode(AtomDC dc, MessageWindowRenderData renderData)
        {
            var lastLine = _atom.TextContent.GetLastVisibleLine(_atom.StartLine);
            // Highlights are passed only while the atom has focus or ForceHighlight is set;
            // otherwise null goes to the text drawer.
            var highlights = _atom.HasFocus || _atom.ForceHighlight ? _atom.Highlights?.ToList() : null;
            renderData.Text = DrawText(dc, _atom.StartLine, lastLine, highlights);
        }

        private IEnumerable<IDrawShape> DrawText(AtomDC dc, TextLine startLine, TextLine lastLine, List<TextHighlightRange> highlights)
        {
            var drawRect = _atom.ClientRect;
            // X is shifted left by ContentXOffset, so with an offset of 15, text that would start
            // at X 0 starts at -15.
            drawRect.X -= _atom.ContentXOffset;
            return _atom.TextContent.Draw(dc, drawRect, startLine, lastLine, highlights);
        }

        private void DrawMisspellings(AtomDC dc, MessageWindowRenderData renderData)
        {
            var shapeDrawer = new ShapeDrawer();
            float startX = 0, startY = 0, endX = 0, endY = 0;
            // Each range that resolves to coordinates on a single line gets a red zigzag. Ranges
            // whose GetXYs fails or whose start and end Y differ are skipped.
            foreach (var range in _atom.Misspellings)
            {
                if (!range.GetXYs(_atom, out startX, out startY, out endX, out endY) || startY != endY)
                {
                    continue;
                }
                var filter = new PelteMex.Rubicon.Drawing.Shapes.Pen(Color.Red);
                // Each step draws one 4-unit tooth, going down 2 and then back up 2. For startX 10
                // and endX 20, teeth start at 10, 14 and 18, so the last one reaches 22.
                for (float x = startX; x < endX; x += 4)
                {
                    shapeDrawer.DrawLine(x, startY, x + 2, startY + 2, filter);
                    shapeDrawer.DrawLine(x + 2, startY + 2, x + 4, startY, filter);
                }
            }

            renderData.Misspellings = shapeDrawer.GetShapeData();
        }

        private void ShowSymbolWindow(object sender, SymbolWindowEventArgs e)
        {
            SendSymbolWindowCommand(e.atomId, e.smartSym);
        }

        private void HideSymbolWindow(object sender, SymbolWindowEventArgs e)
        {
            // Hiding reuses the show command with a null symbol, which GetSymbolWindowDrawData
            // turns into a null image.
            SendSymbolWindowCommand(e.atomId, null);
        }

        /// <summary>
        /// The command is sent without awaiting. If the host is not a MainWindowHost or has no
        /// command service, nothing is sent.
        /// </summary>
        private void SendSymbolWindowCommand(string atomId, SmartSym smartSym)
        {
            var url = new ShowSymbolWindowCommand(atomId, GetSymbolWindowDrawData(smartSym));
            (_atom.MainWindow.MainWindowHost as MainWindowHost)?.AtomCommandService?.SendCommandAsync(url);
        }

        private ImageDrawShape GetSymbolWindowDrawData(SmartSym smartSym)
        {
            if (smartSym == null)
            {
                return null;
            }
            var smartSymData = SmartSymAtomHelper.GetImageDrawShape(smartSym, null);
            smartSymData.Rect = (AtomRectF)smartSym.BoundingBox;
            return smartSymData;
        }
    }
}
