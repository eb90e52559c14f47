/*
 * Tests the render data produced for pages, buttons, labels and message windows: positions,
 * colours, hidden state, font size and the text drawn under a highlight. Board.Render returns this
 * data keyed by atom id, and the Label helper walks from a button to its symbol area and from
 * there to the label whose text shapes are read. The remaining tests draw theme parts and
 * transformed arcs into a ShapeDrawer and read back the fills or the path string it collects.
 */
using Color = System.Drawing.Color;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Design;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.AppManager;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Label = PelteMex.Atom.Label;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class RenderDataTests(EngineFixture engine)
{
    [Fact]
    public async Task RenderDataOfAPageHoldsEachAtomsBoundsTextAndColours()
    {
        using var board = await Board.Build(engine, "Render");
        await board.Set(board.Hello, "TextColor", "#0000FF", AtomPropertyType.FontColor);
        Dictionary<string, AtomRenderData> data = board.Render();

        var page = Assert.IsType<PageRenderData>(data.Values.Single(d => d.AtomType == "Page"));
        // The page is 800 by 600 with a scale of 1.25, so Hello's rectangle at (240, 240) below
        // sits at screen point (300, 300).
        Assert.Equal((0, 0, 800, 600, 1.25f), (page.Rect.X, page.Rect.Y, page.Rect.Width, page.Rect.Height, page.Scale.X));
        var window = Assert.IsType<MessageWindowRenderData>(data[board.MessageWindow]);
        Assert.Equal((40, 40, 480, 80), (window.Rect.X, window.Rect.Y, window.Rect.Width, window.Rect.Height));
        // The message window's background is a single white rectangle.
        Assert.Equal(Color.White.ToArgb(), Assert.IsType<RectDrawShape>(Assert.Single(window.Background)).Fill.Color!.Value.ToArgb());

        var hello = Assert.IsType<ButtonRenderData>(data[board.Hello]);
        Assert.Equal((240, 240, 50, 50), (hello.Rect.X, hello.Rect.Y, hello.Rect.Width, hello.Rect.Height));
        var face = Assert.IsType<RectDrawShape>(Assert.Single(hello.Background));
        // Hello's face is a single rectangle filled red with a black outline.
        Assert.Equal((Color.Red.ToArgb(), Color.Black.ToArgb()), (face.Fill.Color!.Value.ToArgb(), face.Outline.Color!.Value.ToArgb()));
        // The blue set on Hello's TextColor reaches its label's text shape, while Next keeps
        // black.
        Assert.Equal([("Hi", Color.Blue.ToArgb())], Label(data, board.Hello));
        Assert.Equal([("Go", Color.Black.ToArgb())], Label(data, board.Next));
    }

    [Fact]
    public async Task AHiddenAtomIsMarkedHiddenInDesignModeAndInvisibleInUseMode()
    {
        using var board = await Board.Build(engine, "RenderHidden");
        await board.Set(board.Next, "Hidden", true, AtomPropertyType.Hidden);
        // In design mode a hidden atom is still drawn and only flagged Hidden.
        Assert.True(board.Render()[board.Next] is { Hidden: true, Visible: true });
        Assert.True(board.Render()[board.Hello] is { Hidden: false, Visible: true });

        board.Play();
        Dictionary<string, AtomRenderData> data = board.Render();
        // In use mode the hidden atom is not visible at all.
        Assert.False(data[board.Next].Visible);
        Assert.True(data[board.Hello].Visible);
        // Returning to design mode on the current page restores the Visible flag.
        board.Activity.SetApplicationMode(ApplicationMode.Design, board.Activity.GetCurrentPageId());
        Assert.True(board.Render()[board.Next] is { Hidden: true, Visible: true });
    }

    [Fact]
    public async Task AButtonFontOf12PointsDrawsAt16PixelsAndReadsBackAs12()
    {
        using var board = await Board.Build(engine, "RenderFont");
        await board.Set(board.Hello, "Font", new AtomFont("DejaVu Sans", 12, AtomFontStyle.Regular), AtomPropertyType.Font);
        Dictionary<string, AtomRenderData> data = board.Render();
        string symbol = data.Values.Single(d => d.ParentAtomId == board.Hello).AtomId;
        var label = Assert.IsType<LabelRenderData>(data.Values.Single(d => d.ParentAtomId == symbol));
        // 12 points at 96 pixels per inch is 12 × 96 / 72 = 16 pixels.
        Assert.Equal(16, label.Shapes.Cast<TextDrawShape>().Single().Font.Size);
        // The stored font keeps 12 points, so the conversion happens only in the render data.
        Assert.Equal(12, ((AtomFont)board.Activity.GetDesignerInterface().GetAtom(board.Hello).PropertyValues.First(p => p.Name == "Font").Value).Size);
    }

    [Fact]
    public async Task ATextColourHighlightOverASoundAfterOtherTextRedrawsTheSoundsWholeText()
    {
        using var d = await DesignSurface.Open(engine, "RenderSound");
        d.Designer.SetCurrentTool(DesignToolType.Label);
        d.Drag(new(100, 100), new(500, 160));
        var label = (Label)Assert.Single(d.Mode.SelectionList).Atom;
        await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = label.UniqueId, Changes = [
            new AtomPropertyValue("RichTextEditorMarkedUpText", "Hello {:sound='bell'}", AtomPropertyType.RichText)] }]);
        // Old highlights are cleared so only the whole-text colour highlight added next remains.
        label.ClearHighlights();
        label.AddToHighlights(label.TextContent.StartPositionOf(), label.TextContent.EndPositionOf(), TTSRangeHighlightType.TextColor, Color.Blue);

        var surface = d.Activity.GetDrawingSurfaceInterface();
        var drawn = new List<AtomRenderData>();
        // The first call asks for a full update; further calls are made only while the last update
        // reports PendingUpdates, and every batch is kept.
        for (var update = surface.GetAtomsToRender(true); update != null; update = update.PendingUpdates ? surface.GetAtomsToRender() : null)
            drawn.AddRange(update.Updates);
        // The last data drawn for the label reflects the highlight.
        var shapes = drawn.OfType<LabelRenderData>().Last(l => l.AtomId == label.UniqueId).Shapes;
        // The sound tag's text is drawn as "[bell]", and it must be among the blue text shapes
        // even though it follows "Hello ".
        Assert.Contains("[bell]", shapes.OfType<TextDrawShape>().Where(t => t.TextColor.ToArgb() == Color.Blue.ToArgb()).Select(t => t.Text));
    }

    [Fact]
    public void TheCompassRadioButtonHasAFlatFrameAndAShadedDot()
    {
        // The theme is looked up by a fixed id and cast to Theme to reach its classes.
        var theme = (Theme)engine.AppMngr.Themes.GetThemeOrDefault(new Guid("C9A69CE8-1E87-4329-BA33-49C1421CA13A"));
        ThemeGradient Fill(ThemeStateControlClassPart part)
        {
            var drawer = new ShapeDrawer();
            // Each part is drawn checked into a 16 by 16 rectangle, and the fill of the first
            // filled path is returned.
            theme.Classes[ThemeClassType.StateControl].Parts[(int)part].Draw(drawer, new Rectangle(0, 0, 16, 16), null, ControlState.CheckedNormal);
            return drawer.GetShapeData().OfType<PathDrawShape>().First(p => p.Fill != null).Fill.Gradient;
        }
        // The frame has no gradient while the dot uses CircleOut.
        Assert.Equal((ThemeGradient.None, ThemeGradient.CircleOut), (Fill(ThemeStateControlClassPart.RadioFrame), Fill(ThemeStateControlClassPart.RadioRadio)));
    }

    [Theory]
    [InlineData(ControlState.CheckedHot)]
    [InlineData(ControlState.CheckedPressed)]
    public void TheSystemPagesRadioButtonHoveredOrPressedWhileCheckedKeepsItsShadedDot(ControlState state)
    {
        var theme = (Theme)engine.AppMngr.Themes.GetThemeOrDefault(new Guid("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14"));
        var drawer = new ShapeDrawer();
        // The part comes from the System subclass with ids 0 and 0 of the state control class.
        theme.Classes[ThemeClassType.StateControl].GetSubClass(new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0))
            .Parts[(int)ThemeStateControlClassPart.RadioRadio].Draw(drawer, new Rectangle(0, 0, 16, 16), null, state);
        // In both the hot and the pressed checked states the single ellipse keeps the DownLeft
        // gradient.
        Assert.Equal(ThemeGradient.DownLeft, drawer.GetShapeData().OfType<EllipseDrawShape>().Single().Fill.Gradient);
    }

    [Fact]
    public void AnArcTurnedAQuarterOrMirroredIsDrawnOnTheTurnedOrMirroredPartOfItsEllipse()
    {
        // A quarter of a 20 by 10 ellipse, clockwise from its right end (20,5) to its bottom (10,10).
        string Drawn(AtomMatrix matrix)
        {
            var path = new DrawingPath();
            // The bounding box is 20 by 10, with a start angle of 0 and a sweep of 90 degrees.
            path.AddArc(0, 0, 20, 10, 0, 90);
            path.Transform(matrix);
            var drawer = new ShapeDrawer();
            drawer.DrawPath(path, new PelteMex.Rubicon.Drawing.Shapes.Pen(Color.Black));
            string svg = Assert.IsType<PathDrawShape>(Assert.Single(drawer.GetShapeData())).Path;
            // Each number is rounded to three places, including exponent forms such as 1E-15;
            // adding 0 turns -0 into 0 so no "-0" is printed.
            return Regex.Replace(svg, @"-?\d+(\.\d+)?(E-?\d+)?", n => (Math.Round(double.Parse(n.Value, CultureInfo.InvariantCulture), 3) + 0).ToString(CultureInfo.InvariantCulture)).Trim();
        }
        var turn = new AtomMatrix();
        // A 90 degree turn maps (x, y) to (-y, x), so (20, 5) becomes (-5, 20), (10, 10) becomes
        // (-10, 10), and the radii swap to 5 and 10.
        turn.Rotate(90);
        var mirror = new AtomMatrix();
        // Mirroring maps (x, y) to (-x, y), which reverses the direction and sets the sweep flag
        // to 0.
        mirror.Scale(-1, 1);
        // Turned clockwise, the arc runs clockwise from (-5,20) to (-10,10); mirrored, anticlockwise from (-20,5) to (-10,10).
        Assert.Equal("M -5 20 A5 10 0 0 1 -10 10", Drawn(turn));
        Assert.Equal("M -20 5 A10 5 0 0 0 -10 10", Drawn(mirror));
    }

    /// <summary>The text shapes of the label inside a button's symbol area: text and colour.</summary>
    private static IEnumerable<(string, int)> Label(Dictionary<string, AtomRenderData> data, string button)
    {
        // Single throws unless the button has exactly one child, and likewise for the symbol area
        // below.
        string symbol = data.Values.Single(d => d.ParentAtomId == button).AtomId;
        var label = Assert.IsType<LabelRenderData>(data.Values.Single(d => d.ParentAtomId == symbol));
        return label.Shapes.Cast<TextDrawShape>().Select(t => (t.Text, t.TextColor.ToArgb()));
    }
}
