/*
 * Plays speech, audio cues and sound files one after another from a single queue, drained by a
 * background consumer thread. Callers add SoundItems under _playbackLock and signal
 * _consumerSignal; each queued item signals again when it completes, and the consumer starts the
 * next item only once the current one is finished and the manager is not suspended.
 * SpeechTextParser turns markup into a MyPromptBuilder, which EnqueuePromptBuilder splits into TTS
 * and sound-file items. Audio cues yield to speech. Unqueued sounds skip the queue and play at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;

namespace PelteMex.Rubicon.Media
{
    public class SoundManager : ISoundManager
    {
        private readonly IMediaServiceManager _mediaServiceManager;

        public IAudioPlaybackService PlaybackService { get; private set; }
        public IAudioRecordingService RecordingService { get; private set; }
        public ITextToSpeechService TextToSpeechService { get; private set; }

        // Queue management state
        private readonly Lock _playbackLock = new();
        /// <summary>
        /// The items waiting to play, in FIFO order with index 0 next. Every read and write happens
        /// under _playbackLock.
        /// </summary>
        private readonly List<SoundItem> _soundQueue = new();
        /// <summary>
        /// Holds sounds started by PlaySound with queue false while they play; they are pruned when
        /// any of them completes.
        /// </summary>
        private readonly List<SoundItem> _unqueuedSounds = new();
        /// <summary>
        /// The item the consumer started last. It is never reset to null, so its IsItemCompleted
        /// flag decides whether the queue is idle.
        /// </summary>
        private SoundItem _currentItem;
        private bool _isPaused;
        /// <summary>
        /// While this is true the consumer starts nothing new, and items keep collecting in the
        /// queue.
        /// </summary>
        private bool _isSuspended;

        // Set by a sound item when it completes; wakes the consumer thread
        private readonly AutoResetEvent _consumerSignal = new(false);
        /// <summary>
        /// A background thread, so it does not keep the process alive; it loops forever and is
        /// never joined.
        /// </summary>
        private readonly Thread _queueConsumerThread;

        public SoundManager(
            IMediaServiceManager mediaServiceManager,
            IAudioPlaybackService playbackService,
            IAudioRecordingService recordingService,
            ITextToSpeechService textToSpeechService)
        {
            _mediaServiceManager = mediaServiceManager;
            PlaybackService = playbackService;
            RecordingService = recordingService;
            TextToSpeechService = textToSpeechService;

            // The consumer starts before any item exists and blocks on the signal until the first
            // Enqueue.
            _queueConsumerThread = new Thread(QueueConsumerLoop)
            {
                Name = "SoundManager:Consumer",
                IsBackground = true
            };
            _queueConsumerThread.Start();
        }

        public void StartAudioService()
        {
        }

        /// <summary>
        /// First marks the manager suspended under the lock so the consumer stops taking items.
        /// Then it halts the unfinished current item outside the lock and asks the playback service
        /// to suspend. Queued items are kept and can play again after ResumeManager.
        /// </summary>
        public void SuspendManager()
        {
            SoundItem itemToCancel = null;
            lock (_playbackLock)
            {
                _isSuspended = true;
                if (_currentItem != null && !_currentItem.IsItemCompleted)
                {
                    itemToCancel = _currentItem;
                }
            }

            if (itemToCancel != null)
            {
                itemToCancel.Halt();
            }

            var suspend = new SuspendAudioServiceRequest();
            PlaybackService.ProcessAudioPlaybackRequest(suspend);
        }

        /// <summary>
        /// The final Set is needed because nothing else would wake the consumer to drain the items
        /// that were queued during suspension.
        /// </summary>
        public void ResumeManager()
        {
            _isSuspended = false;
            var resume = new ResumeAudioServiceRequest();
            PlaybackService.ProcessAudioPlaybackRequest(resume);
            _consumerSignal.Set();
        }

        public bool StartAudioRecording()
        {
            return RecordingService.StartAudioRecording();
        }

        public byte[] EndAudioRecording()
        {
            return RecordingService.EndAudioRecording();
        }

        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text)
        {
            ProcessAndSpeakText(mngr, text, true, null, null);
        }

        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback)
        {
            ProcessAndSpeakText(mngr, text, true, null, finishedCallback);
        }

        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots)
        {
            ProcessAndSpeakText(mngr, text, expandSlots, null, null);
        }

        /// <summary>
        /// Empty or null text still invokes the callback, so callers waiting for completion are not
        /// left waiting. Otherwise the markup is parsed, with bookmarks only when bookmarkInfo is
        /// given.
        /// </summary>
        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (!string.IsNullOrEmpty(text))
            {
                MyPromptBuilder pb = SpeechTextParser.SplitTextForSpeech(mngr, text, bookmarkInfo != null, expandSlots);
                Speak(pb, bookmarkInfo, finishedCallback);
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Plain text becomes one TTS item without any markup parsing. A playing audio cue is
        /// halted first, and Halt also empties the whole queue. A paused item is resumed so the new
        /// item is not stuck behind it.
        /// </summary>
        public bool Speak(string text, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                finishedCallback?.Invoke();
                return false;
            }

            if (IsPlayingAudioCue())
            {
                Halt();
            }

            if (IsPaused())
            {
                Resume();
            }

            var item = new TTSSoundItem(text, false, TextToSpeechService, bookmarkInfo, finishedCallback);
            this.Enqueue(item);
            return true;
        }

        /// <summary>
        /// Prepares the same way as the string overload, but also calls ClearAllAudioCues so that
        /// cues waiting behind other items are dropped. The prompt is then split by
        /// EnqueuePromptBuilder.
        /// </summary>
        private bool Speak(MyPromptBuilder pb, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (pb == null || pb.Length == 0)
            {
                finishedCallback?.Invoke();
                return false;
            }

            if (IsPlayingAudioCue())
            {
                Halt();
            }

            ClearAllAudioCues();

            if (IsPaused())
            {
                Resume();
            }

            this.EnqueuePromptBuilder(pb, true, bookmarkInfo, finishedCallback);
            return true;
        }

        public void SpeakAudioCue(string text)
        {
            SpeakAudioCue(text, null);
        }

        /// <summary>
        /// Cues have the lowest priority. A cue is skipped when speech is queued, or when a non-cue
        /// item is playing or paused. A playing cue is replaced, because Halt stops it and clears
        /// the queue before the new cue is added.
        /// </summary>
        public void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback)
        {
            if (IsSpeechQueued())
            {
                return;
            }

            if (IsPlayingAudioCue())
            {
                Halt();
            }
            else if (IsPlaying() || IsPaused())
            {
                return;
            }

            var item = new TTSSoundItem(text, true, TextToSpeechService, null, finishedCallback);
            this.Enqueue(item);
        }

        /// <summary>
        /// True only when the current item is unpaused, unfinished and a cue.
        /// </summary>
        public bool IsPlayingAudioCue()
        {
            if (IsPlaying())
            {
                return _currentItem?.IsAudioCue ?? false;
            }
            return false;
        }

        /// <summary>
        /// The TTS and cue properties pass straight through to the text-to-speech service; no state
        /// is kept here.
        /// </summary>
        public string TTSVoice
        {
            get { return TextToSpeechService.TextToSpeechVoice; }
            set { TextToSpeechService.TextToSpeechVoice = value; }
        }

        public int TTSRate
        {
            get { return TextToSpeechService.TextToSpeechRate; }
            set { TextToSpeechService.TextToSpeechRate = value; }
        }

        public int TTSVolume
        {
            get { return TextToSpeechService.TextToSpeechVolume; }
            set { TextToSpeechService.TextToSpeechVolume = value; }
        }

        public string AudioCueVoice
        {
            get { return TextToSpeechService.AudioCueVoice; }
            set { TextToSpeechService.AudioCueVoice = value; }
        }

        public int AudioCueRate
        {
            get { return TextToSpeechService.AudioCueRate; }
            set { TextToSpeechService.AudioCueRate = value; }
        }

        public int AudioCueVolume
        {
            get { return TextToSpeechService.AudioCueVolume; }
            set { TextToSpeechService.AudioCueVolume = value; }
        }

        // Returns true if any non-audio-cue item is already waiting in the queue
        private bool IsSpeechQueued()
        {
            using (_playbackLock.EnterScope())
            {
                // Only waiting items are scanned; the current item is not considered.
                foreach (SoundItem item in _soundQueue)
                {
                    if (!item.IsAudioCue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Splits the prompt at each Sound item. The run of items before a sound becomes a TTS
        /// item, the sound becomes a URIRequestSoundItem, and any tail after the last sound becomes
        /// a final TTS item. Example: for items [text, text, sound, text] at indices 0 to 3, the
        /// loop finds the sound at 2 and queues TTS for 0 to 1, then the sound; the tail then
        /// queues TTS for 3.
        /// </summary>
        private bool EnqueuePromptBuilder(MyPromptBuilder promptBuilder, bool isAsync,
            TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (promptBuilder == null || promptBuilder.Length == 0)
            {
                return false;
            }

            int textStartPos = 0;
            int textEndPos;
            SoundItem lastItem = null;

            while ((textEndPos = promptBuilder.FindItemOfType(textStartPos, MyPromptItemType.Sound)) >= 0)
            {
                // Skips empty runs, such as a prompt that starts with a sound or two sounds in a
                // row.
                if (textEndPos > textStartPos)
                {
                    var ttsItem = new TTSSoundItem(
                        new MyPromptBuilder(promptBuilder, textStartPos, textEndPos - 1),
                        false, TextToSpeechService, bookmarkInfo, null);
                    lastItem = ttsItem;
                    this.Enqueue(ttsItem);
                }

                string fileName = promptBuilder[textEndPos].TextValue;
                // The sound's file name is turned into a URI by the media service manager.
                var soundItem = new URIRequestSoundItem(_mediaServiceManager.BuildUri(fileName), this.PlaybackService);
                this.Enqueue(soundItem);
                lastItem = soundItem;

                textStartPos = textEndPos + 1;
            }

            if (textStartPos < promptBuilder.Length)
            {
                // When the prompt contains no sound, the original builder is reused instead of
                // being copied.
                MyPromptBuilder pb = (textStartPos == 0) ? promptBuilder :
                    new MyPromptBuilder(promptBuilder, textStartPos, (promptBuilder.Length - 1));
                var ttsItem = new TTSSoundItem(pb, false, TextToSpeechService, bookmarkInfo, null);
                this.Enqueue(ttsItem);
                lastItem = ttsItem;
            }

            // The caller's callback is attached only to the piece queued last.
            if (lastItem != null && finishedCallback != null)
            {
                lastItem.SetCallback(finishedCallback);
            }

            return true;
        }

        /// <summary>
        /// Items are removed under the lock, but Cancel runs after the lock is released so item
        /// code never runs while it is held.
        /// </summary>
        private void ClearAllAudioCues()
        {
            var toCancel = new List<SoundItem>();
            using (_playbackLock.EnterScope())
            {
                _soundQueue.RemoveAll(item =>
                {
                    if (!item.IsAudioCue)
                    {
                        return false;
                    }
                    toCancel.Add(item);
                    return true;
                });
            }

            foreach (SoundItem item in toCancel)
            {
                item.Cancel();
            }
        }

        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId)
        {
            return this.PlaySound(mngr, soundId, true, null);
        }

        /// <summary>
        /// A non-null cache manager first maps the sound id to its embedded file name. An empty
        /// result invokes the callback and returns false.
        /// </summary>
        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            if (mngr != null)
            {
                soundId = mngr.GetEmbeddedFileName(soundId);
            }

            if (string.IsNullOrEmpty(soundId))
            {
                finishedCallback?.Invoke();
                return false;
            }

            return this.PlaySound(soundId, queue, finishedCallback);
        }

        public bool PlaySound(byte[] buffer)
        {
            return true;
        }

        private bool PlaySound(string fileName)
        {
            return this.PlaySound(fileName, true, null);
        }

        private bool PlaySound(string fileName, bool queue, SoundFinishedCallback finishedCallback)
        {
            SoundItem item = new URIRequestSoundItem(_mediaServiceManager.BuildUri(fileName), this.PlaybackService, finishedCallback);
            this.PlayOrQueueSoundItem(item, queue);
            return true;
        }

        /// <summary>
        /// Copies and clears the queue under the lock, then halts the current item and cancels the
        /// removed items outside it. _currentItem is not cleared here.
        /// </summary>
        public void Halt()
        {
            SoundItem currentItem;
            List<SoundItem> toCancel;
            using (_playbackLock.EnterScope())
            {
                currentItem = _currentItem;
                toCancel = new List<SoundItem>(_soundQueue);
                _soundQueue.Clear();
                _isPaused = false;
            }

            if (currentItem != null)
            {
                currentItem.Halt();
            }

            foreach (SoundItem item in toCancel)
            {
                item.Cancel();
            }
        }

        /// <summary>
        /// Stops everything: a service-wide halt request, then dropping the unqueued sounds, then
        /// Halt for the queue and the current item.
        /// </summary>
        public void HaltAllSounds()
        {
            var halt = new HaltAllAudioPlaybackRequest();
            PlaybackService.ProcessAudioPlaybackRequest(halt);
            _unqueuedSounds.Clear();
            Halt();
        }

        /// <summary>
        /// Runs without the lock. The current item and the queue are kept, and IsPlaying reports
        /// false until Resume.
        /// </summary>
        public void Pause()
        {
            if (_currentItem != null)
            {
                _currentItem.Pause();
                _isPaused = true;
            }
        }

        public void Resume()
        {
            if (_currentItem != null && _isPaused)
            {
                _currentItem.Resume();
                _isPaused = false;
            }
        }

        /// <summary>
        /// Both a null current item and a paused one count as not playing; comparing with == false
        /// treats a null item as not playing.
        /// </summary>
        public bool IsPlaying()
        {
            return !_isPaused && _currentItem?.IsItemCompleted == false;
        }

        public bool IsPaused()
        {
            return _isPaused;
        }

        /// <summary>
        /// With queue false the item plays immediately alongside the queue. With queue true it
        /// follows the same cue-halting and resume steps as Speak before being queued.
        /// </summary>
        private bool PlayOrQueueSoundItem(SoundItem item, bool queue)
        {
            if (queue)
            {
                // Clear any lingering audio cues when we're queueing something new
                if (IsPlayingAudioCue())
                {
                    Halt();
                }

                // Resume playback if paused
                if (IsPaused())
                {
                    Resume();
                }

                Enqueue(item);
            }
            else
            {
                // Unqueued item: plays concurrently, completion kept separate from the queue lifecycle
                _unqueuedSounds.Add(item);
                item.SetCallback(UnqueuedItemComplete);
                item.PlayNow();
            }
            return true;
        }

        /// <summary>
        /// Any completion prunes every finished unqueued item, not only the one that just ended.
        /// </summary>
        private void UnqueuedItemComplete()
        {
            _unqueuedSounds.RemoveAll(item => item.IsItemCompleted);
        }

        private void Enqueue(SoundItem item)
        {
            // The completion callback is attached before the consumer can see the item, so the
            // item can wake the consumer when it finishes.
            item.SetCallback(OnItemCompleted);
            // The queue is only accessed under _playbackLock.
            using (_playbackLock.EnterScope())
            {
                _soundQueue.Add(item);
            }
            // Wake the consumer thread
            _consumerSignal.Set();
        }

        // Called when a queued item completes
        private void OnItemCompleted()
        {
            _consumerSignal.Set();
        }

        /// <summary>
        /// Dedicated background thread. Waits for a signal, then dequeues the next item if the
        /// queue is idle and plays it.
        /// </summary>
        private void QueueConsumerLoop()
        {
            while (true)
            {
                // Several Set calls before this wait collapse into one wake-up. That is enough,
                // because TryPlayNext starts at most one item and that item signals again when it
                // completes.
                _consumerSignal.WaitOne();
                TryPlayNext();
            }
        }

        /// <summary>
        /// Checks three guards under the lock: being suspended, an unfinished current item or an
        /// empty queue each return without touching the queue.
        /// </summary>
        private void TryPlayNext()
        {
            SoundItem itemToPlay;
            using (_playbackLock.EnterScope())
            {
                if (_isSuspended)
                {
                    return;
                }

                // Wait for the current item (if any) to finish before starting the next
                if (_currentItem != null && !_currentItem.IsItemCompleted)
                {
                    return;
                }

                if (_soundQueue.Count == 0)
                {
                    return;
                }

                // Takes the item from the front, which keeps FIFO order.
                itemToPlay = _soundQueue[0];
                _soundQueue.RemoveAt(0);
                _currentItem = itemToPlay;
            }

            // Playback starts outside the lock.
            itemToPlay.PlayNow();
        }
    }

    /// <summary>
    /// Parses speech-text markup into a <see cref="MyPromptBuilder"/>.
    /// </summary>
    internal static class SpeechTextParser
    {
        /// <summary>
        /// Parses the input text and its markup tags into a single <see cref="MyPromptBuilder"/>.
        /// </summary>
        internal static MyPromptBuilder SplitTextForSpeech(
            ProjectSys.MpsMediaCacheManager mngr,
            string text,
            bool addBookmarks,
            bool expandSlots)
        {
            // Newlines in the markup are spoken as spaces.
            text = text.Replace("\n", " ");
            MyPromptBuilder pb = new MyPromptBuilder();
            // Bookmark numbering runs on across chunks, so each highlight index names one word.
            int mark = 0;
            // Alternates between consuming the plain text up to the next tag and parsing that one
            // tag. The loop ends once text becomes null, and the null check keeps ParseOne from
            // running on exhausted input.
            do
            {
                string processedText = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.AnyTag, true, ref text);
                if (processedText?.Length > 0)
                {
                    AddPlainTextToSpeech(pb, processedText, addBookmarks, ref mark);
                }

                if (text != null)
                {
                    TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
                    switch (tag.TagType)
                    {
                        // Sound, SoundText and Utf16Text tags each get one bookmark before their
                        // content, so each counts as a single highlight position.
                        case TextMarkupTagType.Sound:
                            if (addBookmarks)
                            {
                                mark = AppendBookmark(pb, mark);
                            }

                            string fileName = tag.StringValue;
                            if (mngr != null)
                            {
                                fileName = mngr.GetEmbeddedFileName(fileName);
                            }

                            pb.AppendSound(fileName);
                            break;

                        case TextMarkupTagType.SoundText:
                            if (addBookmarks)
                            {
                                mark = AppendBookmark(pb, mark);
                            }

                            // The tag's text is added without per-word bookmarks, so the whole
                            // SoundText content shares the single bookmark above.
                            AddPlainTextToSpeech(pb, tag.StringValue, false, ref mark);
                            break;

                        case TextMarkupTagType.Utf16Text:
                            if (addBookmarks)
                            {
                                mark = AppendBookmark(pb, mark);
                            }

                            pb.AppendText(tag.StringValue);
                            break;

                        // Silence and style tags add prompt items without bookmarks. The delta
                        // tags put the direction in the item type and pass 0 as the value.
                        case TextMarkupTagType.Silence:
                            pb.AppendSilence(tag.IntValue);
                            break;

                        case TextMarkupTagType.Style:
                            pb.AppendSpeechStyle(MyPromptItemType.Emphasis, tag.StringValue);
                            break;

                        case TextMarkupTagType.Speed:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechRate, tag.IntValue);
                            break;

                        case TextMarkupTagType.Volume:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechVolume, tag.IntValue);
                            break;

                        case TextMarkupTagType.Pitch:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechPitch, tag.IntValue);
                            break;

                        case TextMarkupTagType.SpeechPitchDelta:
                            pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.SpeechPitchDeltaUp : MyPromptItemType.SpeechPitchDeltaDown, 0);
                            break;

                        case TextMarkupTagType.SpeechRateDelta:
                            pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.SpeechRateDeltaUp : MyPromptItemType.SpeechRateDeltaDown, 0);
                            break;

                        case TextMarkupTagType.Context:
                            pb.AppendSpeechContext(tag.MPIContextValue);
                            break;

                        case TextMarkupTagType.SpeechFilestr:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechFilestr, 0);
                            break;

                        case TextMarkupTagType.SpeechText:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechText, 0);
                            break;

                        case TextMarkupTagType.SpeechSource:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechSource, 0);
                            break;

                        case TextMarkupTagType.SpeechMarkType:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechMarkType, 0);
                            break;

                        case TextMarkupTagType.EndSpeed:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechRateReset, 0);
                            break;

                        case TextMarkupTagType.SpeechEffect:
                            pb.AppendSpeechEffect(tag.StringValue);
                            break;
                    }
                }
            }
            while (text != null);

            return pb;
        }

        /// <summary>
        /// Groups the text into runs. Each run starts at the first character of a word and also
        /// carries the non-word characters that follow, with a bookmark before each run when
        /// requested. Example: "hi, you" with markIdx 0 appends highlight#0, "hi, ", highlight#1
        /// and "you", and leaves markIdx at 2. Leading non-word characters form a run with no
        /// bookmark.
        /// </summary>
        private static void AddPlainTextToSpeech(MyPromptBuilder pb, string text, bool addBookmarks, ref int markIdx)
        {
            // We want to pass words but not character groups to the emphasis function.
            bool inWord = false;
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (LWDataManager.IsWordCharacter(text[i]))
                {
                    if (inWord)
                    {
                        buf.Append(text[i]);
                    }
                    else
                    {
                        if (buf.Length > 0)
                        {
                            pb.AppendText(buf.ToString());
                            buf.Clear();
                        }

                        if (addBookmarks)
                        {
                            markIdx = AppendBookmark(pb, markIdx);
                        }

                        buf.Append(text[i]);
                        inWord = true;
                    }
                }
                else
                {
                    inWord = false;
                    buf.Append(text[i]);
                }
            }

            if (buf.Length > 0)
            {
                pb.AppendText(buf.ToString());
            }
        }

        /// <summary>
        /// Returns the next index, so the caller's counter goes up by one for each bookmark.
        /// </summary>
        private static int AppendBookmark(MyPromptBuilder pb, int idx)
        {
            pb.AppendBookmark("highlight#" + idx);
            return idx + 1;
        }
    }
}
