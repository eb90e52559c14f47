/*
 * Drives page management of an activity end to end: pages are added, renamed, duplicated, moved,
 * removed and saved. The saved file is then read back both directly from the container and by
 * loading it into a fresh manager. A second test checks that creating an activity on a path
 * already taken throws a translatable error and leaves the file untouched. Pages filters the
 * direct children of the activity tree down to page nodes.
 */
using Common.NetStandard.RubiconInterface;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using ProjectSys;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class ActivityPagesTests(EngineFixture engine)
{
    [Fact]
    public async Task PagesAddedRenamedDuplicatedMovedAndRemovedAreFoundInTheSavedActivity()
    {
        string file = Path.Combine(engine.Paths.UserProjectsPath, "Pages");
        var service = await engine.Create<ActivityService>();
        ActivityManager activity = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = file, Type = ProjectFileType.Project, Size = new(800, 600), CreateNewPage = true, NewPageName = "Home",
        });
        // Later steps use the file name the activity reports, and the checks below reopen that
        // file.
        file = activity.GetFileName();
        try
        {
            int home = activity.GetCurrentPageId();
            int second = activity.AddPage("Two", 800, 600)!.Value;
            Assert.True(activity.RenamePage(second, "Second"));
            Assert.True(activity.DuplicatePage(second, "Copy"));
            // The copy's id can only be found by name in the tree, since DuplicatePage returns
            // just a flag.
            int copy = Pages(activity.GetActivityTree()).Single(p => p.Name == "Copy").Id;
            int scrap = activity.AddPage("Scrap", 800, 600)!.Value;
            // Moving Copy above Home and Home below Second, then dropping Scrap, leaves the order
            // Copy, Second, Home.
            Assert.True(activity.MovePageUp(copy, home));
            Assert.True(activity.MovePageDown(home, second));
            Assert.True(activity.RemovePage(scrap));
            var designer = activity.GetDesignerInterface();
            designer.SaveOpenPages();
            Assert.False(designer.HasUnsavedChanges());
        }
        finally
        {
            activity.Dispose();
        }

        // Rename returns true, yet the same path still opens below, while the tree name reads
        // Renamed.
        Assert.True(service.Rename(file, "Renamed"));
        using (var container = new MpsManager(NullLogger.Instance))
        {
            // Reading the container file itself shows the saved page order without going through
            // the activity code.
            container.OpenReadOnly(file);
            Assert.Equal(["Copy", "Second", "Home"], MpsFolder.GetPages(container.RootProject, false).Select(p => p.Name));
        }
        var again = await engine.Create<ActivityManager>();
        try
        {
            again.LoadActivity(file, ApplicationMode.Design);
            var pages = Pages(again.GetActivityTree(false)).ToList();
            Assert.Equal(["Copy", "Second", "Home"], pages.Select(p => p.Name));
            Assert.True(again.OpenPage(pages[1].Id));
            Assert.Equal(pages[1].Id, again.GetCurrentPageId());
            Assert.Equal("Renamed", service.GetActivityTree(file, false).Name);
            // Another activity opened after it in the same manager (here the same file).
            again.LoadActivity(file, ApplicationMode.Design);
            Assert.Equal(["Copy", "Second", "Home"], Pages(again.GetActivityTree(false)).Select(p => p.Name));
        }
        finally
        {
            again.Dispose();
        }
    }

    [Fact]
    public async Task CreatingOverAnExistingActivityIsRefused()
    {
        string file = Path.Combine(engine.Paths.UserProjectsPath, "Taken.bpf");
        File.WriteAllText(file, "");
        var service = await engine.Create<ActivityService>();

        var refused = Assert.Throws<TranslatableException>(() => service.CreateActivity(new CreateActivityInfo { TempFile = file, Size = new(800, 600) }));
        Assert.Equal("newActivity.fileExists", refused.TranslatableError.Key);
        // A length still at 0 shows that the refused create did not write over the existing file.
        Assert.Equal(0, new FileInfo(file).Length);
    }

    private static IEnumerable<ActivityTreeNode> Pages(ActivityTreeNode root) => root.Children.Where(n => n.Type == "Page");
}
