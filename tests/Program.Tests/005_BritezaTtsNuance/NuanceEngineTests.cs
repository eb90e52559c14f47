/*
 * Tests NuanceEngine and TtsMngr on voice data that NuanceVoiceData writes into temporary folders:
 * voice listing, speech with Start, Word and End events, halting, text the native layer refuses,
 * installing a voice from a zip and uninstalling it, and failure cases. Recorder gives each test a
 * SpeechDelegate that logs each event's trigger, offset and length and completes a task on End;
 * tests await that task with a 20-second limit. RefusingNative and RefusingEngine swap in an
 * INativeMethods whose text call fails while a flag is set.
 */
using System.IO.Compression;
using Briteza.Tts;
using Briteza.Tts.Nuance;
using Briteza.Tts.Nuance.Interop;
using Briteza.Tts.Nuance.StandIn;

namespace Program.Tests.Speech;

public class NuanceEngineTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Events are added under a lock because the delegate may run on another thread.
    /// RunContinuationsAsynchronously keeps the awaiting test code off the thread that calls
    /// TrySetResult.
    /// </summary>
    private static (List<(ReadTextTrigger, int, int)> Events, TaskCompletionSource End, SpeechDelegate Delegate) Recorder(Action<ReadTextEvent> onEvent = null)
    {
        var events = new List<(ReadTextTrigger, int, int)>();
        var end = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        return (events, end, (speakable, e, tag) =>
        {
            lock (events) events.Add((e.Trigger, e.TextOffset, e.TextLength));
            onEvent?.Invoke(e);
            if (e.Trigger == ReadTextTrigger.End) end.TrySetResult();
        });
    }

    [Fact]
    public async Task SpeaksTextWithStartThenAWordEventPerWordThenEnd()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        using var engine = data.Engine();
        var info = (await engine.GetVoicesAsync(default)).Single();
        // The data's language code ENU shows up as en-US, with Male gender and Standard quality
        // when WriteVoice is given no quality.
        Assert.Equal(("en-US", VoiceGender.Male, VoiceQuality.Standard), (info.Language, info.Gender, info.Quality));

        using var voice = engine.FactoryVoice(info);
        var (events, end, speechDelegate) = Recorder();
        voice.Speak(new SpeakableText("Hello big world.", "en-US"), "", speechDelegate, null);
        await end.Task.WaitAsync(Timeout);

        // Offsets and lengths index the text: Hello at 0 for 5, big at 6 for 3, world at 10 for 5,
        // with the period in no word. Start and End carry -1 for both.
        Assert.Equal([(ReadTextTrigger.Start, -1, -1), (ReadTextTrigger.Word, 0, 5), (ReadTextTrigger.Word, 6, 3),
            (ReadTextTrigger.Word, 10, 5), (ReadTextTrigger.End, -1, -1)], events);
    }

    [Fact]
    public async Task HaltStopsSpeechAndTheVoiceSpeaksAgain()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        using var engine = data.Engine(speed: 2);
        using var voice = engine.FactoryVoice((await engine.GetVoicesAsync(default)).Single());
        var firstWord = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var (events, end, speechDelegate) = Recorder(e => { if (e.Trigger == ReadTextTrigger.Word) firstWord.TrySetResult(); });

        // Forty words leave time for Halt, which is called after the first Word event.
        voice.Speak(new SpeakableText(string.Join(' ', Enumerable.Repeat("word", 40)), "en-US"), "", speechDelegate, null);
        await firstWord.Task.WaitAsync(Timeout);
        Assert.True(voice.IsSpeaking);
        Assert.True(voice.Halt());
        await end.Task.WaitAsync(Timeout);

        // At least one word but fewer than all 40 were spoken, and End still comes last.
        Assert.InRange(events.Count(e => e.Item1 == ReadTextTrigger.Word), 1, 39);
        Assert.Equal(ReadTextTrigger.End, events[^1].Item1);
        Assert.False(voice.IsSpeaking);

        var (again, againEnd, againDelegate) = Recorder();
        voice.Speak(new SpeakableText("Again", "en-US"), "", againDelegate, null);
        await againEnd.Task.WaitAsync(Timeout);
        // After a halt the same voice speaks again with the normal event sequence.
        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.Word, ReadTextTrigger.End], again.Select(e => e.Item1));
    }

    /// <summary>The stand-in engine, whose text is refused before processing begins while Refuse is set.</summary>
    private class RefusingNative : StandInNativeMethods, INativeMethods
    {
        public bool Refuse = true;
        /// <summary>
        /// While Refuse is true, every call returns NUAN_E_TTS_VOICENOTFOUND; otherwise the call
        /// goes to the base class's ProcessText2Speech.
        /// </summary>
        NUAN_ERROR INativeMethods.ProcessText2Speech(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes) =>
            Refuse ? NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND : ProcessText2Speech(voice, format, textBytes, numTextBytes);
    }

    /// <summary>
    /// Builds NuanceEngine on the given data with RefusingNative as its INativeMethods.
    /// </summary>
    private class RefusingEngine(NuanceVoiceData data, RefusingNative native)
        : NuanceEngine(null, data, new StandInAudioStreamerFactory(10), native);

    [Fact]
    public async Task TextTheEngineRefusesEndsAndTheVoiceSpeaksAgain()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        var native = new RefusingNative();
        using var engine = new RefusingEngine(data, native);
        using var voice = engine.FactoryVoice((await engine.GetVoicesAsync(default)).Single());
        var (events, end, speechDelegate) = Recorder();
        voice.Speak(new SpeakableText("Hello", "en-US"), "", speechDelegate, null);
        await end.Task.WaitAsync(Timeout);
        // Refused text still ends: only Start and End arrive, with no words.
        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.End], events.Select(e => e.Item1));

        // Clearing the flag shows that the voice recovers after a refusal.
        native.Refuse = false;
        var (again, againEnd, againDelegate) = Recorder();
        voice.Speak(new SpeakableText("Again", "en-US"), "", againDelegate, null);
        await againEnd.Task.WaitAsync(Timeout);
        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.Word, ReadTextTrigger.End], again.Select(e => e.Item1));
    }

    private class ZipService : ITtsZipFileService
    {
        /// <summary>
        /// Ignores the cancellation token and progress callback and only extracts.
        /// </summary>
        public void ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback) =>
            ZipFile.ExtractToDirectory(zipFilePath, extractPath);
    }

    [Fact]
    public async Task VoiceInstalledFromZipIsListedAndCanBeUninstalled()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        Directory.CreateDirectory(data.Install);
        string staging = Path.Combine(data.Root, "staging"), zip = Path.Combine(data.Root, "ava.zip");
        NuanceVoiceData.WriteVoice(staging, "ENU", "Ava", "Female", "embedded-high");
        ZipFile.CreateFromDirectory(staging, zip);
        var mngr = new TtsMngr();
        mngr.RegisterEngine(data.Engine());
        TtsVoiceInfo installedEvent = null;
        mngr.VoiceInstalled += (s, v) => installedEvent = v;

        var ava = await mngr.InstallVoiceAsync("C4BB4E8D-2065-4AA5-9D6C-0215F186663E", zip, new ZipService(), null, default);

        // The embedded-high quality passed to WriteVoice must show up as VoiceQuality.High.
        Assert.Equal(("Ava", VoiceGender.Female, VoiceQuality.High), (ava.DisplayName, ava.Gender, ava.Quality));
        Assert.Same(ava, installedEvent);
        Assert.Contains(await mngr.GetVoicesAsync(default), v => v.IsEquivalent(ava));
        Assert.True(mngr.CanUninstallVoice(ava));

        Assert.True(await mngr.UninstallVoiceAsync(ava));
        // After uninstalling, only the built-in voice remains and the install folder is empty.
        Assert.Equal(["Tom"], (await mngr.GetVoicesAsync(default)).Select(v => v.DisplayName));
        Assert.Empty(Directory.GetFileSystemEntries(data.Install));
    }

    [Fact]
    public async Task BuiltInVoiceGivenAsImmutableCannotBeUninstalled()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENG", "Serena", "Female");
        using var engine = data.Engine();
        var serena = (await engine.GetVoicesAsync(default)).Single();

        Assert.False(engine.CanUninstallVoice(serena));
        Assert.False(await engine.UninstallVoiceAsync(serena));
        // Tag holds the voice's file paths, and all of them are still on disk after the refused
        // uninstall.
        Assert.All((string[])serena.Tag, path => Assert.True(File.Exists(path)));
    }

    [Fact]
    public async Task VoiceMissingFromTheDataFailsToOpenAndBlankTextOnlyStartsAndEnds()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        using var engine = data.Engine();
        var tom = (await engine.GetVoicesAsync(default)).Single();

        // A copy of tom with a different name and no Tag cannot be opened and throws
        // NuanceTtsException.
        Assert.Throws<NuanceTtsException>(() => engine.FactoryVoice(new TtsVoiceInfo(tom) { DisplayName = "Nobody", Tag = null }));

        using var voice = engine.FactoryVoice(tom);
        var (events, end, speechDelegate) = Recorder();
        // Whitespace-only text produces Start and End but no Word events.
        voice.Speak(new SpeakableText("  ", "en-US"), "", speechDelegate, null);
        await end.Task.WaitAsync(Timeout);
        Assert.Equal([ReadTextTrigger.Start, ReadTextTrigger.End], events.Select(e => e.Item1));
    }
}
