using Color = System.Drawing.Color;
using System.Text.Json;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Settings;

namespace Program.Tests.Engine.Scripts;

/// <summary>
/// User settings live in the page: the engine reads and writes them through the "settingsService" page
/// callback (SettingsService behind UserSettingsProvider), keeps the ones it uses in AppMngr.SettingsCache,
/// and the page tells it of changes through SettingChangeNotifier.
/// </summary>
[Collection(EngineCollection.Name)]
public class SettingsTests(EngineFixture engine)
{
    private readonly Dictionary<string, string?> _pageSettings = [];

    [Fact]
    public async Task SettingsChangedInThePageReachTheEngineAndAreSavedBackUnchanged()
    {
        SetPageAnswer(AnswerSettings);
        try
        {
            _pageSettings["ShowHoverState"] = "false";
            _pageSettings["FreeformDropGridSize"] = "25";
            var notifier = await engine.Create<SettingChangeNotifier>();
            notifier.RaiseSettingsChanged(new Dictionary<string, string>(_pageSettings!));

            var cache = engine.AppMngr.SettingsCache;
            Assert.False(cache.ShowHoverState);
            Assert.Equal(25, cache.FreeformDropGridSize);

            cache.InputMethodType = InputMethodType.MousePause;
            var before = Snapshot(cache);
            _pageSettings.Clear();
            cache.SaveSettings();
            Assert.Equal("MousePause", _pageSettings["InputMethod"]);
            cache.LoadSettings();
            Assert.Equal(before, Snapshot(cache));
        }
        finally
        {
            SetPageAnswer(null);
            _pageSettings.Clear();
            engine.AppMngr.SettingsCache.LoadSettings();
        }
    }

    /// <summary>
    /// The fixture's page answers each script the program runs in it with what EngineFixture.PageAnswer gives.
    /// </summary>
    private void SetPageAnswer(Func<string, string?>? answer) =>
        (typeof(EngineFixture).GetField("PageAnswer") ?? throw new InvalidOperationException("The page of EngineFixture answers nothing (PageAnswer)."))
            .SetValue(engine, answer);

    private static string Snapshot(ISettingsCache cache) =>
        string.Join(";", typeof(ISettingsCache).GetProperties().Select(p => $"{p.Name}={(p.GetValue(cache) is Color c ? c.ToArgb() : p.GetValue(cache))}"));

    /// <summary>The page's settings store: answers SettingsService's TryGetSetting and SetSetting calls.</summary>
    private string? AnswerSettings(string script)
    {
        const string call = "rubicon.RubiconService.invokeJsCallback(\"settingsService\", ";
        if (!script.StartsWith(call))
            return null;
        var args = JsonDocument.Parse(script[call.Length..^2]).RootElement;
        string name = args.GetProperty("name").GetString()!;
        if (args.GetProperty("action").GetString() == "SetSetting")
        {
            _pageSettings[name] = args.GetProperty("value").GetString();
            return "null";
        }
        return JsonSerializer.Serialize(new { HasSetting = _pageSettings.TryGetValue(name, out var value), Value = value });
    }
}
