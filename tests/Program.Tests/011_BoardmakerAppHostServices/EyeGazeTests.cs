using System.Runtime.InteropServices;
using Boardmaker.AppHostServices.Platforms.Windows.EyeTracking;
using PelteMex.Atom;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Settings;
using Program.Tests.Engine;

namespace Program.Tests.AppHostServices;

/// <summary>
/// Eye gaze as the editor joins it: WindowsEyeGazeRegistration hands 011's gaze helper to the engine, the page sets
/// the input method to eye gaze, and the stand-in eye tracker (BM_EYE_TRACKER_MODEL, BM_EYE_TRACKER_GAZE, read from
/// the process's native environment) looks where its gaze file's last line says.
/// </summary>
[Collection(EngineCollection.Name)]
public sealed class EyeGazeTests(EngineFixture engine) : IDisposable
{
    private readonly string _gaze = Path.Combine(engine.Root, "gaze.txt");

    [Fact]
    public async Task LookingAtAButtonForTheDwellTimeRunsItsActionOnlyWithASupportedTracker()
    {
        File.WriteAllText(_gaze, "");
        setenv("BM_EYE_TRACKER_GAZE", _gaze, 1);
        WindowsEyeGazeRegistration.Register();
        setenv("BM_EYE_TRACKER_MODEL", "XY1", 1);
        Assert.False(InputManagerFactory.Instance().HasEyeTracker());
        setenv("BM_EYE_TRACKER_MODEL", "GT5", 1);

        using var board = await Board.Build(engine, "Gaze");
        (await engine.Create<SettingChangeNotifier>()).RaiseSettingsChanged(new Dictionary<string, string> { ["InputMethod"] = "EyeTracking" });
        board.Play();
        var surface = board.Activity.GetDrawingSurfaceInterface();
        // Idle calls while the eyes are at a point, until the message window shows the button's text when asked to.
        void Look(string at, int idleCalls, bool untilSelected = false)
        {
            File.AppendAllText(_gaze, at + "\n");
            for (var i = 0; i < idleCalls && !(untilSelected && board.MessageText() == "Hello there"); i++)
            {
                surface.AppIdle(100);
                Thread.Sleep(50);
            }
        }
        surface.AppIdle(100);
        // Empty space of the page for longer than the dwell time selects the page; then the "Hi" button, on the
        // surface at the screen's origin, is selected once however long the eyes stay on it.
        Look("100 600", 30);
        Look("310 310", 60, untilSelected: true);
        Assert.Equal("Hello there", board.MessageText());
        Look("310 310", 30);
        Assert.Equal("Hello there", board.MessageText());
    }

    public void Dispose()
    {
        File.AppendAllText(_gaze, "-\n");
        unsetenv("BM_EYE_TRACKER_MODEL");
        GazeInteractionHelperFactory.RegisterHelper(new NullGazeInteractionHelper());
        engine.AppMngr.SettingsCache.LoadSettings();
        InputManagerFactory.Instance().SetVirtualWindowInputMethod(engine.AppMngr.SettingsCache.InputMethodType);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    private static extern int unsetenv(string name);
}
