/*
 * Converts a legacy board written with an uncommon font through the converter interface of a newly
 * created activity. It then checks the reported progress steps, that the percentages never fall,
 * and that a substitute font was recorded. Progress and completion arrive as events, gathered in a
 * list and a TaskCompletionSource, and the activity is disposed whatever the outcome.
 */
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Rubicon;
using Program.Tests.Engine;
using ProjectSys;

namespace Program.Tests.ActivityConversion;

/// <summary>The converter as the page reaches it: through the open activity of the started engine.</summary>
[Collection(EngineCollection.Name)]
public class ActivityConverterInterfaceTests(EngineFixture engine)
{
    [Fact]
    public async Task ConvertActivityReportsRisingProgressAndTheSubstitutedFont()
    {
        string dir = Directory.CreateTempSubdirectory("conv021-").FullName;
        string board = LegacyBoards.Write(dir, "Comic Sans MS", "Hello");
        var service = await engine.Create<ActivityService>();
        ActivityManager activity = service.CreateActivity(new CreateActivityInfo
        {
            TempFile = Path.Combine(engine.Paths.UserProjectsPath, "Converted"), Type = ProjectFileType.Project, Size = new(800, 600),
        });
        try
        {
            ActivityConverterInterface converter = activity.GetActivityConverterInterface();
            var progress = new List<ConvertActivityProgress>();
            var completed = new TaskCompletionSource<(bool Cancelled, string[] Warnings)>();
            // Locked because the events may fire off the test thread while the list is read later.
            converter.ConvertActivityProgress += p => { lock (progress) progress.Add(p); };
            converter.ConvertActivityCompletion += (cancelled, warnings) => completed.TrySetResult((cancelled, warnings));

            converter.ConvertActivity(board);
            // Waits at most 60 seconds, so a conversion that never completes fails the test
            // instead of hanging it.
            var (cancelled, warnings) = await completed.Task.WaitAsync(TimeSpan.FromSeconds(60));

            Assert.False(cancelled, string.Join(",", warnings));
            Assert.Contains(progress, p => p.MessageKey == "preparing");
            Assert.Contains(progress, p => p.MessageKey == "importingBoard" && p.MessageParams["fileName"] == "Test");
            // Comparing the sorted percentages with the reported order proves they never
            // decreased.
            Assert.Equal(progress.Select(p => p.Percentage).Order(), progress.Select(p => p.Percentage));
            FontSubstitution substitution = Assert.Single(converter.GetFontSubstitutions(), s => s.OriginalFont == "Comic Sans MS");
            Assert.StartsWith("DejaVu", substitution.SubstituteFont);
        }
        finally
        {
            activity.Dispose();
        }
    }
}
