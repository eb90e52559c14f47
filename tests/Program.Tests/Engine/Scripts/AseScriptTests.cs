/*
 * Tests ASE scripts on the shared engine. Most tests create a one-page activity and declare the
 * project variables dish (Text) and side (Number) on the activity root. They save the page's
 * PageOpen script as assignment blocks, save the pages, then switch to use mode and pump idle
 * calls before reading the variables back. Run chains these steps, Play does the use-mode part and
 * Line builds each block as the editor sends it. Other tests cover rejected syntax, errors written
 * to Trace, IF/ELSE compiled straight on the engine, the editor's round trip through proxy
 * messages, and reopening a saved activity.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autofac;
using Newtonsoft.Json;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile;
using ProjectSys;

namespace Program.Tests.Engine.Scripts;

/// <summary>
/// ASE scripts as the page joins them: the script editor saves a page's PageOpen script through
/// AtomScriptInterface, use mode opens the page and the page's idle calls run it; the results land in
/// project variables that the activity declares.
/// </summary>
[Collection(EngineCollection.Name)]
public class AseScriptTests(EngineFixture engine)
{
    /// <summary>
    /// An expression building an XML node with two items: id 1 "tea" and id 2 "cake".
    /// </summary>
    private const string Menu = "XmlNodeFromString(\"<menu><item id='1'>tea</item><item id='2'>cake</item></menu>\")";

    [Fact]
    public async Task ScriptWithVariablesBuiltInFunctionAndXPathQueryCompilesAndRuns()
    {
        // n = 2 is bound to $var1, so the XPath selects item id 2, "cake"; Sqrt(2 * 8) = 4.
        // Numbers come back as doubles. menu and n are not project variables, so they are absent
        // from the result.
        var values = await Run(("menu", Menu), ("n", "2"), ("dish", "XmlGetValue(menu, \"item[@id=$var1]\", n)"), ("side", "Sqrt(n * 8)"));
        Assert.Equal("cake", values["dish"]);
        Assert.Equal(4.0, values["side"]);
    }

    [Fact]
    public async Task ScriptWithSyntaxErrorIsReportedAndNotSaved()
    {
        var (activity, page) = await CreateActivity();
        try
        {
            var scripts = activity.GetAtomScriptInterface();
            // The extra closing parenthesis makes SaveScript throw.
            Assert.ThrowsAny<Exception>(() => scripts.SaveScript([page], ScriptEventType.PageOpen, [Line("side", "(1 + 2))")]));
            // A null Raw shows that nothing was stored for PageOpen.
            Assert.Null(scripts.GetScript([page], ScriptEventType.PageOpen).Raw);
        }
        finally
        {
            activity.Dispose();
        }
    }

    [Fact]
    public async Task UnknownFunctionIsTracedAndTheScriptGoesOn()
    {
        var trace = new Listener();
        // Trace listeners are process-wide, so the listener is removed in finally.
        Trace.Listeners.Add(trace);
        try
        {
            // The failed call leaves side unset (null), yet the next line still assigns dish.
            var values = await Run(("side", "NoSuchAction(2)"), ("dish", "\"after\""));
            Assert.Null(values["side"]);
            Assert.Equal("after", values["dish"]);
            Assert.Contains(trace.Lines, l => l.Contains("Action/Macro 'NoSuchAction' not found"));
        }
        finally
        {
            Trace.Listeners.Remove(trace);
        }
    }

    [Fact]
    public async Task FailingXPathQueryGivesNullAndIsTraced()
    {
        var trace = new Listener();
        Trace.Listeners.Add(trace);
        try
        {
            // "item[" is malformed XPath: dish stays null, and side = 1 shows that the later line
            // still ran.
            var values = await Run(("menu", Menu), ("dish", "XmlGetValue(menu, \"item[\")"), ("side", "1"));
            Assert.Null(values["dish"]);
            Assert.Equal(1.0, values["side"]);
            Assert.Contains(trace.Lines, l => l.Contains("XPath(item[) Error"));
        }
        finally
        {
            Trace.Listeners.Remove(trace);
        }
    }

    [Fact]
    public async Task LocalVariableShadowsTheProjectVariable()
    {
        // "local dish" makes a script-local dish, so StringLength reads "inner" (5) while the
        // project's dish stays null.
        var values = await Run(("local dish", "\"inner\""), ("side", "StringLength(dish)"));
        Assert.Null(values["dish"]);
        Assert.Equal(5.0, values["side"]);
    }

    [Fact]
    public void ElseRunsOnlyWhenItsIfConditionFails()
    {
        // Scripts with IF come from activity files (the editor's blocks write none); compiled as an atom's
        // event compiles them and run on the engine that AppMngr starts.
        var script = new ScriptEvent(ScriptEventType.PageOpen,
            "global elseTest = 0\r\nloop i from 1 to 3\r\n if i = 2\r\n  elseTest = elseTest + 10\r\n else\r\n  elseTest = elseTest + 1\r\n end\r\nend");
        // Compiled and evaluated directly, with no activity. Over i = 1..3 it adds 1, then 10 at i
        // = 2, then 1: 12. Declared global so GetVariable can read it.
        new AseContext(engine.AppMngr.ScriptEngine).Evaluate(null, script.Compile(new AseEvaluator()));
        Assert.Equal(12.0, engine.AppMngr.ScriptEngine.GetVariable("elseTest").Var.Value);
    }

    [Fact]
    public async Task TheScriptEditorFindsActionsAndSavesBackTheBlocksItIsGiven()
    {
        // The script editor's page: it searches the actions, fills in the SpeakText it found and saves it as the
        // page's PageOpen script, then saves back the blocks it is given.
        string service = engine.Key(await engine.Send(new JsMessage { InvokeType = InvokeType.InvokeConstructor, AssemblyName = "PelteMex.Rubicon", TypeName = typeof(ActivityService).FullName }));
        // The anonymous object mirrors CreateActivityInfo as the page sends it, with camel-case
        // names.
        string manager = engine.Key(await engine.Call(service, "CreateActivity", new
        {
            tempFile = Path.Combine(engine.Paths.UserProjectsPath, Guid.NewGuid().ToString("N")), type = ProjectFileType.Project,
            size = new { width = 800, height = 600 }, createNewPage = true, newPageName = "Home",
        }));
        var activity = (ActivityManager)engine.Container.Resolve<IObjectProxyTracker>().GetProxy(manager)!.Instance;
        try
        {
            // The new page is the selected atom, so its atomId identifies the page whose script is
            // edited.
            string[] page = [(await engine.Call(engine.Key(await engine.Call(manager, "GetDesignerInterface")), "GetSelectedAtoms"))[0].GetProperty("atomId").GetString()!];
            string scripts = engine.Key(await engine.Call(manager, "GetAtomScriptInterface"));
            // Results are parsed into JsonNode so a found block can be edited before it is saved.
            var found = (await engine.Call(scripts, "Search", "speak")).EnumerateArray().Select(b => JsonNode.Parse(b.GetRawText())!).ToList();
            Assert.Contains(found, b => (string?)b["functionName"] == "Speak");
            // The one-parameter SpeakText is chosen; setting its value to "hello" gives the raw
            // text SpeakText("hello").
            JsonNode speak = found.First(b => (string?)b["functionName"] == "SpeakText" && b["params"]!.AsArray().Count == 1);
            speak["params"]![0]!["value"]!["value"] = "hello";
            await engine.Call(scripts, "SaveScript", page, ScriptEventType.PageOpen, new[] { speak });

            JsonElement given = await engine.Call(scripts, "GetScript", page, ScriptEventType.PageOpen);
            Assert.Equal("SpeakText(\"hello\")", given.GetProperty("raw").GetString());
            await engine.Call(scripts, "SaveScript", page, ScriptEventType.PageOpen, given.GetProperty("scriptBlocks"));
            // Saving back the returned blocks must leave GetScript's answer byte-for-byte the
            // same.
            Assert.Equal(given.GetRawText(), (await engine.Call(scripts, "GetScript", page, ScriptEventType.PageOpen)).GetRawText());
        }
        finally
        {
            activity.Dispose();
        }
    }

    [Fact]
    public async Task AScriptOfSeveralLinesReadsBackSavesAndRunsAfterTheActivityIsReopened()
    {
        var (activity, page) = await CreateActivity();
        string file = activity.GetFileName();
        int root = activity.GetActivityTree(false).Id, pageId = activity.GetCurrentPageId();
        string saved;
        try
        {
            // Only side is declared; n stays a script variable.
            Assert.True(activity.GetProjectVariableInterface().SetProjectVariables("Project", root, [new ProjectVariable { Name = "side", Type = AseValueType.Number }]));
            // n = 2 * 3 = 6, so side = n + 1 = 7 once the script runs.
            activity.GetAtomScriptInterface().SaveScript([page], ScriptEventType.PageOpen, [Line("n", "2 * 3"), Line("side", "n + 1")]);
            // Serialized now to be compared with the script read after the reload.
            saved = JsonConvert.SerializeObject(activity.GetAtomScriptInterface().GetScript([page], ScriptEventType.PageOpen));
            activity.GetDesignerInterface().SaveOpenPages();
        }
        finally
        {
            // Disposed before the same file is loaded again below.
            activity.Dispose();
        }

        // The manager is made as the page makes it, then driven with direct calls.
        var again = await engine.Create<ActivityManager>();
        try
        {
            again.LoadActivity(file, ApplicationMode.Design);
            Assert.True(again.OpenPage(pageId));
            AtomScriptInterface scripts = again.GetAtomScriptInterface();
            RubiconScript read = scripts.GetScript([page], ScriptEventType.PageOpen);
            Assert.Equal(saved, JsonConvert.SerializeObject(read));
            // The blocks read back are saved again and written out, so the run below uses the
            // reloaded form.
            scripts.SaveScript([page], ScriptEventType.PageOpen, read.ScriptBlocks!.ToArray());
            again.GetDesignerInterface().SaveOpenPages();
            Assert.Equal(7.0, Play(again, root)["side"]);
        }
        finally
        {
            again.Dispose();
        }
    }

    private async Task<Dictionary<string, object?>> Run(params (string Name, string Value)[] lines)
    {
        var (manager, page) = await CreateActivity();
        try
        {
            // Project variables live on the activity tree's root.
            int root = manager.GetActivityTree(false).Id;
            var variables = manager.GetProjectVariableInterface();
            Assert.True(variables.SetProjectVariables("Project", root,
                [new ProjectVariable { Name = "dish", Type = AseValueType.Text }, new ProjectVariable { Name = "side", Type = AseValueType.Number }]));
            manager.GetAtomScriptInterface().SaveScript([page], ScriptEventType.PageOpen, lines.Select(l => Line(l.Name, l.Value)).ToArray());
            manager.GetDesignerInterface().SaveOpenPages();
            // Play runs before the finally disposes the manager.
            return Play(manager, root);
        }
        finally
        {
            manager.Dispose();
        }
    }

    /// <summary>Use mode on the current page and the page's idle calls; returns the project variables' values.</summary>
    private static Dictionary<string, object?> Play(ActivityManager manager, int root)
    {
        // Entering use mode on the current page is what fires its PageOpen script.
        manager.SetApplicationMode(ApplicationMode.Use, manager.GetCurrentPageId());
        var surface = manager.GetDrawingSurfaceInterface();
        // Idle calls continue while AppIdle returns true, capped at 100 calls so a busy page
        // cannot hang the test.
        for (int i = 0; i < 100 && surface.AppIdle(100); i++) { }
        // Keyed by name; unset variables map to null.
        return manager.GetProjectVariableInterface().GetProjectVariables("Project", root).ToDictionary(v => v.Name, v => v.Value);
    }

    /// <summary>A script line as the script editor sends it: an assignment of an expression.</summary>
    private static ScriptBlock Line(string name, string expression) =>
        new AssignmentBlock { AssignmentVariable = name, Value = new LiteralBlock { ValueType = RubiconValueType.Expression, Value = expression } };

    /// <summary>A new activity with one page, open in design mode with the page selected; returns the page's atom id.</summary>
    private async Task<(ActivityManager, string)> CreateActivity()
    {
        var service = await engine.Create<ActivityService>();
        var manager = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, Guid.NewGuid().ToString("N")), Type = ProjectFileType.Project,
            Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        // Single asserts that exactly one atom, the new page, is selected.
        return (manager, manager.GetDesignerInterface().GetSelectedAtoms().Single().AtomId);
    }

    private sealed class Listener : TraceListener
    {
        public readonly List<string> Lines = [];
        public override void Write(string? message) { }
        /// <summary>
        /// Only whole lines are kept, under a lock since tracing can come from other threads.
        /// </summary>
        public override void WriteLine(string? message) { lock (Lines) Lines.Add(message ?? ""); }
    }
}
