/*
 * Drives the designer on an activity open in design mode through DesignSurface, which turns page
 * points into mouse events and answers context menus. The tests cover placing, labelling,
 * aligning, spacing, arraying, resizing, locking, zooming, moving, editing in place, pasting,
 * dropping and undo/redo, each checked on the resulting bounds and state. A button clicked at
 * 100,100 lands at 99,99 as 50x50, the base of the numbers below. DesignSurface opens each
 * activity at zoom 1 on a fixed surface.
 */
using System.Drawing;
using System.Text.Json;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Mobile;
using ProjectSys;
using DesignMode = PelteMex.AppManager.DesignMode;
using Color = System.Drawing.Color;
using Page = PelteMex.Atom.Page;
using Point = System.Drawing.Point;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class DesignModeTests(EngineFixture engine)
{
    /// <summary>
    /// Walks one page through most design actions in sequence; each step starts from the bounds the
    /// previous one left.
    /// </summary>
    [Fact]
    public async Task ButtonsArePlacedLabelledAlignedSpacedArrayedResizedLockedZoomedAndUndone()
    {
        using var d = await DesignSurface.Open(engine, "Design");
        Atom b1 = d.Place(100, 100);
        Assert.Equal(DesignToolType.Selector, d.Designer.GetCurrentTool());
        var values = await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = b1.UniqueId, Changes = [
            new AtomPropertyValue("RichTextEditorMarkedUpText", "Hello", AtomPropertyType.RichText),
            new AtomPropertyValue("BgColor", "#FF0000", AtomPropertyType.BgColor)] }]);
        Assert.Equal("Hello", d.Designer.GetAtomTextPlain(b1.UniqueId));
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), b1.BgColor.CurVal.ToArgb());
        Assert.Equal(b1.BgColor.CurVal, Assert.Single(values).PropertyValues.First(p => p.Name == "BgColor").Value);

        // b2 lands at 299,129 and b3 at 449,89; the drag from 50,50 to 550,250 rubber-bands all
        // three.
        Atom b2 = d.Place(300, 130), b3 = d.Place(450, 90);
        d.Drag(new(50, 50), new(550, 250));
        Assert.Equal([b1, b2, b3], d.Mode.SelectionList.Select(s => s.Atom).OrderBy(a => a.BoundingBox.X));
        d.Designer.AlignAtom(AlignmentType.Top);
        // Top alignment takes the highest top edge, b3's 89.
        Assert.All(d.Page.Children, b => Assert.Equal(89, b.BoundingBox.Y));
        Assert.True(d.ContextMenu(d.Band(b1), "activities.contextMenu.makeHorizontalSpacingEven"));
        // The outer left edges stay at 99 and 449. The span to 499 is 400 with 150 taken by
        // buttons, leaving two gaps of 125, so the middle button goes to 99 + 50 + 125 = 274.
        Assert.Equal([99, 274, 449], d.Page.Children.Select(b => b.BoundingBox.X));

        d.Designer.SetCurrentTool(DesignToolType.RectArray);
        // Dragging the array tool from b1's centre, 124,114, down to 255 adds copies of b1 below
        // it at a 60-pixel step, text included.
        d.Drag(d.Center(b1), new(125, 255));
        Assert.Equal([(99, 89), (274, 89), (449, 89), (99, 149), (99, 209)], d.Page.Children.Select(b => (b.BoundingBox.X, b.BoundingBox.Y)));
        Assert.Equal("Hello", d.Designer.GetAtomTextPlain(d.Page.Children[4].UniqueId));

        d.Click(d.Center(b2));
        Rectangle r = d.Bounds(b2);
        // Grabbing 4 pixels inside the bottom-right corner and releasing at right+30, bottom+20
        // moves the edges to the release point: 274,89 with size 80x70.
        d.Drag(new(r.Right - 4, r.Bottom - 4), new(r.Right + 30, r.Bottom + 20));
        Assert.Equal(new Rectangle(274, 89, 80, 70), b2.BoundingBox);
        Assert.True(d.ContextMenu(d.Band(b2), "activities.contextMenu.lock"));
        Assert.True(b2.Locked);
        d.Drag(d.Band(b2), new(400, 400));
        Assert.Equal(new Rectangle(274, 89, 80, 70), b2.BoundingBox);

        d.Designer.ZoomIn();
        Assert.Equal(1.25f, d.Page.Scale.X);
        // 800x600 scaled by 1.25 gives 1000x750.
        Assert.Equal(new System.Drawing.Size(1000, 750), d.Page.ScreenRect.Size);
        d.Designer.ZoomOut();
        Assert.Equal(1f, d.Page.Scale.X);

        // Zooming added no undo step, so Undo reverts the lock and keeps the resize. The atom is
        // looked up again by id, so the check does not depend on b2 still being the instance on
        // the page.
        Assert.True(d.Designer.Undo());
        Assert.False(d.Atom(b2.UniqueId).Locked);
        Assert.Equal(new Rectangle(274, 89, 80, 70), d.Atom(b2.UniqueId).BoundingBox);
        Assert.True(d.Designer.Redo());
        Assert.True(d.Atom(b2.UniqueId).Locked);
        Assert.True(d.Designer.HasUnsavedChanges());
    }

    /// <summary>
    /// With one atom selected, Right moves it to the page's right edge. After a click on empty page
    /// clears the selection, Left changes nothing. The single Undo then returns the atom to 99,
    /// showing that the refused align left no step.
    /// </summary>
    [Fact]
    public async Task AlignWithOneAtomAlignsItInThePageAndWithNoneIsRefusedWithoutAnUndoStep()
    {
        using var d = await DesignSurface.Open(engine, "AlignOne");
        Atom b = d.Place(100, 100);
        d.Designer.AlignAtom(AlignmentType.Right);
        Assert.Equal(new Rectangle(d.Page.ClientRect.Width - 50, 99, 50, 50), b.BoundingBox);
        d.Click(new(600, 500));
        Assert.Empty(d.Mode.SelectionList);
        d.Designer.AlignAtom(AlignmentType.Left);
        Assert.Equal(d.Page.ClientRect.Width - 50, b.BoundingBox.X);
        Assert.True(d.Designer.Undo());
        Assert.Equal(new Rectangle(99, 99, 50, 50), d.Atom(b.UniqueId).BoundingBox);
    }

    /// <summary>
    /// Two selected atoms get no even-spacing item, so ContextMenu finds no such label, closes the
    /// menu and returns false.
    /// </summary>
    [Fact]
    public async Task SpacingIsOfferedForThreeAtomsOnly()
    {
        using var d = await DesignSurface.Open(engine, "SpaceTwo");
        Atom b1 = d.Place(100, 100);
        d.Place(300, 130);
        d.Drag(new(50, 50), new(400, 250));
        Assert.Equal(2, d.Mode.SelectionList.Count);
        Assert.False(d.ContextMenu(d.Band(b1), "activities.contextMenu.makeHorizontalSpacingEven"));
        Assert.Equal([99, 299], d.Page.Children.Select(b => b.BoundingBox.X));
    }

    /// <summary>
    /// Grabbing the band and moving by 37,23 takes the button from 99,99 to 136,122.
    /// </summary>
    [Fact]
    public async Task UndoOfAMoveRestoresTheExactBoundsAndRedoMovesItAgain()
    {
        using var d = await DesignSurface.Open(engine, "Move");
        Atom b = d.Place(100, 100);
        Point grab = d.Band(b);
        d.Drag(grab, new(grab.X + 37, grab.Y + 23));
        Assert.Equal(new Rectangle(136, 122, 50, 50), b.BoundingBox);
        Assert.True(d.Designer.Undo());
        Assert.Equal(new Rectangle(99, 99, 50, 50), d.Atom(b.UniqueId).BoundingBox);
        Assert.True(d.Designer.Redo());
        Assert.Equal(new Rectangle(136, 122, 50, 50), d.Atom(b.UniqueId).BoundingBox);
    }

    /// <summary>
    /// b2 is selected as the last placed, and clicking b1's band starts editing in place. The typed
    /// keys and the ending click must form one undo step, since a single Undo clears the text.
    /// </summary>
    [Fact]
    public async Task AnEditInPlaceEndedByAClickElsewhereIsUndoneAndRedoneAsOneStep()
    {
        using var d = await DesignSurface.Open(engine, "EditUndo");
        Atom b1 = d.Place(100, 100);
        d.Place(300, 100);
        d.Click(d.Band(b1));
        IInputInterface input = d.Activity.GetInputInterface();
        foreach (char c in "Hi")
        {
            input.KeyDown(new KeyboardEvent { Key = c.ToString(), Code = "Key" + char.ToUpperInvariant(c) });
            input.KeyUp(new KeyboardEvent { Key = c.ToString(), Code = "Key" + char.ToUpperInvariant(c) });
        }
        d.Click(new(600, 500));
        Assert.True(d.Designer.Undo());
        Assert.Equal(["", ""], d.Page.Children.Select(a => d.Designer.GetAtomTextPlain(a.UniqueId)));
        Assert.True(d.Designer.Redo());
        Assert.Equal("Hi", d.Designer.GetAtomTextPlain(b1.UniqueId));
    }

    /// <summary>
    /// The tab view is the only atom, so next and previous have nothing else to move to and must
    /// keep it selected.
    /// </summary>
    [Fact]
    public async Task NextAndPreviousKeepTheSelectionOnAPageWithOnlyAnEmptyTabView()
    {
        using var d = await DesignSurface.Open(engine, "TabViewOnly");
        d.Designer.SetCurrentTool(DesignToolType.TabView);
        d.Click(new(200, 200));
        Atom tabView = Assert.Single(d.Mode.SelectionList).Atom;
        IInputInterface input = d.Activity.GetInputInterface();
        input.SysButtonDown(SysButton.SelectNext);
        input.SysButtonDown(SysButton.SelectPrevious);
        Assert.Same(tabView, Assert.Single(d.Mode.SelectionList).Atom);
    }

    /// <summary>
    /// Copy then two pastes: each paste is a new atom with its own id, placed 10 pixels right and
    /// down from the previous one and left as the only selection.
    /// </summary>
    [Fact]
    public async Task EachPasteIsANewAtomWithANewIdOneCascadeStepFurther()
    {
        using var d = await DesignSurface.Open(engine, "Paste");
        Atom b = d.Place(100, 100);
        await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = b.UniqueId, Changes = [new AtomPropertyValue("RichTextEditorMarkedUpText", "Copy me", AtomPropertyType.RichText)] }]);
        IInputInterface input = d.Activity.GetInputInterface();
        input.SysButtonDown(SysButton.Copy);
        input.SysButtonDown(SysButton.Paste);
        input.SysButtonDown(SysButton.Paste);
        Assert.Equal(3, d.Page.Children.Select(a => a.UniqueId).Distinct().Count());
        Assert.Equal([(99, 99), (109, 109), (119, 119)], d.Page.Children.Select(a => (a.BoundingBox.X, a.BoundingBox.Y)));
        Assert.All(d.Page.Children, a => Assert.Equal("Copy me", d.Designer.GetAtomTextPlain(a.UniqueId)));
        Assert.Same(d.Page.Children[2], Assert.Single(d.Mode.SelectionList).Atom);
    }

    /// <summary>
    /// A standard button offers no clear-contents item, while a group button placed with its tool
    /// does.
    /// </summary>
    [Fact]
    public async Task AStandardButtonIsNoContainerOfItsSymbolWhileAGroupButtonIs()
    {
        using var d = await DesignSurface.Open(engine, "Container");
        Atom b1 = d.Place(100, 100), b2 = d.Place(300, 100);
        Assert.False(d.ContextMenu(d.Center(b2), "activities.contextMenu.clearContents"));
        d.Drag(new(50, 50), new(400, 250));
        // Both buttons are selected, so dragging b1's centre by 20,10 moves both: 99,99 becomes
        // 119,109 and 299,99 becomes 319,109.
        d.Drag(d.Center(b1), new(d.Center(b1).X + 20, d.Center(b1).Y + 10));
        Assert.Equal([(119, 109), (319, 109)], d.Page.Children.Select(b => (b.BoundingBox.X, b.BoundingBox.Y)));
        // Lock applies to the whole selection, so both buttons end up locked.
        Assert.True(d.ContextMenu(d.Center(b1), "activities.contextMenu.lock"));
        Assert.All(d.Page.Children, b => Assert.True(b.Locked));

        d.Designer.SetCurrentTool(DesignToolType.GroupButton);
        d.Click(new(500, 100));
        Assert.True(d.ContextMenu(d.Center(d.Page.Children[2]), "activities.contextMenu.clearContents"));
    }

    [Fact]
    public async Task AMessageWindowAndALinePlacedWithOneClickTakeASizeFromTheirTools()
    {
        using var d = await DesignSurface.Open(engine, "MessageWindowClick");
        // A single click, with no drag, must still give these tools a non-zero size.
        foreach (DesignToolType tool in new[] { DesignToolType.MessageWindow, DesignToolType.Line })
        {
            d.Designer.SetCurrentTool(tool);
            d.Click(new(100, 100));
            Assert.True(Assert.Single(d.Mode.SelectionList).Atom.BoundingBox is { Width: > 0, Height: > 0 });
        }
    }

    [Fact]
    public async Task ADroppedSymbolAndADroppedToolArePlacedAtTheDropPoint()
    {
        using var d = await DesignSurface.Open(engine, "Drop");
        IInputInterface input = d.Activity.GetInputInterface();
        Point[] points = [new(300, 250), new(600, 400)];
        DragItem[] items = [new() { Type = "draggable/Symbol", Id = "4711", Name = "cat" }, new() { Type = "draggable/DesignTool", Id = "Label" }];
        // Each item goes through the full sequence of enter, over, drop and leave in screen
        // coordinates. The symbol item becomes a SmartSym and the Label design tool a Label, each
        // centred on its point.
        for (int i = 0; i < items.Length; i++)
        {
            // The page's drag comes in from the left and is dropped at the point.
            Point p = d.Mode.PageToScreen(points[i]);
            await input.DragEnter(new MouseEvent { Buttons = 1, X = p.X - 50, Y = p.Y }, items[i]);
            await input.DragOver(new MouseEvent { Buttons = 1, X = p.X, Y = p.Y }, items[i]);
            await input.DragDrop(new MouseEvent { Buttons = 1, X = p.X, Y = p.Y }, items[i]);
            await input.DragLeave(new MouseEvent { X = p.X, Y = p.Y }, items[i]);
        }
        Assert.Equal([typeof(SmartSym), typeof(PelteMex.Atom.Label)], d.Page.Children.Select(a => a.GetType()));
        // d.Center gives page coordinates, so the centres compare directly with the drop points.
        Assert.Equal(points, d.Page.Children.Select(d.Center));
        Assert.True(d.Designer.HasUnsavedChanges());
    }

    /// <summary>
    /// SetZoom(10) clamps to 6, and ZoomIn at the maximum stays there; SetZoom(0.1) clamps to 0.25,
    /// and ZoomOut stays there. Distinct folds repeated reports of the same value.
    /// </summary>
    [Fact]
    public async Task ZoomStaysBetweenAQuarterAndSixTimes()
    {
        using var d = await DesignSurface.Open(engine, "Zoom");
        var zooms = new List<float>();
        d.Designer.CurrentZoomChanged += zooms.Add;
        d.Designer.SetZoom(10);
        d.Designer.ZoomIn();
        d.Designer.SetZoom(0.1f);
        d.Designer.ZoomOut();
        Assert.Equal([6f, 0.25f], zooms.Distinct());
        Assert.Equal(0.25f, d.Page.Scale.X);
    }
}

/// <summary>
/// An activity open in design mode as the page shows it: an 800x600 page on a 1000x700 surface at zoom 1 (so the page
/// sits at 100,50), driven through DesignerInterface and the mouse through InputInterface in page coordinates.
/// </summary>
internal sealed class DesignSurface : IDisposable
{
    /// <summary>
    /// Set only by Open, through the object initializer.
    /// </summary>
    private EngineFixture _engine = null!;
    private PageCallbacks _callbacks = null!;
    public ActivityManager Activity { get; private set; } = null!;
    public DesignerInterface Designer => Activity.GetDesignerInterface();
    private IInputInterface Input => Activity.GetInputInterface();
    /// <summary>
    /// These casts assume the engine's current window is a MainWindowHost in design mode; Mode
    /// fails under another mode handler.
    /// </summary>
    private MainWindowHost Host => (MainWindowHost)_engine.AppMngr.AppUI.CurrentWindow;
    public DesignMode Mode => (DesignMode)Host.CurrentModeHandler;
    public Page Page => Host.MainWindow.CurrentPage;

    /// <summary>
    /// Creates the activity with a Home page, then sizes the drawing surface and fixes the zoom, so
    /// the page-to-screen mapping is known before any mouse event.
    /// </summary>
    public static async Task<DesignSurface> Open(EngineFixture engine, string name)
    {
        var d = new DesignSurface { _engine = engine, _callbacks = new PageCallbacks(engine) };
        d.Activity = (await engine.Create<ActivityService>()).CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, name), Type = ProjectFileType.Project, Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        d.Activity.GetDrawingSurfaceInterface().SizeChanged(1000, 700);
        d.Designer.SetZoom(1);
        return d;
    }

    /// <summary>The atom's bounds on the page, where the mouse is pointed (BoundingBox is in its parent's client area).</summary>
    public Rectangle Bounds(Atom a) => Mode.ScreenToPage(a.ScreenRect);

    /// <summary>
    /// Integer division: a 50x50 button at 99,99 has its centre at 124,124.
    /// </summary>
    public Point Center(Atom a) => new(Bounds(a).X + Bounds(a).Width / 2, Bounds(a).Y + Bounds(a).Height / 2);

    /// <summary>A point on the band inside a selected button's edge, which grabs the button.</summary>
    public Point Band(Atom a) => new(Bounds(a).X + 3, Bounds(a).Y + 12);

    public Atom Atom(string id) => Page.Children.Single(a => a.UniqueId == id);

    /// <summary>The Button tool clicked at a point; returns the new button.</summary>
    public Atom Place(int x, int y)
    {
        Designer.SetCurrentTool(DesignToolType.Button);
        Click(new(x, y));
        // Single also checks that the click left exactly one atom selected.
        return Assert.Single(Mode.SelectionList).Atom;
    }

    /// <summary>
    /// A click is a drag of zero length; button 2 is the right button.
    /// </summary>
    public void Click(Point p, int button = 0) => Drag(p, p, button);

    /// <summary>The pointer moved to from, pressed, dragged to to and released.</summary>
    public void Drag(Point from, Point to, int button = 0)
    {
        Point a = Mode.PageToScreen(from), b = Mode.PageToScreen(to);
        // Buttons is a bit mask of the held buttons: 2 while the right button is down, otherwise
        // 1.
        int held = button == 2 ? 2 : 1;
        Input.MouseMove(new MouseEvent { X = a.X, Y = a.Y });
        Input.MouseDown(new MouseEvent { Button = button, Buttons = held, X = a.X, Y = a.Y });
        // Passing through the midpoint gives the designer a move between press and release before
        // the end point.
        Input.MouseMove(new MouseEvent { Buttons = held, X = (a.X + b.X) / 2, Y = (a.Y + b.Y) / 2 });
        Input.MouseMove(new MouseEvent { Buttons = held, X = b.X, Y = b.Y });
        // The release carries no held buttons.
        Input.MouseUp(new MouseEvent { Button = button, X = b.X, Y = b.Y });
    }

    /// <summary>A right click at p, the page picking the menu item labelled label or, when there is none, closing the menu.</summary>
    public bool ContextMenu(Point p, string label)
    {
        int seen;
        // Scripts sent before the click are counted, so only a menu shown by this click is
        // matched.
        lock (_engine.Scripts) seen = _engine.Scripts.Count;
        // The waiting runs on another task started before the click, and its result is read only
        // after Click returns.
        var answer = Task.Run(async () =>
        {
            string? script = null;
            for (var i = 0; script == null; i++)
            {
                // 2000 polls 5 ms apart give up after about ten seconds.
                if (i == 2000)
                    throw new TimeoutException("The program showed no context menu.");
                await Task.Delay(5);
                lock (_engine.Scripts) script = _engine.Scripts.Skip(seen).FirstOrDefault(s => s.Contains("(\"popupMenuService\""));
            }
            // The call's arguments sit between the first parenthesis and the last two characters;
            // wrapping them in brackets parses them as one JSON array.
            JsonElement args = JsonDocument.Parse("[" + script[(script.IndexOf('(') + 1)..^2] + "]").RootElement;
            string? id = Find(args[1].GetProperty("menu").GetProperty("items"));
            // Answering the page proxy with the item id picks that item; with the closed id the
            // menu is dismissed, and the method returns false.
            await _engine.Page.Invoke(new JsMessage
            {
                InvokeType = InvokeType.InvokeMethod, MethodName = "SetResult", CallbackId = "menu",
                ProxyKey = args[2].GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!,
                Parameters = [JsonSerializer.SerializeToElement(id ?? PopupMenuHandler.MenuClosedCommandId)],
            });
            return id != null;
        });
        Click(p, 2);
        return answer.GetAwaiter().GetResult();

        // Searches the items depth first through their children and returns the first id whose
        // label matches.
        string? Find(JsonElement items) => items.EnumerateArray().Select(i => i.GetProperty("label").GetString() == label ? i.GetProperty("id").GetString()
            : i.TryGetProperty("children", out var children) ? Find(children) : null).FirstOrDefault(id => id != null);
    }

    public void Dispose()
    {
        Activity.Dispose();
        _callbacks.Dispose();
    }
}
