/*
 * Tests audio recording, playback and spoken highlighting on a Board in use mode. Build fills the
 * literal parameters of the activity's own action blocks and saves them as the Selected scripts of
 * Hello and Next, then switches to use mode. A PageRecorder answers the page's recording requests
 * with WAV bytes from Wav and logs each request type in order. Played clicks Next, scans only the
 * scripts the engine ran after that click for an audioRequestHandler Play request, and downloads
 * the URL it names. The speech test uses no board; a DispatchProxy speech service drives
 * SoundManager's bookmark callbacks.
 */
using System.Reflection;
using System.Text.Json;
using PelteMex.AtlasUI;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.TTS;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging.Abstractions;
using ProjectSys;

namespace Program.Tests.Engine;

/// <summary>
/// Audio record and playback in use mode: on the Board, "Hi" runs RecordSound("Hello", seconds) and "Go" runs
/// PlayRecording("Hello"); the page's recorder (audioRecordingHandler) answers with WAV bytes the test makes.
/// </summary>
[Collection(EngineCollection.Name)]
public class AudioTests(EngineFixture engine)
{
    /// <summary>
    /// Resolved again on every access, so after each click it reflects the window's current top
    /// page.
    /// </summary>
    private MainWindow Window => engine.AppMngr.AppUI.CurrentWindow.MainWindow;

    [Fact]
    public async Task ARecordingTheDialogTakesFromThePageIsEmbeddedAndPlayedFromTheMediaStreamer()
    {
        // A 30 second limit keeps the recording running until Stop is pressed; the recorder lives
        // only inside this block, and the board is disposed before the file below is opened.
        using (var board = await Build("Audio", "30"))
        using (var recorder = new PageRecorder(engine) { Recording = Wav(1) })
        {
            // Hello sits at (240, 240, 50, 50) at page scale 1.25, which covers screen x and y
            // from 300 to 362.5, so (325, 325) lands on it and runs RecordSound.
            board.Click(325, 325);
            // Start is already logged when Click returns, before the user touches the dialog.
            Assert.Equal(["Start"], recorder.Requests);
            // The dialog is the top page; the user presses its Stop button.
            var stop = Assert.IsType<RecordSoundDialog>(Window.TopPage).FindChildWithName("StopBtn").ScreenRect;
            // Clicks the centre of the Stop button's screen rectangle.
            board.Click(stop.X + stop.Width / 2, stop.Y + stop.Height / 2);
            Assert.Equal(["Start", "Stop"], recorder.Requests);
            // The bytes served for playback must equal those the recorder answered to Stop.
            Assert.Equal(Wav(1), await Played(board));
        }
        // The recording is embedded in the activity's file.
        using var file = new MpsManager(NullLogger.Instance);
        // Opened read-only after the board is disposed, so the check reads the activity's file as
        // it stands once the board is closed.
        file.OpenReadOnly(Path.Combine(engine.Paths.UserProjectsPath, "Audio.bpf"));
        // Under the reference name "SOUND:Hello", the embedded file's bytes must match the
        // recording.
        Assert.Equal(Wav(1), File.ReadAllBytes(file.MediaManager.GetEmbeddedFileName("SOUND:Hello")));
    }

    [Fact]
    public async Task ARecordingThatRunsItsTimeReplacesTheOneOfTheSameName()
    {
        // A 0.3 second limit lets each recording end by its own timer, with no Stop click.
        using var board = await Build("AudioAgain", "0.3");
        using var recorder = new PageRecorder(engine);
        foreach (int tone in new[] { 1, 2 })
        {
            recorder.Recording = Wav(tone);
            board.Click(325, 325);
            // Polls at most 100 times at 20 ms, about two seconds, for the dialog to close.
            for (int i = 0; i < 100 && Window.TopPage is RecordSoundDialog; i++)
                await Task.Delay(20);
            Assert.IsNotType<RecordSoundDialog>(Window.TopPage);
        }
        // Each timed recording still sends Start and then Stop to the page.
        Assert.Equal(["Start", "Stop", "Start", "Stop"], recorder.Requests);
        // Playing "Hello" yields tone 2, so the second recording replaced the first under the same
        // name.
        Assert.Equal(Wav(2), await Played(board));
    }

    [Fact]
    public async Task WhenThePageCannotRecordNoDialogStaysAndNothingIsStored()
    {
        using var board = await Build("AudioRefused", "30");
        // Start is answered "false".
        using var recorder = new PageRecorder(engine) { CanRecord = false };
        board.Click(325, 325);
        Assert.Equal(["Start"], recorder.Requests);
        Assert.IsNotType<RecordSoundDialog>(Window.TopPage);
        // A null record for "SOUND:Hello" shows that nothing was stored.
        Assert.Null(Window.ProjectContext.MediaManager.GetRecordByRefName("SOUND:Hello", out _));
    }

    [Fact]
    public async Task SpokenMarkupGivesEachWordItsOwnHighlightBookmarkAcrossTags()
    {
        var marks = new List<string>();
        // Continuations run asynchronously so the awaiting test code does not run inside the
        // speech callback.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var info = new TTSBookmarkInfo(TTSHighlightType.HighlightWord, default, default, default, default,
            (type, bookmark, _) => { if (type == TTSBookmarkCallbackType.Mark) marks.Add(bookmark); });
        // DispatchProxy.Create builds an ITextToSpeechService whose every call goes to
        // SpeakAll.Invoke.
        var sounds = new SoundManager(null, null, null, DispatchProxy.Create<ITextToSpeechService, SpeakAll>());
        // Three words, "Hi", "you" and "there", with a silence tag between the second and third.
        sounds.ProcessAndSpeakText(null, "Hi you {:silence=100}there", false, info, () => done.TrySetResult());
        // WaitAsync throws a TimeoutException if the completion callback has not run within ten
        // seconds.
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // One Mark bookmark per word, numbered in order, even though a tag separates "you" from
        // "there".
        Assert.Equal(["highlight#0", "highlight#1", "highlight#2"], marks);
    }

    /// <summary>A speech service that reaches the end of each text at once.</summary>
    public class SpeakAll : DispatchProxy
    {
        /// <summary>
        /// Every interface method is handled alike: args[0] is taken as the text and args[1] as the
        /// SpeechDelegate.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var speech = (SpeechDelegate)args![1]!;
            // A single Word event is reported with int.MaxValue, followed by End below.
            speech((string)args[0]!, new ReadTextEvent(ReadTextTrigger.Word, null, int.MaxValue, 0), null!);
            speech((string)args[0]!, ReadTextEvent.End, null!);
            return null;
        }
    }

    private async Task<Board> Build(string name, string seconds)
    {
        var board = await Board.Build(engine, name);
        AtomScriptInterface scripts = board.Activity.GetAtomScriptInterface();
        // Flattens the action lists of every category into one list of ActionBlocks.
        var actions = scripts.GetActions().Values.SelectMany(a => a).OfType<ActionBlock>().ToList();
        ActionBlock Action(string function, params string[] values)
        {
            // Matches on both the function name and the parameter count. Every parameter's value
            // is cast to a LiteralBlock, so a non-literal parameter throws, and the values are
            // written into the found block itself.
            ActionBlock action = actions.First(a => a.FunctionName == function && a.Params!.Count == values.Length);
            for (int i = 0; i < values.Length; i++)
                ((LiteralBlock)action.Params![i].Value!).Value = values[i];
            return action;
        }
        // Each atom's Selected event gets a one-action script: RecordSound(name, seconds) on Hello
        // and PlayRecording(name) on Next.
        scripts.SaveScript([board.Hello], ScriptEventType.Selected, [Action("RecordSound", "Hello", seconds)]);
        scripts.SaveScript([board.Next], ScriptEventType.Selected, [Action("PlayRecording", "Hello")]);
        // Switches to use mode so that clicks run the saved scripts.
        board.Play();
        return board;
    }

    /// <summary>Clicks "Go"; the page's audioRequestHandler is asked to play a URL, which the test fetches.</summary>
    private async Task<byte[]> Played(Board board)
    {
        int seen;
        // The script count is taken under the lock before clicking, so Play requests from earlier
        // clicks are skipped.
        lock (engine.Scripts) seen = engine.Scripts.Count;
        board.Click(525, 325);
        // The delay sits in the iterator, so the first check is immediate; 200 rounds of 25 ms
        // give up after about five seconds.
        for (int i = 0; i < 200; i++, await Task.Delay(25))
        {
            string[] calls;
            lock (engine.Scripts) calls = engine.Scripts.Skip(seen).Where(s => s.StartsWith("rubicon.RubiconService.invokeJsCallback(\"audioRequestHandler\"")).ToArray();
            foreach (string call in calls)
            {
                // For a call such as invokeJsCallback("audioRequestHandler", {...}); the slice
                // drops everything up to the first '(' and the final ");". Wrapping the rest in
                // brackets turns it into a JSON array whose element 1 is the request object.
                JsonElement request = JsonDocument.Parse("[" + call[(call.IndexOf('(') + 1)..^2] + "]").RootElement[1];
                if (request.GetProperty("requestType").GetInt32() != (int)AudioPlaybackRequestType.Play)
                    continue;
                var uri = new Uri(request.GetProperty("requestUri").GetString()!);
                // The media must be served from the loopback host.
                Assert.Equal("127.0.0.1", uri.Host);
                using var http = new HttpClient();
                return await http.GetByteArrayAsync(uri);
            }
        }
        throw new TimeoutException("no play request");
    }

    /// <summary>A mono 8 kHz 16-bit WAV of a short tone, as the page's recorder hands it back.</summary>
    private static byte[] Wav(int tone)
    {
        // 800 samples of 16-bit amplitude 8000 give 1600 data bytes; the tone multiplies the
        // sine's step, so tones 1 and 2 yield different bytes.
        var data = Enumerable.Range(0, 800).SelectMany(i => BitConverter.GetBytes((short)(8000 * Math.Sin(i * 0.1 * tone)))).ToArray();
        using var stream = new MemoryStream();
        // The writer is disposed before ToArray, so every header and data byte is in the stream
        // when it is read.
        using (var w = new BinaryWriter(stream))
        {
            // With 1600 data bytes, the RIFF size is 36 + 1600 = 1636, the fmt chunk is 16 bytes,
            // and format and channels are both 1.
            w.Write("RIFF"u8); w.Write(36 + data.Length); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            // The byte rate 16000 is 8000 samples times 2 bytes, and the block align is 2 for one
            // 16-bit channel.
            w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(data.Length); w.Write(data);
        }
        return stream.ToArray();
    }

    /// <summary>
    /// The page's audioRecordingHandler (alone: the board's own callbacks answer the rest): Start answers whether it
    /// can record, Stop answers the recording as base64.
    /// </summary>
    private sealed class PageRecorder(EngineFixture engine) : PageCallbacks(engine)
    {
        /// <summary>
        /// Added to under a lock, since answers may arrive off the test's thread.
        /// </summary>
        public readonly List<string> Requests = [];
        public byte[] Recording = [];
        public bool CanRecord = true;

        /// <summary>
        /// Returning null for any other handler leaves that request to the board's own callbacks.
        /// </summary>
        protected override string? Answer(string handler, JsonElement request)
        {
            if (handler != "audioRecordingHandler")
                return null;
            string type = request.GetProperty("type").GetString()!;
            lock (Requests) Requests.Add(type);
            // Start gets "true" or "false" in lowercase; any other type gets the recording as
            // base64, which is empty when Recording is the default empty array.
            return type == "Start" ? CanRecord.ToString().ToLowerInvariant() : Convert.ToBase64String(Recording);
        }
    }
}
