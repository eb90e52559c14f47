/*
 * Checks that project variables and page variables set through an activity's variable interface
 * are read back after the project file is reopened. It also checks that each play restarts
 * ordinary variables from their initial values, while a variable marked SaveToUser keeps counting
 * across plays. Each test makes a new project with a "Home" page through ActivityService and
 * disposes the activity in finally. The first test then loads the same file into a second
 * ActivityManager. The second test switches between Use and Design mode twice and then reads the
 * current values.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.AtomScripts;
using ProjectSys;

namespace Program.Tests.Engine.Scripts;

/// <summary>
/// Project variables as the page's variable editor reaches them: ProjectVariableInterface of an activity.
/// </summary>
[Collection(EngineCollection.Name)]
public class ProjectVariableTests(EngineFixture engine)
{
    [Fact]
    public async Task VariablesSetOnTheProjectAndPageAreReadBackAfterReopening()
    {
        var service = await engine.Create<ActivityService>();
        var activity = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, "Variables"), Type = ProjectFileType.Project,
            Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        string file = activity.GetFileName();
        // The variables are scoped by these ids: the "Project" scope is keyed by the id of the
        // activity tree's root, and the "Page" scope by the current page id.
        int root = activity.GetActivityTree(false).Id, page = activity.GetCurrentPageId();
        try
        {
            var variables = activity.GetProjectVariableInterface();
            Assert.True(variables.SetProjectVariables("Project", root, [Variable("greeting", AseValueType.Text, "hello"), Variable("count", AseValueType.Number, 3.0)]));
            Assert.True(variables.SetProjectVariables("Page", page, [Variable("word", AseValueType.Text, "page")]));
            // This call changes count's initial value from 3 to 7. The reopened file must still
            // hold greeting as "hello", so a partial list must leave the other variables as they
            // are.
            variables.UpdateInitialValues("Project", root, [Variable("count", AseValueType.Number, 7.0)]);
        }
        finally
        {
            // The activity is disposed before the same file is loaded by a second ActivityManager.
            activity.Dispose();
        }

        var again = await engine.Create<ActivityManager>();
        try
        {
            again.LoadActivity(file, ApplicationMode.Design);
            Assert.True(again.OpenPage(page));
            // After OpenPage, the only selected atom is the page itself, and its id is used to ask
            // which variables an atom can see.
            string pageAtom = again.GetDesignerInterface().GetSelectedAtoms().Single().AtomId;
            var variables = again.GetProjectVariableInterface();
            var project = variables.GetProjectVariables("Project", root);
            Assert.Equal([("count", 7.0), ("greeting", "hello")], project.OrderBy(v => v.Name).Select(v => (v.Name, v.InitialValue)));
            Assert.Equal("page", Assert.Single(variables.GetProjectVariables("Page", page)).InitialValue);
            // An atom on the page sees both scopes: the project's two variables plus the page's
            // one, sorted by name here.
            Assert.Equal(["count", "greeting", "word"], variables.GetProjectVariablesForAtom(pageAtom).Order());
        }
        finally
        {
            again.Dispose();
        }
    }

    [Fact]
    public async Task EachPlayStartsFromTheInitialValueWhileSavedVariablesCarryOn()
    {
        var service = await engine.Create<ActivityService>();
        var activity = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, "Plays"), Type = ProjectFileType.Project,
            Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        int root = activity.GetActivityTree(false).Id;
        try
        {
            var variables = activity.GetProjectVariableInterface();
            var visits = Variable("visits", AseValueType.Number, 0.0);
            // Only visits is marked SaveToUser, so only it is expected to keep its value from one
            // play to the next.
            visits.SaveToUser = true;
            Assert.True(variables.SetProjectVariables("Project", root, [Variable("count", AseValueType.Number, 3.0), visits]));
            string page = activity.GetDesignerInterface().GetSelectedAtoms().Single().AtomId;
            // On every PageOpen, the page's script adds one to each variable.
            activity.GetAtomScriptInterface().SaveScript([page], ScriptEventType.PageOpen, [Line("count", "count + 1"), Line("visits", "visits + 1")]);
            activity.GetDesignerInterface().SaveOpenPages();

            for (int play = 0; play < 2; play++)
            {
                activity.SetApplicationMode(ApplicationMode.Use, activity.GetCurrentPageId());
                var surface = activity.GetDrawingSurfaceInterface();
                // The loop pumps AppIdle while it still returns true, at most 100 times, so the
                // PageOpen script gets to run and the loop always ends.
                for (int i = 0; i < 100 && surface.AppIdle(100); i++) { }
                activity.SetApplicationMode(ApplicationMode.Design, activity.GetCurrentPageId());
            }

            // Worked trace: count restarts at 3 on each play and opens once, so it ends at 4.
            // visits carries on from 0 to 1 to 2.
            var values = activity.GetProjectVariableInterface().GetProjectVariables("Project", root).ToDictionary(v => v.Name, v => v.Value);
            Assert.Equal(4.0, values["count"]);
            Assert.Equal(2.0, values["visits"]);
        }
        finally
        {
            activity.Dispose();
        }
    }

    private static ProjectVariable Variable(string name, AseValueType type, object initial) => new() { Name = name, Type = type, InitialValue = initial };

    /// <summary>
    /// The literal is typed Expression, so "count + 1" is evaluated against the variable instead of
    /// being assigned as text.
    /// </summary>
    private static ScriptBlock Line(string name, string expression) =>
        new AssignmentBlock { AssignmentVariable = name, Value = new LiteralBlock { ValueType = RubiconValueType.Expression, Value = expression } };
}
