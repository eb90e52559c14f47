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
        surface.AppIdle(100);
        // The "Hi" button, on the surface at the screen's origin.
        File.AppendAllText(_gaze, "310 310\n");
        for (var i = 0; i < 60 && board.MessageText() != "Hello there"; i++)
        {
            surface.AppIdle(100);
            Thread.Sleep(50);
        }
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
