/*
 * Tests printing by driving the shared engine the way the page does. Each test builds an activity
 * in C#, saves it, then reopens it through page messages so that the activity, its designer and
 * its print manager come back as proxy keys. It then asks a PdfAtomPrintService proxy to print.
 * Printing calls back into the page through async JS callbacks. WaitForCallback finds that call
 * among the scripts recorded since the test began and returns its arguments. The test answers the
 * PDF callback through the proxy it was handed, the way the page would.
 */
using System.Text.Json;
using Autofac;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Printing;
using ProjectSys;

namespace Program.Tests.Engine;

/// <summary>
/// Joins the engine collection, so this class gets the one started engine and never runs beside
/// another engine test.
/// </summary>
[Collection(EngineCollection.Name)]
public class PrintTests(EngineFixture engine)
{

    [Fact]
    public async Task ThePageGetsThePrintDataOfEachPageAndThePdfItMakesIsWritten()
    {
        using var page = new PageCallbacks(engine);
        // buttonOnTwo puts a Button on both pages, which is what lets every page pass the Button
        // check below.
        var (activity, printManager) = await OpenForPrint("Print", 800, 600, buttonOnTwo: true);
        try
        {
            // Made by a constructor message rather than engine.Create, because PrintAsync is
            // called through the page and needs the printer as a proxy key.
            string printer = engine.Key(await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeConstructor, AssemblyName = "PelteMex.Rubicon", TypeName = typeof(PdfAtomPrintService).FullName }));
            // Not awaited yet: the print waits for the page's answer to pdfGeneratorService. The
            // task goes to WaitForCallback so that an early failure surfaces instead of a 30 s
            // timeout.
            Task<JsonElement> print = engine.Call(printer, "PrintAsync", printManager, "Board.bm", PrintPageScaling.Fit, false);

            // args[0] is the callback key itself, args[1] the print data and args[2] the proxy
            // that takes the page's result.
            JsonElement[] args = await WaitForCallback("pdfGeneratorService", print);
            var pages = args[1].GetProperty("pages").EnumerateArray().ToList();
            Assert.Equal(["Home", "Two"], pages.Select(p => p.GetProperty("name").GetString()));
            Assert.All(pages, p => Assert.Contains(p.GetProperty("renderData").EnumerateArray(), a => a.GetProperty("atomType").GetString() == "Button"));
            // Any bytes will do; they only have to come back unchanged in the written file.
            byte[] pdf = "%PDF-1.4 board"u8.ToArray();
            // The page hands back the PDF as base64; the program writes the decoded bytes.
            await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeMethod, ProxyKey = engine.Key(args[2]), MethodName = "SetResult", Parameters = [JsonSerializer.SerializeToElement(Convert.ToBase64String(pdf))] });
            // Awaited only after SetResult, so the file exists by the time it is looked for.
            await print;

            string file = Assert.Single(Directory.GetFiles(Path.Combine(engine.Paths.UserDataPath, "pdf")));
            Assert.StartsWith("Board ", Path.GetFileName(file));
            Assert.Equal(pdf, File.ReadAllBytes(file));
        }
        finally
        {
            // The activity is disposed whatever happened, so the next test on the shared engine
            // starts without it open.
            activity.Dispose();
        }
    }

    [Fact]
    public async Task APageLargerThanThePaperIsTiledRowByRowAndOnlyItsContentCounts()
    {
        using var page = new PageCallbacks(engine);
        // Paper 816x1056 against a 1000x1500 page: the empty page Two needs two columns (1000 >
        // 816) and two rows (1500 > 1056), hence four tiles.
        var (activity, printManager) = await OpenForPrint("Tiles", 1000, 1500, buttonOnTwo: false);
        try
        {
            // Offsets are negative: each tile shifts the page left by 816 per column and up by
            // 1056 per row, in row order.
            var tiles = (await engine.Call(printManager, "GetPrintablePages", new PrintSize { Width = 816, Height = 1056 })).EnumerateArray()
                .Select(t => (t.GetProperty("name").GetString(), Offset(t.GetProperty("offset"))));
            // Home holds one small button near its corner; Two is empty, so all of it counts.
            Assert.Equal([("Home", (0f, 0f)), ("Two", (0f, 0f)), ("Two", (-816f, 0f)), ("Two", (0f, -1056f)), ("Two", (-816f, -1056f))], tiles);
        }
        finally
        {
            activity.Dispose();
        }
    }

    [Fact]
    public async Task EachTileOfAPageWiderThanThePaperPrintsItsOwnPartOfThePage()
    {
        using var page = new PageCallbacks(engine);
        // The button at x 900 pushes Home's content past the 816 paper width, so Home is cut into
        // two tiles.
        var (activity, printManager) = await OpenForPrint("TilePrint", 1000, 600, buttonOnTwo: false, x: 900);
        try
        {
            string printer = engine.Key(await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeConstructor, AssemblyName = "PelteMex.Rubicon", TypeName = typeof(PdfAtomPrintService).FullName }));
            // Printed with Actual scaling, unlike the Fit of the first test; the two Home entries
            // checked below come from this run.
            Task<JsonElement> print = engine.Call(printer, "PrintAsync", printManager, "Board.bm", PrintPageScaling.Actual, false);

            JsonElement[] args = await WaitForCallback("pdfGeneratorService", print);
            // Home's button at x 900 lies across the cut at 816: the second tile shows it 816 further left.
            var home = args[1].GetProperty("pages").EnumerateArray().Where(p => p.GetProperty("name").GetString() == "Home");
            // The same button reads x 900 on the first tile and 900 - 816 = 84 on the second.
            Assert.Equal([900, 84], home.Select(p => p.GetProperty("renderData").EnumerateArray()
                .Single(a => a.GetProperty("atomType").GetString() == "Button").GetProperty("rect").GetProperty("x").GetInt32()));
        }
        finally
        {
            activity.Dispose();
        }
    }

    [Fact]
    public async Task AMessageWindowsPrintActionPrintsItsText()
    {
        using var board = await Board.Build(engine, "PrintMessage");
        board.Play();
        board.Click(325, 325);
        // The clicked board's window is picked out of the current page's children by the id Board
        // reported.
        var window = (MessageWindow)((MainWindowHost)engine.AppMngr.AppUI.CurrentWindow).MainWindow.CurrentPage.Children.Single(a => a.UniqueId == board.MessageWindow);

        // The action asks the page to print the window's print manager; the page has it made into a PDF.
        JsonElement[] asked = await WaitForCallback("atomPrintService", window.Print());
        string printer = engine.Key(await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeConstructor, AssemblyName = "PelteMex.Rubicon", TypeName = typeof(PdfAtomPrintService).FullName }));
        // The print manager arrives inside the callback's argument object, not as a return value.
        Task<JsonElement> print = engine.Call(printer, "PrintAsync", engine.Key(asked[1].GetProperty("printManager")), "Message", PrintPageScaling.Actual, false);

        JsonElement[] args = await WaitForCallback("pdfGeneratorService", print);
        // The message prints as one page; its first render item carries the text runs searched
        // below.
        var text = Assert.Single(args[1].GetProperty("pages").EnumerateArray()).GetProperty("renderData")[0].GetProperty("text");
        Assert.Contains(text.EnumerateArray(), t => t.TryGetProperty("text", out var shown) && shown.GetString() == "Hello there");
    }

    /// <summary>
    /// Saves an activity of two pages of the size given ("Home" with a button at (x,100), "Two"); the page opens it and
    /// asks its designer for the print manager. Returns the open activity and the print manager's proxy key.
    /// </summary>
    private async Task<(ActivityManager, string)> OpenForPrint(string name, int width, int height, bool buttonOnTwo, int x = 100)
    {
        // The activity is built with direct C# calls on the service instance; the reopening below
        // goes through messages.
        var service = await engine.Create<ActivityService>();
        ActivityManager made = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, name), Type = ProjectFileType.Project, Size = new(width, height), CreateNewPage = true, NewPageName = "Home",
        });
        // CreateActivity leaves Home open, so this button lands on Home at (x,100).
        PlaceButton(made, x);
        // AddPage returns a nullable page id; opening that page makes Two current for the optional
        // second button.
        Assert.True(made.OpenPage(made.AddPage("Two", width, height)!.Value));
        if (buttonOnTwo)
            PlaceButton(made);
        // Saved before Dispose so that both pages and their buttons are in the file LoadActivity
        // reads.
        made.GetDesignerInterface().SaveOpenPages();
        string file = made.GetFileName();
        made.Dispose();

        // Loaded again through the page so that later calls can pass proxy keys.
        string manager = engine.Key(await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeConstructor, AssemblyName = "PelteMex.Rubicon", TypeName = typeof(ActivityManager).FullName }));
        await engine.Call(manager, "LoadActivity", file, ApplicationMode.Design);
        // The instance behind the proxy is returned only so that the caller can dispose it.
        var activity = (ActivityManager)engine.Container.Resolve<IObjectProxyTracker>().GetProxy(manager)!.Instance;
        // Two chained calls: the designer interface's proxy key, then that designer's
        // GetPrintManager.
        return (activity, engine.Key(await engine.Call(engine.Key(await engine.Call(manager, "GetDesignerInterface")), "GetPrintManager")));
    }

    /// <summary>Places a button at (x,100) on the current page as the page's mouse does with the button tool.</summary>
    private static void PlaceButton(ActivityManager activity, int x = 100)
    {
        activity.GetDesignerInterface().SetCurrentTool(DesignToolType.Button);
        var input = activity.GetInputInterface();
        // Down with the left button held (Buttons = 1), then up at the same point: a click with no
        // drag, so the button tool places a button there.
        input.MouseDown(new MouseEvent { Button = 0, Buttons = 1, X = x, Y = 100 });
        input.MouseUp(new MouseEvent { Button = 0, X = x, Y = 100 });
    }

    /// <summary>
    /// Floats so the tuples compare directly with the expected (0f, 0f)-style offsets.
    /// </summary>
    private static (float, float) Offset(JsonElement point) => (point.GetProperty("x").GetSingle(), point.GetProperty("y").GetSingle());

    /// <summary>How many scripts the program had run in the page when the test began.</summary>
    private readonly int _seen = engine.Scripts.Count;

    /// <summary>The arguments of the program's call of the page's async callback <paramref name="key"/> during this test.</summary>
    private async Task<JsonElement[]> WaitForCallback(string key, Task caller)
    {
        string prefix = $"rubicon.RubiconService.invokeJsCallbackAsync(\"{key}\", ";
        // 600 tries 50 ms apart: at most about 30 seconds.
        for (var i = 0; i < 600; i++, await Task.Delay(50))
        {
            // A finished caller is awaited so that its exception is rethrown; if it finished
            // cleanly, the search goes on.
            if (caller.IsCompleted)
                await caller;
            string? script;
            // Skip(_seen) ignores calls made during earlier tests on the shared engine; the last
            // matching call is the newest.
            lock (engine.Scripts) script = engine.Scripts.Skip(_seen).LastOrDefault(s => s.StartsWith(prefix));
            if (script != null)
                return [.. JsonDocument.Parse("[" + script[(script.IndexOf('(') + 1)..^2] + "]").RootElement.Clone().EnumerateArray()];
        }
        throw new TimeoutException("The program did not call " + key);
    }
}
