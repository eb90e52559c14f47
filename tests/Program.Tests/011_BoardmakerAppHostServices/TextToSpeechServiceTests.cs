using Boardmaker.AppHostServices;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Rubicon.Mobile.Services.Files;
using PelteMex.Rubicon.TTS;
using Program.Tests.Speech;

namespace Program.Tests.AppHostServices;

/// <summary>
/// TextToSpeechService → TtsService → TtsMngr → the Nuance engine over the stand-in of its native
/// library, which TTsMngrFactory picks off Windows when BM_EDITOR_DATA_ROOT is set.
/// </summary>
public sealed class TextToSpeechServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("tts").FullName;

    public TextToSpeechServiceTests()
    {
        // Other tests may root their data there too; any folder selects the stand-in engine.
        Environment.SetEnvironmentVariable("BM_EDITOR_DATA_ROOT", Environment.GetEnvironmentVariable("BM_EDITOR_DATA_ROOT") ?? _root);
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task LicensedEngineVoices_ListAndSpeakWordByWord_OnlyWhenAllowed()
    {
        NuanceVoiceData.WriteVoice(Path.Combine(_root, "VoiceData", "Nuance", "engine"), "ENU", "Tom", "Male");
        var paths = new PathConfig { VoxEnginePath = Path.Combine(_root, "VoiceData"), VoxDataPath = Path.Combine(_root, "user") };
        var tts = new TextToSpeechService(NullLogger<TextToSpeechService>.Instance, paths);
        // Initialisation runs in the background and records the licensed engines last.
        for (var i = 0; tts.LicensedEngineUids().Count == 0 && i < 500; i++)
            await Task.Delay(10);

        // The Nuance engine is a licensed one: until licensed voices are allowed, its voices are
        // hidden and a text gets only Start and End.
        Assert.Empty(tts.GetVoiceList());
        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.End], (await Speak(tts, "hello board")).Select(e => e.Trigger));

        tts.AllowLicensedVoices = true;
        Assert.Equal("Tom", Assert.Single(tts.GetVoiceList()).DisplayName);
        var events = await Speak(tts, "hello board");

        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.Word, ReadTextTrigger.Word, ReadTextTrigger.End], events.Select(e => e.Trigger));
        Assert.Equal([(0, 5), (6, 5)], events.Where(e => e.Trigger == ReadTextTrigger.Word).Select(e => (e.TextOffset, e.TextLength)));
    }

    private static async Task<List<ReadTextEvent>> Speak(TextToSpeechService tts, string text)
    {
        var events = new List<ReadTextEvent>();
        var end = new TaskCompletionSource();
        tts.Speak(text, (_, e, _) =>
        {
            lock (events) events.Add(e);
            if (e.Trigger == ReadTextTrigger.End) end.TrySetResult();
        });
        await end.Task.WaitAsync(TimeSpan.FromSeconds(10));
        return events;
    }
}
