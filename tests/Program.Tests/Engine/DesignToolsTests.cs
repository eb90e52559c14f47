/*
 * Tests the designer's tools on a DesignSurface: a tool is chosen through the Designer, pointer
 * input goes through the surface's Click and Drag or the activity's input interface, and the
 * resulting atom properties, scan order, scroll offset or operation result are asserted. Each test
 * opens its own named surface, so tests do not share atoms.
 */
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Input;
using Point = System.Drawing.Point;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class DesignToolsTests(EngineFixture engine)
{
    [Fact]
    public async Task AGridPageIsFilledScanOrderedEditedInPlaceAndPanned()
    {
        using var d = await DesignSurface.Open(engine, "Tools");
        // The layout switches to grid before any button is placed, so the Button tool places into
        // cells.
        await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = d.Page.UniqueId, Changes = [
            new AtomPropertyValue("PropertyLayoutType", (int)AtomLayoutType.Grid, AtomPropertyType.AtomLayoutType)] }]);
        // On a grid page the placed button takes the cell under the pointer and the grid is selected.
        d.Designer.SetCurrentTool(DesignToolType.Button);
        d.Click(new(100, 100));
        Atom first = Assert.Single(d.Page.Children);
        // One tuple comparison checks both the new button's cell and that the page, not the
        // button, is the selection.
        Assert.Equal((new Point(0, 0), d.Page), (first.GridLocation, d.Mode.SelectionList.Single().Atom));
        d.Click(d.Center(first));
        await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = first.UniqueId, Changes = [
            new AtomPropertyValue("RichTextEditorMarkedUpText", "Cell", AtomPropertyType.RichText)] }]);
        // True means the context menu item was found and run on the button's band.
        Assert.True(d.ContextMenu(d.Band(first), "activities.contextMenu.fillParent"));
        // Filling the page leaves 4 buttons at distinct locations, each carrying the first
        // button's text.
        Assert.Equal(4, d.Page.Children.Count);
        Assert.Equal(4, d.Page.Children.Select(b => b.BoundingBox.Location).Distinct().Count());
        Assert.All(d.Page.Children, b => Assert.Equal("Cell", d.Designer.GetAtomTextPlain(b.UniqueId)));

        // Scan order: the indicators at the buttons' top-left corners clicked last cell first.
        Atom[] cells = d.Page.Children.OrderBy(b => b.BoundingBox.Y).ThenBy(b => b.BoundingBox.X).ToArray();
        d.Designer.SetCurrentTool(DesignToolType.ScanOrder);
        // Indicators are clicked 5 pixels inside each button's top-left corner, in reverse order.
        // Click order becomes scan order, so cells[3], clicked first, gets 1.
        foreach (Atom cell in cells.Reverse())
            d.Click(new(d.Bounds(cell).X + 5, d.Bounds(cell).Y + 5));
        // Escape closes the scan order tool.
        Key("Escape");
        Assert.Equal([4, 3, 2, 1], cells.Select(c => c.ScanOrder));
        // A custom click order sets the page's group scan type to Custom.
        Assert.Equal(GroupScanType.Custom, d.Page.GroupScanType);

        // Edit in place: a selected button takes the typed letters as its text.
        d.Designer.SetCurrentTool(DesignToolType.Selector);
        // With the first cell selected, typed letters go into its text.
        d.Click(d.Band(cells[0]));
        foreach (char c in "Hi")
            Key(c.ToString(), "Key" + char.ToUpperInvariant(c));
        // Selecting another cell ends the edit, after which the first cell's text reads back as
        // "Hi".
        d.Click(d.Band(cells[3]));
        Assert.Equal("Hi", d.Designer.GetAtomTextPlain(cells[0].UniqueId));
        Assert.Equal("Cell", d.Designer.GetAtomTextPlain(cells[1].UniqueId));

        // Pan: at zoom 2 the page is larger than the surface and a drag scrolls it.
        d.Designer.SetZoom(2);
        Point scroll = d.Page.MainWindow.Scroll;
        d.Designer.SetCurrentTool(DesignToolType.Pan);
        // The pointer moves by (-50, -25), and at zoom 2 the scroll moves by twice that, (-100,
        // -50).
        d.Drag(new(400, 300), new(350, 275));
        Assert.Equal(new Point(scroll.X - 100, scroll.Y - 50), d.Page.MainWindow.Scroll);
        // ArrowLeft after the pan shifts the scroll X by +5, from -100 to -95 relative to the
        // start.
        Key("ArrowLeft");
        Assert.Equal(new Point(scroll.X - 95, scroll.Y - 50), d.Page.MainWindow.Scroll);

        // Each key is a KeyDown followed by a KeyUp, and the code defaults to the key name.
        void Key(string key, string? code = null)
        {
            d.Activity.GetInputInterface().KeyDown(new KeyboardEvent { Key = key, Code = code ?? key });
            d.Activity.GetInputInterface().KeyUp(new KeyboardEvent { Key = key, Code = code ?? key });
        }
    }

    [Fact]
    public async Task ARightClickOnAScanIndicatorLeavesTheOrderAndAFreeformButtonIsPlacedWhereItIsDrawn()
    {
        using var d = await DesignSurface.Open(engine, "RightScanFreeform");
        Atom b1 = d.Place(100, 100), b2 = d.Place(300, 100);
        d.Designer.SetCurrentTool(DesignToolType.ScanOrder);
        // The extra argument 2 makes this the right click named in the test; the scan order must
        // stay [1, 2] and the scan type must not become Custom.
        d.Click(new(d.Bounds(b2).X + 5, d.Bounds(b2).Y + 5), 2);
        Assert.Equal([1, 2], new[] { b1, b2 }.Select(b => b.ScanOrder));
        Assert.NotEqual(GroupScanType.Custom, d.Page.GroupScanType);

        // A triangle drawn with the freeform tool: the button's bounds on the page are the outline's.
        d.Designer.SetCurrentTool(DesignToolType.FreeformButton);
        IInputInterface input = d.Activity.GetInputInterface();
        // Triangle corners given in page coordinates and converted to screen points for the input
        // events.
        Point[] outline = [d.Mode.PageToScreen(new Point(100, 300)), d.Mode.PageToScreen(new Point(200, 300)), d.Mode.PageToScreen(new Point(150, 400))];
        // Pointer moves to the first corner, presses with Buttons = 1, drags with the button held
        // through the other corners, and releases at the last corner.
        input.MouseMove(new MouseEvent { X = outline[0].X, Y = outline[0].Y });
        input.MouseDown(new MouseEvent { Buttons = 1, X = outline[0].X, Y = outline[0].Y });
        foreach (Point p in outline.Skip(1))
            input.MouseMove(new MouseEvent { Buttons = 1, X = p.X, Y = p.Y });
        input.MouseUp(new MouseEvent { X = outline[2].X, Y = outline[2].Y });
        Atom freeform = Assert.Single(d.Page.Children.OfType<FreeformButton>());
        // The outline spans x from 100 to 200 and y from 300 to 400, so the bounds are (100, 300,
        // 100, 100).
        Assert.Equal(new Rectangle(100, 300, 100, 100), d.Bounds(freeform));
    }

    [Fact]
    public async Task ADynamicSelectionOpStartedOnAButtonTakesThePointerOverEmptySpace()
    {
        using var d = await DesignSurface.Open(engine, "DynamicStart");
        Atom button = d.Place(100, 100);
        // A selection operation begun on the button with true as its second argument.
        var op = new UiSelectionOp(d.Mode, true, button);
        IOp? newOp = null;
        // Moving to (600, 500) gives OpResult.None and hands over no new operation.
        Assert.Equal(OpResult.None, op.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 600, 500, 0), ref newOp));
    }
}
