/*
 * Drives the program's use mode through the interfaces the page calls. A Board builds a project
 * with a message window and two scripted buttons using simulated mouse drags and property changes,
 * then switches to use mode and clicks at surface points. The tests then check the message text,
 * the current page or project variables. PageCallbacks runs alongside each Board in a background
 * loop, answering the text-measurement and translation callbacks the engine sends to the page.
 * Board.Build must come first, Play saves the pages before switching mode, and Dispose stops the
 * activity before the callback loop.
 */
using System.Text.Json;
using Autofac;
using Common.NetStandard.RubiconInterface;
using Newtonsoft.Json;
using PelteMex.AppManager;
using PelteMex.AseCore.Ast;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.ActivityConverter;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class UseModeTests(EngineFixture engine)
{
    [Fact]
    public async Task InUseModeAClickOnAButtonRunsItsAction()
    {
        // Click points are surface coordinates: (325,325) falls on the Hi button and (525,325) on
        // Go.
        using var board = await Board.Build(engine, "Use");
        board.Play();
        board.Click(325, 325);
        Assert.Equal("Hello there", board.MessageText());
        board.Click(525, 325);
        // The Go button's OpenPage action names page Two, so the current page must be the id that
        // AddPage returned during the build.
        Assert.Equal(board.Two, board.Activity.GetCurrentPageId());
    }

    [Theory]
    [InlineData("Disabled", 325)]
    [InlineData("Hidden", 325)]
    [InlineData(null, 900)]
    public async Task ADisabledOrHiddenButtonOrAClickBesideTheButtonsRunsNothing(string? property, int x)
    {
        // The project name differs for each case, so each case gets its own project file.
        using var board = await Board.Build(engine, "Quiet" + property);
        // The property name also serves as the AtomPropertyType member name passed to Set.
        if (property != null)
            await board.Set(board.Hello, property, true, Enum.Parse<AtomPropertyType>(property));
        board.Play();
        // With no property set, x = 900 lies to the right of both buttons, so nothing is hit.
        board.Click(x, 325);
        // Empty message text and the unchanged Home page together show that neither action ran.
        Assert.Equal("", board.MessageText());
        Assert.Equal(board.Home, board.Activity.GetCurrentPageId());
    }

    [Fact]
    public async Task APauseThatAButtonInsertsLastsTheMillisecondsOfItsSlider()
    {
        // InsertPause comes from activity files (the editor offers no block for it); its slider gives 0 to 10000 ms.
        using var board = await Board.Build(engine, "Pause");
        int root = board.Activity.GetActivityTree(false).Id;
        // A project-level text variable on the activity tree root receives what the script reads
        // back.
        Assert.True(board.Activity.GetProjectVariableInterface().SetProjectVariables("Project", root, [new ProjectVariable { Name = "spoken", Type = AseValueType.Text }]));
        // The Hello button's Selected script is replaced by two assignments: first the pause, then
        // reading the message window's SpeechText into spoken.
        board.Activity.GetAtomScriptInterface().SaveScript([board.Hello], ScriptEventType.Selected,
            [Line("pause", "InsertPause(1500)"), Line("spoken", "GetText(GetScreenObject(\"Message Window\"), \"SpeechText\")")]);
        board.Play();
        board.Click(325, 325);
        // A 1500 ms pause appears in the speech text as the silence markup followed by a space.
        Assert.Equal("{:silence=1500} ", board.Activity.GetProjectVariableInterface().GetProjectVariables("Project", root).Single(v => v.Name == "spoken").Value);
    }

    /// <summary>
    /// Wraps an expression as the value assigned to the named variable, the block form SaveScript
    /// is given here.
    /// </summary>
    private static ScriptBlock Line(string name, string expression) =>
        new AssignmentBlock { AssignmentVariable = name, Value = new LiteralBlock { ValueType = RubiconValueType.Expression, Value = expression } };

    [Fact]
    public async Task InsertSymbolOnAButtonWithoutASymbolInsertsItsLabel()
    {
        using var board = await Board.Build(engine, "InsertSymbol");
        AtomScriptInterface scripts = board.Activity.GetAtomScriptInterface();
        // Picks the InsertSymbol action that takes no parameters, skipping any form of it that
        // takes some.
        ActionBlock insert = scripts.GetActions().Values.SelectMany(a => a).OfType<ActionBlock>().First(a => a.FunctionName == "InsertSymbol" && a.Params!.Count == 0);
        scripts.SaveScript([board.Hello], ScriptEventType.Selected, [insert]);
        board.Play();
        board.Click(325, 325);
        // Hello has the text Hi but no symbol, so its label is inserted, followed by a space.
        Assert.Equal("Hi ", board.MessageText());
    }

    [Fact]
    public async Task AnswersCopiedFromAnotherQuestionSelectOnTheirOwnQuestion()
    {
        using var board = await Board.Build(engine, "Answers");
        // Both questions are built on the app's current main window.
        MainWindow window = engine.AppMngr.AppUI.CurrentWindow.MainWindow;
        var question = new MultipleChoiceQuestion(window, "Tea?", ["yes", "no"], 0);
        var other = new MultipleChoiceQuestion(window, "Cake?", ["one", "two"], 0);
        // Answers is assigned from other, and the assertions require that checking one then
        // selects it on question while leaving other with no selection.
        question.Answers = other.Answers;
        question.Answers[1]!.Checked = true;
        Assert.Same(question.Answers[1], question.SelectedAnswer);
        Assert.Null(other.SelectedAnswer);
    }
}

/// <summary>
/// A board made as the page makes it, on a 1000x750 surface (so its 800x600 pages show at 1.25): on page Home a
/// message window dragged from (50,50) to (650,150), a button "Hi" clicked at (300,300) whose action inserts
/// "Hello there" into the message window, and a button "Go" at (500,300) whose action opens page Two.
/// </summary>
internal sealed class Board : IDisposable
{
    /// <summary>
    /// Answers page callbacks for this board's lifetime and is disposed after the activity.
    /// </summary>
    private PageCallbacks _page = null!;
    public ActivityManager Activity { get; private set; } = null!;
    public int Home { get; private set; }
    public int Two { get; private set; }
    public string MessageWindow { get; private set; } = null!;
    public string Hello { get; private set; } = null!;
    public string Next { get; private set; } = null!;
    /// <summary>
    /// Fetched from the activity on each use rather than stored.
    /// </summary>
    private DesignerInterface Designer => Activity.GetDesignerInterface();

    public static async Task<Board> Build(EngineFixture engine, string name)
    {
        // PageCallbacks only answers scripts sent after it is constructed, so it is started before
        // the activity is created.
        var board = new Board { _page = new PageCallbacks(engine) };
        var service = await engine.Create<ActivityService>();
        // The project file goes under the user projects path with the given name, and the 800x600
        // page Home is created with it.
        board.Activity = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, name), Type = ProjectFileType.Project, Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        // Home is whichever page is current right after creation.
        board.Home = board.Activity.GetCurrentPageId();
        // AddPage returns a nullable id, and .Value throws if no page was added.
        board.Two = board.Activity.AddPage("Two", 800, 600)!.Value;
        // Home is opened again explicitly, so the atoms below are placed on it.
        Assert.True(board.Activity.OpenPage(board.Home));
        // The surface is sized before anything is placed, so every point below is a point on the
        // 1000x750 surface.
        board.Activity.GetDrawingSurfaceInterface().SizeChanged(1000, 750);
        // The message window is dragged out to its size, while each button is pressed and released
        // at one point, so the designer decides the button's size.
        board.MessageWindow = board.Place(DesignToolType.MessageWindow, 50, 50, 650, 150);
        board.Hello = board.Place(DesignToolType.Button, 300, 300, 300, 300);
        board.Next = board.Place(DesignToolType.Button, 500, 300, 500, 300);
        // The text is appended after the atom's current markup rather than replacing it.
        await board.Set(board.Hello, "RichTextEditorMarkedUpText", board.Markup(board.Hello) + "Hi", AtomPropertyType.RichText);
        await board.Set(board.Hello, "BgColor", "#FF0000", AtomPropertyType.BgColor);
        await board.Set(board.Next, "RichTextEditorMarkedUpText", board.Markup(board.Next) + "Go", AtomPropertyType.RichText);

        AtomScriptInterface scripts = board.Activity.GetAtomScriptInterface();
        // All the action blocks the script interface offers, flattened from its grouped lists.
        var actions = scripts.GetActions().Values.SelectMany(a => a).OfType<ActionBlock>().ToList();
        ActionBlock Action(string name, string value)
        {
            // Takes the first action of that name with exactly one parameter and writes the value
            // into its literal; the block in the list is changed in place, so each name is used
            // only once here.
            ActionBlock action = actions.First(a => a.FunctionName == name && a.Params!.Count == 1);
            ((LiteralBlock)action.Params![0].Value!).Value = value;
            return action;
        }
        scripts.SaveScript([board.Hello], ScriptEventType.Selected, [Action("InsertText", "Hello there")]);
        scripts.SaveScript([board.Next], ScriptEventType.Selected, [Action("OpenPage", "Two")]);
        return board;
    }

    /// <summary>The designer's tool placed with the mouse: pressed at one point, dragged and released at another.</summary>
    private string Place(DesignToolType tool, int x, int y, int toX, int toY)
    {
        Designer.SetCurrentTool(tool);
        IInputInterface input = Activity.GetInputInterface();
        // Buttons is 1 while the mouse is held and is left out on release.
        input.MouseDown(new MouseEvent { Button = 0, Buttons = 1, X = x, Y = y });
        // The mouse moves to the midpoint and then to the end point before release; for the
        // buttons both points equal the start.
        input.MouseMove(new MouseEvent { Buttons = 1, X = (x + toX) / 2, Y = (y + toY) / 2 });
        input.MouseMove(new MouseEvent { Buttons = 1, X = toX, Y = toY });
        input.MouseUp(new MouseEvent { Button = 0, X = toX, Y = toY });
        // Placing must leave the new atom as the only selection, and Single fails otherwise.
        return Assert.Single(Designer.GetSelectedAtoms()!).AtomId;
    }

    /// <summary>
    /// First throws if the atom has no such property, and the cast expects a string value.
    /// </summary>
    private string Markup(string atomId) => (string)Designer.GetAtom(atomId).PropertyValues.First(p => p.Name == "RichTextEditorMarkedUpText").Value;

    /// <summary>
    /// Sends a single property change for a single atom; callers await the returned task.
    /// </summary>
    public Task Set(string atomId, string name, object value, AtomPropertyType type) =>
        Designer.SetAtomValues([new AtomValueChanges { AtomId = atomId, Changes = [new AtomPropertyValue(name, value, type)] }]);

    /// <summary>The app menu's switch to use mode on the page being edited, after saving it.</summary>
    public void Play()
    {
        Designer.SaveOpenPages();
        // The mode switch starts on the page that is current after saving.
        Activity.SetApplicationMode(ApplicationMode.Use, Activity.GetCurrentPageId());
    }

    /// <summary>A click at a point of the surface, then the page's idle calls until the program asks for no more.</summary>
    public void Click(int x, int y)
    {
        IInputInterface input = Activity.GetInputInterface();
        input.MouseDown(new MouseEvent { Button = 0, Buttons = 1, X = x, Y = y });
        input.MouseUp(new MouseEvent { Button = 0, X = x, Y = y });
        // At most 50 idle passes of AppIdle(100) run, and the loop stops early once AppIdle
        // returns false.
        for (var i = 0; i < 50 && Activity.GetDrawingSurfaceInterface().AppIdle(100); i++) { }
    }

    /// <summary>
    /// Plain text of the message window, which the tests compare with "" when no action ran.
    /// </summary>
    public string? MessageText() => Designer.GetAtomTextPlain(MessageWindow);

    /// <summary>The render data the page fetches until no update is pending, the latest of each atom.</summary>
    public Dictionary<string, AtomRenderData> Render()
    {
        // Keyed by AtomId, or by AtomType when the data has no id, so later updates overwrite
        // earlier ones.
        var latest = new Dictionary<string, AtomRenderData>();
        var surface = Activity.GetDrawingSurfaceInterface();
        // The first fetch passes true, and further fetches run only while the last update reports
        // PendingUpdates.
        for (var update = surface.GetAtomsToRender(true); update != null; update = update.PendingUpdates ? surface.GetAtomsToRender() : null)
            foreach (AtomRenderData data in update.Updates)
                latest[data.AtomId ?? data.AtomType] = data;
        return latest;
    }

    public void Dispose()
    {
        // The activity is disposed before the callback loop, so callbacks made during its shutdown
        // still get answers.
        Activity.Dispose();
        _page.Dispose();
    }
}

/// <summary>
/// The page's side of the callbacks that placing and drawing atoms wait for: textMeasurementService, measured with
/// the engine's own HarfBuzz measurer on the fixture's font, and translationService, answered with the string's
/// default text (the page's string tables are not in the repo). A subclass answers other callbacks instead.
/// </summary>
internal class PageCallbacks : IDisposable
{
    /// <summary>
    /// Only scripts that start with this call are treated as callback requests, and all others are
    /// ignored.
    /// </summary>
    private const string Prefix = "rubicon.RubiconService.invokeJsCallbackAsync(\"";
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _loop;
    private readonly ITextMeasurementService _measurer;

    public PageCallbacks(EngineFixture engine)
    {
        // Uses the engine's own text measurer, so the answers match the engine's measurements.
        _measurer = engine.Container.Resolve<Lazy<ConverterRenderingBundle>>().Value.TextMeasurement;
        int seen;
        // Counts the scripts already sent, so only scripts added after construction are answered.
        lock (engine.Scripts) seen = engine.Scripts.Count;
        _loop = Task.Run(async () =>
        {
            while (!_stop.IsCancellationRequested)
            {
                string[] scripts;
                // Under the lock, takes the scripts added since the last pass and moves the mark
                // to the current count.
                lock (engine.Scripts) (scripts, seen) = (engine.Scripts.Skip(seen).ToArray(), engine.Scripts.Count);
                foreach (string script in scripts.Where(s => s.StartsWith(Prefix)))
                {
                    // Drops everything up to the opening parenthesis and the last two characters,
                    // then wraps the rest in brackets so it parses as a JSON array of handler
                    // name, request and proxy object.
                    JsonElement args = JsonDocument.Parse("[" + script[(script.IndexOf('(') + 1)..^2] + "]").RootElement;
                    string? answer = Answer(args[0].GetString()!, args[1]);
                    // A null answer means this class does not serve that handler, so nothing is
                    // sent back.
                    if (answer != null)
                        await engine.Page.Invoke(new JsMessage
                        {
                            InvokeType = InvokeType.InvokeMethod, MethodName = "SetResult", CallbackId = "page",
                            ProxyKey = args[2].GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!,
                            Parameters = [System.Text.Json.JsonSerializer.SerializeToElement(answer)],
                        });
                }
                // Polls every 5 ms; the delay ignores the token, so stopping waits for at most one
                // more pass.
                await Task.Delay(5);
            }
        });
    }

    /// <summary>The text the page answers to a callback (handler name, request), or null for none.</summary>
    protected virtual string? Answer(string handler, JsonElement request)
    {
        // Deserializes the request's nested request property into the given measurement request
        // type.
        T Request<T>() => JsonConvert.DeserializeObject<T>(request.GetProperty("request").GetRawText())!;
        // translationService answers with the deserialized string's text; textMeasurementService
        // dispatches on method, sending any method other than measureText or splitAt to
        // SplitAtExact; other handlers give null.
        object? answer = handler switch
        {
            "translationService" => JsonConvert.DeserializeObject<TranslatableString>(request.GetRawText())!.ToString(),
            "textMeasurementService" => request.GetProperty("method").GetString() switch
            {
                "measureText" => _measurer.MeasureText(Request<TextMeasureRequest>()),
                "splitAt" => _measurer.SplitAt(Request<TextSplitRequest>()),
                _ => _measurer.SplitAtExact(Request<TextSplitRequest>()),
            },
            _ => null,
        };
        // The answer becomes JSON text through Newtonsoft, which the loop then sends as a single
        // JSON string parameter.
        return answer == null ? null : JsonConvert.SerializeObject(answer);
    }

    public void Dispose()
    {
        // Cancels first and then waits, so the loop has finished before Dispose returns.
        _stop.Cancel();
        _loop.Wait();
    }
}
