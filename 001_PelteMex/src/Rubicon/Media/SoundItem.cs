/*
 * Models one queued sound: either a request to play a URI through the audio playback service or
 * text spoken by the text-to-speech service. The base class owns completion. PlayNow runs the
 * subclass's DoPlayNow unless the item is done. DonePlayNow marks the item done and fires its
 * finished callbacks once, whether it is reached by normal end, Halt, Cancel or a speaking
 * failure. The URI item tags each playback request with its id, so pause, resume and halt reach
 * the same playback. The text item flattens a prompt builder into a string, records bookmark
 * offsets, and releases them as the service reports spoken offsets.
 */
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PelteMex.Rubicon.Media;

public abstract class SoundItem
{
    /// <summary>
    /// New for each instance; the URI item sends its string form as the playback request id.
    /// </summary>
    public Guid SoundItemId { get; } = Guid.NewGuid();
    public bool IsAudioCue { get; set; } = false;
    public bool IsItemCompleted { get; protected set; } = false;

    public SoundItem()
        : this(false, null, null)
    {
    }

    public SoundItem(bool isAudioCue, TTSBookmarkInfo? bookmarkInfo, SoundFinishedCallback? finishedCallback = null)
    {
        IsAudioCue = isAudioCue;
        _bookmarkInfo = bookmarkInfo;
        if (finishedCallback != null)
        {
            _finishedCallbacks += finishedCallback;
        }
        IsItemCompleted = false;
    }

    /// <summary>
    /// Registering after completion runs the callback at once instead of storing it, so a late
    /// subscriber is still notified.
    /// </summary>
    public void SetCallback(SoundFinishedCallback finishedCallback)
    {
        if (IsItemCompleted)
        {
            finishedCallback.Invoke();
        }
        else
        {
            _finishedCallbacks += finishedCallback;
        }
    }

    public void PlayNow()
    {
        if (IsItemCompleted)
        {
            return;
        }

        DoPlayNow();
    }

    /// <summary>
    /// Marks the item done and fires its callbacks without sending any request to a playback or
    /// speech service.
    /// </summary>
    public void Cancel()
    {
        DonePlayNow();
    }

    protected TTSBookmarkInfo? _bookmarkInfo;

    protected abstract void DoPlayNow();
    /// <summary>
    /// Callbacks are taken and cleared before the flag is set and they run, so a stored callback
    /// fires at most once even when DonePlayNow is reached again, e.g. by Halt followed by the
    /// player's completion report.
    /// </summary>
    protected void DonePlayNow()
    {
        SoundFinishedCallback? finishedCallbacks = _finishedCallbacks;
        _finishedCallbacks = null;
        IsItemCompleted = true;
        if (finishedCallbacks is not null)
        {
            finishedCallbacks.Invoke();
        }
    }

    public abstract void Halt();
    public abstract void Pause();
    public abstract void Resume();

    /// <summary>
    /// Multicast delegate of pending completion callbacks; null once DonePlayNow has run or when
    /// none was given.
    /// </summary>
    protected event SoundFinishedCallback? _finishedCallbacks;
}

public class URIRequestSoundItem : SoundItem
{
    private readonly string _requestUri;
    private readonly IAudioPlaybackService _audioService;

    public URIRequestSoundItem(string fileName, IAudioPlaybackService _audioService)
        : this(fileName, _audioService, null)
    {
    }

    public URIRequestSoundItem(string requestUri, IAudioPlaybackService audioService, SoundFinishedCallback? finishedCallback)
        : base(false, null, finishedCallback)
    {
        _requestUri = requestUri;
        _audioService = audioService;
    }

    protected override void DoPlayNow()
    {
        // The item id ties completion, halt, pause and resume to this playback; the completion
        // callback ignores the id it receives and just completes the item.
        var playRequest = new PlayAudioFromUriRequest
        {
            RequestUri = _requestUri,
            RequestId = SoundItemId.ToString(),
            PlaybackCompleteCallback = RubiconCallbackBuilder.Instance.Create<string>(_player_ItemCompleted)
        };

        _audioService.ProcessAudioPlaybackRequest(playRequest);
    }

    private void _player_ItemCompleted(string id)
    {
        DonePlayNow();
    }

    public override void Halt()
    {
        // The item completes before the halt request is sent; a later completion report from the
        // player finds no callbacks left to fire.
        DonePlayNow();

        var haltRequest = new HaltAudioItemByIdRequest
        {
            RequestId = SoundItemId.ToString()
        };
        _audioService.ProcessAudioPlaybackRequest(haltRequest);
    }

    public override void Pause()
    {
        var pauseRequest = new PauseAudioItemByIdRequest
        {
            RequestId = SoundItemId.ToString()
        };
        _audioService.ProcessAudioPlaybackRequest(pauseRequest);
    }

    public override void Resume()
    {
        var resumeRequest = new ResumeAudioItemByIdRequest
        {
            RequestId = SoundItemId.ToString()
        };
        _audioService.ProcessAudioPlaybackRequest(resumeRequest);
    }
}

public class TTSSoundItem : SoundItem
{
    private readonly string? _text;
    private readonly MyPromptBuilder? _promptBuilder;
    private readonly ITextToSpeechService _ttsService;
    /// <summary>
    /// Pairs of character offset in the generated speech string and bookmark name, in prompt order,
    /// consumed from the front as spoken offsets advance.
    /// </summary>
    private readonly Queue<KeyValuePair<int, string>> _bookmarkPosition = new();

    public TTSSoundItem(string text, bool isAudCue, ITextToSpeechService ttsService,
        TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        : this(null, text, isAudCue, ttsService, bookmarkInfo, finishedCallback)
    {
    }

    public TTSSoundItem(
        MyPromptBuilder? pb,
        bool isAudCue,
        ITextToSpeechService ttsService,
        TTSBookmarkInfo? bookmarkInfo = null,
        SoundFinishedCallback? finishedCallback = null)
        : this(pb, null, isAudCue, ttsService, bookmarkInfo, finishedCallback)
    {
    }


    private TTSSoundItem(
        MyPromptBuilder? pb,
        string? text,
        bool isAudCue,
        ITextToSpeechService ttsService,
        TTSBookmarkInfo? bookmarkInfo,
        SoundFinishedCallback? finishedCallback)
        : base(isAudCue, bookmarkInfo, finishedCallback)
    {
        _ttsService = ttsService;
        _text = text;
        _promptBuilder = pb;
    }

    protected override void DoPlayNow()
    {
        // Plain text is spoken as given, while a prompt builder is first flattened over its whole
        // range. Any exception completes the item so waiting callbacks still fire.
        try
        {
            if (_text is not null)
            {
                if (IsAudioCue)
                {
                    _ttsService.SpeakAudioCue(_text, OnSpeakWord);
                }
                else
                {
                    _ttsService.Speak(_text, OnSpeakWord);
                }
            }
            else if (_promptBuilder is not null)
            {
                if (IsAudioCue)
                {
                    _ttsService.SpeakAudioCue(ToTtsString(_promptBuilder, 0, _promptBuilder.Length - 1), OnSpeakWord);
                }
                else
                {
                    _ttsService.Speak(ToTtsString(_promptBuilder, 0, _promptBuilder.Length - 1), OnSpeakWord);
                }
            }
        }
        catch
        {
            DonePlayNow();
        }
    }

    public override void Halt()
    {
        // Completion comes first and any error from the service halt is swallowed, so a failing
        // halt does not block the callbacks.
        DonePlayNow();
        try
        {
            _ttsService.Halt();
        }
        catch { }
    }

    public override void Pause()
    {
        _ttsService.Pause();
    }

    public override void Resume()
    {
        _ttsService.Resume();
    }

    /// <summary>
    /// Concatenates text chunks from startIdx to endIdx inclusive; speak and font items add
    /// nothing. Each bookmark is queued with the length built so far, e.g. text "Hi" then bookmark
    /// B records (2, B). Spell and EndSpell switch spelling on and off for the text items between
    /// them. An empty builder gives endIdx -1, so the loop is skipped and the result is empty.
    /// </summary>
    private string ToTtsString(MyPromptBuilder prompt, int startIdx, int endIdx)
    {
        var sb = string.Empty;
        var DoSpell = false;
        for (int i = startIdx; i <= endIdx; i++)
        {
            var item = prompt[i];
            switch (item.ItemType)
            {
                case MyPromptItemType.Speak:
                case MyPromptItemType.Font:
                    {
                        break;
                    }
                case MyPromptItemType.Text:
                    {
                        if (item.TextValue != null)
                        {
                            sb += ToTTSChunk(item.TextValue, DoSpell);
                        }
                        break;
                    }
                case MyPromptItemType.Bookmark:
                    {
                        _bookmarkPosition.Enqueue(new KeyValuePair<int, string>(sb.Length, item.TextValue));
                        break;
                    }
                case MyPromptItemType.Spell:
                    {
                        DoSpell = true;
                        break;
                    }
                case MyPromptItemType.EndSpell:
                    {
                        DoSpell = false;
                        break;
                    }
            }
        }
        return sb;
    }

    private string ToTTSChunk(string text, bool doSpell)
    {
        if (!doSpell)
        {
            // Removes whitespace before periods, commas and exclamation marks, e.g. "done ."
            // becomes "done.", and then drops newlines.
            text = Regex.Replace(text, @"\s{1,}[.]", ".");
            text = Regex.Replace(text, @"\s{1,}[,]", ",");
            text = Regex.Replace(text, @"\s{1,}[!]", "!");
            return text.Replace("\n", "");
        }
        else
        {
            // Spell mode lowercases the text and puts a space between adjacent word characters,
            // e.g. "Hi, Yo" becomes "h i, y o".
            text = text.ToLower(CultureInfo.InvariantCulture);
            bool haveSeenWordCharInWord = false;
            string ttsText = "";
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (IsWordChar(ch))
                {
                    if (haveSeenWordCharInWord && doSpell)
                    {
                        ttsText += " ";
                    }
                    haveSeenWordCharInWord = true;
                }
                else
                {
                    haveSeenWordCharInWord = false;
                }

                ttsText += ch;
            }

            return ttsText.Replace("\n", "");
        }
    }

    /// <summary>
    /// Digits and symbols count as word characters too; only whitespace and punctuation break a
    /// word.
    /// </summary>
    private bool IsWordChar(char ch)
    {
        return !Char.IsWhiteSpace(ch) && !Char.IsPunctuation(ch);
    }

    /// <summary>
    /// Start and end events fire the OnStart and OnEnd bookmark callbacks, and the end event also
    /// completes the item. Any other event releases queued bookmarks up to its text offset.
    /// </summary>
    private void OnSpeakWord(string speechText, ReadTextEvent readTextEvent, object? tag)
    {
        if (readTextEvent.Trigger == ReadTextTrigger.Start)
        {
            SendBookmarkEvent(TTSBookmarkCallbackType.OnStart, string.Empty);
            return;
        }
        if (readTextEvent.Trigger == ReadTextTrigger.End)
        {
            SendBookmarkEvent(TTSBookmarkCallbackType.OnEnd, string.Empty);
            DonePlayNow();
            return;
        }
        TrySendQueuedBookmarkEvents(readTextEvent);
    }

    private void TrySendQueuedBookmarkEvents(ReadTextEvent readTextEvent)
    {
        // Sends each queued bookmark whose offset is at or before the spoken offset, e.g. with
        // bookmarks at 0 and 12, an event at 5 sends only the first and one at 12 sends the
        // second.
        while (_bookmarkPosition.Count > 0)
        {
            var nextBookmark = _bookmarkPosition.Peek();

            if (readTextEvent.TextOffset < nextBookmark.Key)
            {
                break;
            }

            var bookmark = _bookmarkPosition.Dequeue().Value;
            SendBookmarkEvent(TTSBookmarkCallbackType.Preread, bookmark);
        }
    }

    private void SendBookmarkEvent(TTSBookmarkCallbackType bookmarkCallbackType, string bookmark)
    {
        // Bookmark events are dropped when no bookmark info or callback was given.
        if (_bookmarkInfo is not null && _bookmarkInfo.Callback is not null)
        {
            _bookmarkInfo.Callback(bookmarkCallbackType, bookmark, _bookmarkInfo);
        }
    }
}
