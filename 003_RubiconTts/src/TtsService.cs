using System.Linq;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.TTS;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using SpeechDelegate = PelteMex.Rubicon.TTS.SpeechDelegate;
using ReadTextEvent = PelteMex.Rubicon.TTS.ReadTextEvent;
using ReadTextTrigger = PelteMex.Rubicon.TTS.ReadTextTrigger;

namespace Rubicon.Tts
{
    /// <summary>
    /// Base speech service that keeps a cached voice list, a selected voice for text and for audio
    /// cues, and an optional preview voice, and gates engines in the licensed set behind
    /// AllowLicensedVoices.
    /// </summary>
    public abstract class TtsService : ITextToSpeechService
    {
        /// <summary>
        /// Engines whose Uid appears here are treated as licensed; the match ignores case, so upper
        /// or lower case GUIDs both qualify.
        /// </summary>
        private static readonly HashSet<string> LicensedEngineUidSet = new HashSet<string>(
            new[] { "C4BB4E8D-2065-4AA5-9D6C-0215F186663E", "2B5DF768-0BE9-4A08-8928-9AC4DF710C08" },
            StringComparer.OrdinalIgnoreCase);

        protected ILogger _logger;
        protected ITtsMngr _ttsMngr;
        protected List<TtsEngineInfo> _licensedEngineInfos;
        protected List<RubiconVoiceInfo> _voiceListCache;
        /// <summary>
        /// Guards _voiceListCache with a single slot; it is taken asynchronously when the cache is
        /// refilled and synchronously when the cache is read.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock;

        protected RubiconVoiceInfo _textToSpeechVoiceInfo;
        protected RubiconVoiceInfo _audioCueVoiceInfo;
        private ITtsVoice _previewVoice;
        protected ITtsVoice _textToSpeechVoice;
        protected ITtsVoice _audioCueVoice;

        private int _externalAudioCueRate;
        private int _externalAudioCueVolume;

        private int _externalTextToSpeechRate;
        private int _externalTextToSpeechVolume;

        private bool _allowLicensedVoices;

        private bool _isSuspended;

        /// <summary>
        /// ctor
        /// </summary>
        protected TtsService(ILogger logger)
        {
            _logger = logger;
            _licensedEngineInfos = new List<TtsEngineInfo>();
            _voiceListCache = new List<RubiconVoiceInfo>();
            _asyncLock = new SemaphoreSlim(1, 1);

            // volume set to max initially and allow licensed voices set to false.
            _externalAudioCueVolume = 100;
            // Rates start at zero, the middle of the -10..10 range, because int fields default to
            // zero.
            _externalTextToSpeechVolume = 100;
        }

        /// <summary>
        /// Initialize the TTS Service
        /// </summary>
        public Task InitializeTtsService()
        {
            // Runs on a worker thread so the synchronous waits inside GetVoiceListCache do not
            // block the caller.
            return Task.Run(async () =>
            {
                // Assign early so that we have something if no voices are found
                _textToSpeechVoiceInfo = _audioCueVoiceInfo = null;

                // The cache has to be filled before InternalDefaultVoice is read, or no default
                // voice is found.
                await UpdateVoiceListCacheAsync();

                if (GetVoiceListCache().Count > 0)
                {
                    // This default is chosen before the licensed engines are recorded, so no
                    // engine is filtered out yet and a licensed voice can be picked here.
                    _textToSpeechVoiceInfo = _audioCueVoiceInfo = InternalDefaultVoice;
                }

                _textToSpeechVoice = _audioCueVoice = null;

                // AddRange appends, so a second call records each licensed engine twice.
                _licensedEngineInfos.AddRange(
                    _ttsMngr.GetEngines().Where(engine => LicensedEngineUidSet.Contains(engine.Uid)));
            }
        );
        }

        /// <summary>
        /// If the best match for a voice does not exist in the vox directory, then
        /// it is better to use a voice of the same language, rather than resort to the en-US because:
        /// First, it is more likely that it exists, and second, if there needed to be a download,
        /// then it would be more likely to be the right language as the language is accurate, and in some
        /// cases the best-choice match is the lowest of the installed voices. The issue is that we cannot control any Voice Selection dialog -
        /// we just use the voice associated with the resource.
        /// </summary>
        public string SpeakingLanguage {get;set;}

        /// <summary>
        /// Default voice
        /// </summary>
        public RubiconVoiceInfo DefaultVoice => InternalDefaultVoice;

        /// <summary>
        /// Picks the first voice that may be spoken, trying SpeakingLanguage first, then en-US,
        /// then any voice; it returns null when the cache is empty or every voice is blocked.
        /// </summary>
        private RubiconVoiceInfo InternalDefaultVoice
        {
            get
            {
                if (GetVoiceListCache().Count > 0)
                {
                    // FirstOrDefault will get the first installed voice of the speaking language.
                    //
                    var bestVoice = SpeakingLanguage != null
                        ? GetVoiceListCache()
                            .Where(voice => CanSpeakLicensedVoice(voice.EngineId) && IsLanguageEquivalent(voice.LanguageCode, SpeakingLanguage))
                            .FirstOrDefault()
                        : null;

                    // if there is no support for SpeakingLanguage, Then use first available en-US
                    //
                    bestVoice = bestVoice ?? GetVoiceListCache().Where(voice =>
                            CanSpeakLicensedVoice(voice.EngineId) && IsLanguageEquivalent(voice.LanguageCode, "en-US"))
                        .FirstOrDefault();

                    // We seem to be screwed, so Get the first available. At least someone gets to talk
                    //
                    return bestVoice ?? GetVoiceListCache().Where(voice => CanSpeakLicensedVoice(voice.EngineId))
                            .FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true on an exact match ignoring case, or when the primary subtag of language1
        /// equals language2; for example "zh_TW" matches "zh" but not "zh-CN". The check is
        /// one-way, so language2 is never split.
        /// </summary>
        private static bool IsLanguageEquivalent(string language1, string language2)
        {
            if (language1.Equals(language2, StringComparison.OrdinalIgnoreCase)) return true;

            // Treats underscores like hyphens, so "en_US" and "en-US" split the same way.
            var split = language1.Replace("_", "-").Split('-');

            // Any comparison of zh with zh-* means the voice IS fit to talk
            //
            return split[0].ToLowerInvariant().Equals(language2, StringComparison.OrdinalIgnoreCase);
        }

        private Task UpdateVoiceListCacheAsync()
        {
            return Task.Run(async () =>
            {
                // Gives up after two minutes and leaves the old cache in place, logging a warning
                // instead of throwing.
                if (await _asyncLock.WaitAsync(TimeSpan.FromMinutes(2)))
                {
                    try
                    {
                        // The new voices are fetched before the cache is cleared, so if the fetch
                        // fails the previous list is kept.
                        var voices = await _ttsMngr.GetVoicesAsync(CancellationToken.None);

                        _voiceListCache.Clear();
                        _voiceListCache.AddRange(voices.Select(voice => new RubiconVoiceInfo(voice, _ttsMngr.CanUninstallVoice(voice))));
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "UpdateVoiceListCacheAsync() failed.");
                    }
                    finally
                    {
                        _asyncLock.Release();
                    }
                }
                else
                {
                    _logger.LogWarning("UpdateVoiceListCacheAsync() was unable to acquire lock within timeout.");
                }
            });
        }

        /// <summary>
        /// Returns a copy so callers can enumerate it while the cache is being refilled; this
        /// blocks until any refill running under the lock has finished.
        /// </summary>
        private IReadOnlyCollection<RubiconVoiceInfo> GetVoiceListCache()
        {
            _asyncLock.Wait();
            var result = _voiceListCache.ToList();
            _asyncLock.Release();
            return result;
        }

        public bool AllowLicensedVoices
        {
            // Reports false whenever no licensed engine was found, whatever value was stored.
            get { return _allowLicensedVoices && _licensedEngineInfos.Count > 0; }

            set
            {
                _allowLicensedVoices = value;
            }
        }

        /// <summary>
        /// Audio cue voice
        /// </summary>
        public string AudioCueVoice
        {
            get
            {
                return _audioCueVoiceInfo?.VoiceKey;
            }

            set
            {
                _audioCueVoiceInfo = GetVoiceFromKey(value);
            }
        }

        /// <summary>
        /// Audio cue rate
        /// </summary>
        public int AudioCueRate
        {
            get { return _externalAudioCueRate; }
            set
            {
                // Clamped to -10..10; GetEngineRate maps this range to -1.0..1.0.
                if (value < -10) value = -10;
                if (value > 10) value = 10;
                _externalAudioCueRate = value;
            }
        }

        /// <summary>
        /// Audio cue volume
        /// </summary>
        public int AudioCueVolume
        {
            get { return _externalAudioCueVolume; }
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 100)
                    value = 100;
                _externalAudioCueVolume = value;
            }
        }

        /// <summary>
        /// Text to speech voice
        /// </summary>
        public string TextToSpeechVoice
        {
            get
            {
                return _textToSpeechVoiceInfo?.VoiceKey;
            }
            set
            {
                _textToSpeechVoiceInfo = GetVoiceFromKey(value);
            }
        }

        /// <summary>
        /// Text to speech rate
        /// </summary>
        public int TextToSpeechRate
        {
            get { return _externalTextToSpeechRate; }
            set
            {
                if (value < -10)
                    value = -10;
                if (value > 10)
                    value = 10;
                _externalTextToSpeechRate = value;

            }
        }

        /// <summary>
        /// Text to speech volume
        /// </summary>
        public int TextToSpeechVolume
        {
            get { return _externalTextToSpeechVolume; }
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 100)
                    value = 100;
                _externalTextToSpeechVolume = value;
            }
        }

        /// <summary>
        /// Halts speech, then disposes every voice wrapper; Speak and SpeakAudioCue still create a
        /// voice afterwards but only report Start and End until ResumeService is called.
        /// </summary>
        public void SuspendService()
        {
            _isSuspended = true;
            Halt();
            HaltPreview();

            _audioCueVoice?.Dispose();
            _audioCueVoice = null;

            _textToSpeechVoice?.Dispose();
            _textToSpeechVoice = null;

            _previewVoice?.Dispose();
            _previewVoice = null;
        }

        public void ResumeService()
        {
            _isSuspended = false;
        }
        /// <summary>
        /// Speak audio cue text
        /// </summary>
        public void SpeakAudioCue(string text, SpeechDelegate speechDelegate)
        {
            // Falls back to the default voice when no cue voice is chosen or its engine is blocked
            // by licensing.
            var voiceInfo = _audioCueVoiceInfo?.InternalVoiceInfo != null && CanSpeakLicensedVoice(_audioCueVoiceInfo.EngineId)
                ? _audioCueVoiceInfo?.InternalVoiceInfo
                : InternalDefaultVoice?.InternalVoiceInfo;
            if (voiceInfo != null)
            {
                // A new engine voice is created only when the wanted voice differs from the
                // current one; the voice it replaces is not disposed here.
                if (_audioCueVoice == null || !voiceInfo.IsEquivalent(_audioCueVoice.Info))
                {
                    _audioCueVoice = _ttsMngr.FactoryVoice(voiceInfo);
                }
            }

            // Even when nothing is spoken, the delegate still gets Start then End, so callers
            // waiting for End are not left hanging.
            if (_audioCueVoice == null || IsTextOnlyPeriod(text) || _isSuspended)
            {
                DispatchStartEnd(speechDelegate, text);
                return;
            }

            _audioCueVoice.Rate = GetEngineRate(AudioCueRate);
            // The engine always gets full volume (100 maps to 1.0); AudioCueVolume is stored but
            // never applied here.
            _audioCueVoice.Volume = GetEngineVolume(100); // does not allow to set the volume.
            try
            {
                _audioCueVoice.Speak(new SpeakableText(text, "en-us", null), string.Empty, OnSpeechCallback,
                    speechDelegate);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "[TTS Error] SpeakAudioCue() failed. Voice {VoiceName}, Engine {EngineUid}",
                    _audioCueVoice?.Info?.DisplayName ?? "[null]",
                    _audioCueVoice?.Info?.EngineUid ?? "[null]");
            }
        }

        /// <summary>
        /// Speak text (via text-to-speech)
        /// </summary>
        public void Speak(string text, SpeechDelegate speechDelegate)
        {
            var voiceInfo = _textToSpeechVoiceInfo?.InternalVoiceInfo != null && CanSpeakLicensedVoice(_textToSpeechVoiceInfo.EngineId)
                    ? _textToSpeechVoiceInfo?.InternalVoiceInfo
                    : InternalDefaultVoice?.InternalVoiceInfo;
            if (voiceInfo != null)
            {
                if (_textToSpeechVoice == null || !voiceInfo.IsEquivalent(_textToSpeechVoice.Info))
                {
                    _textToSpeechVoice = _ttsMngr.FactoryVoice(voiceInfo);
                }
            }

            if (_textToSpeechVoice == null || IsTextOnlyPeriod(text) || _isSuspended)
            {
                DispatchStartEnd(speechDelegate, text);
                return;
            }

            try
            {
                _textToSpeechVoice.Rate = GetEngineRate(TextToSpeechRate);
                // The engine always gets full volume; TextToSpeechVolume is stored but never
                // applied here.
                _textToSpeechVoice.Volume = GetEngineVolume(100); // does not allow to set the volume.
                _textToSpeechVoice.Speak(new SpeakableText(text, "en-us", null), string.Empty, OnSpeechCallback, speechDelegate);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "[TTS Error] Speak() failed. Voice {VoiceName}, Engine {EngineUid}",
                    _textToSpeechVoice?.Info?.DisplayName ?? "[null]",
                    _textToSpeechVoice?.Info?.EngineUid ?? "[null]");
            }
        }

        public void Halt()
        {
            HaltVoice(_textToSpeechVoice, "text-to-speech voice");
            HaltVoice(_audioCueVoice, "audio-cue voice");
        }

        /// <summary>
        /// A failure to halt is logged and swallowed so that the remaining voices still get halted.
        /// </summary>
        private void HaltVoice(ITtsVoice voice, string which)
        {
            if (voice == null) return;
            try
            {
                voice.Halt();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "[TTS Error] Halt() failed for {Which}. Voice {VoiceName}, Engine {EngineUid}",
                    which,
                    voice.Info?.DisplayName ?? "[null]",
                    voice.Info?.EngineUid ?? "[null]");
            }
        }
        /// <summary>
        /// Pause text-to-speech
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Resume text-to-speech
        /// </summary>
        public void Resume()
        {
        }

        /// <summary>
        /// Speak given text (via text-to-speech) with given voice, rate and volume
        /// Speak with parameters not tied to any settings keys
        /// </summary>
        public bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume)
        {
            HaltPreview();

            // An unknown or null key falls back to the default voice.
            var voice = GetVoiceFromKey(voiceKey) ?? InternalDefaultVoice;
            if (voice == null) return false; // false == no voice to speak it.

            // Haul out any existing preview once the new one is speaking
            //
            var previousVoice = _previewVoice;
            _previewVoice = _ttsMngr.FactoryVoice(voice.InternalVoiceInfo);
            _previewVoice.Rate = GetEngineRate(rate);
            _previewVoice.Volume = GetEngineVolume(volume);

            _previewVoice.Speak(new SpeakableText(speakingText, "en-us", null), string.Empty, null, null);
            previousVoice?.Dispose();
            return true;
        }

        /// <summary>
        /// Halt the World!
        /// </summary>
        public void HaltPreview()
        {
            HaltVoice(_previewVoice, "preview voice");
        }

        /// <summary>
        /// Get voice from a Voice Key
        /// </summary>
        /// <param name="voiceKey"></param>
        /// <returns></returns>
        public virtual RubiconVoiceInfo GetVoiceFromKey(string voiceKey)
        {
            return GetVoiceListCache().Where(v => v.VoiceKey.Equals(voiceKey, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Gets installed TTS voices.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<RubiconVoiceInfo> GetVoiceList()
        {
            return GetVoiceListCache().Where(voice => CanSpeakLicensedVoice(voice.EngineId)).ToList();
        }

        /// <summary>
        /// If the voice is installed, get a voiceInfo from the cache
        /// If a voice can be installed from a license file, associated with the installVoice -
        /// Download to the given folder from internet or locally from zip directory.
        /// </summary>
        public async Task<RubiconVoiceInfo> InstallVoice(RubiconVoiceInfo installVoice,
            string voiceDataLocation, TtsOperationProgressCallback progressCallback)
        {
            try
            {
                if (!CanInstallVoice())
                {
                    // if the license is not read correctly from the pad (due to issues with licenses expiring or not being found)...
                    throw new InvalidOperationException("Cannot install voice.");
                }

                var internalVoice = await _ttsMngr.InstallVoiceAsync(installVoice.EngineId, voiceDataLocation,
                    new BritezaZipFileService(),
                    new TtsOperationProgressCallbackHandler(installVoice, progressCallback),
                    CancellationToken.None);

                // if this is thrown, we are effed.
                var voiceInfo = internalVoice ?? throw new InvalidOperationException("InstallVoiceAsync returned null.");

                await UpdateVoiceListCacheAsync();

                var returnVoice = new RubiconVoiceInfo(voiceInfo, _ttsMngr.CanUninstallVoice(voiceInfo));
                progressCallback?.Invoke(new TtsOperationProgress()
                {
                    Progress = 1,
                    Complete = true,
                    Error = false,
                    VoiceInfo = returnVoice
                });

                return returnVoice;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "InstallVoice() failed for voice {VoiceKey} from location {VoiceDataLocation}",
                    installVoice?.VoiceKey ?? "[null]", voiceDataLocation);
                progressCallback?.Invoke(new TtsOperationProgress()
                {
                    Progress = 1,
                    Complete = true,
                    Error = true,
                    VoiceInfo = null
                });

                return null;
            }
        }

        /// <summary>
        /// Remove voice. Returns true if the voice is not installed.
        /// </summary>

        public async Task<bool> RemoveVoice(string voiceKey)
        {
            // An unknown key counts as already removed, so true is returned without calling the
            // engine.
            var voiceInfo = GetVoiceFromKey(voiceKey);
            if (voiceInfo != null)
            {
                // Always release wrappers before the engine uninstalls their underlying voice,
                // preventing calls on stale/invalid voice handles.
                //
                if (_textToSpeechVoice != null && voiceInfo.IsEquivalent(_textToSpeechVoice.Info))
                {
                    _textToSpeechVoice.Dispose();
                    _textToSpeechVoice = null;
                }

                if (_audioCueVoice != null && voiceInfo.IsEquivalent(_audioCueVoice.Info))
                {
                    _audioCueVoice.Dispose();
                    _audioCueVoice = null;
                }

                if (_previewVoice != null && voiceInfo.IsEquivalent(_previewVoice.Info))
                {
                    _previewVoice.Dispose();
                    _previewVoice = null;
                }

                // Wrappers for this voice were disposed above; Speak and SpeakAudioCue create new
                // ones on their next call.
                var ret = await _ttsMngr.UninstallVoiceAsync(voiceInfo.InternalVoiceInfo);

                await UpdateVoiceListCacheAsync();
                return ret;
            }


            return true;
        }

        /// <summary>
        /// Determine whether or not a voice can currently be installed
        /// </summary>
        /// <returns>Boolean</returns>
        public bool CanInstallVoice()
        {
            if (_licensedEngineInfos.Count == 0) return false;
            // Engine ids are compared in upper case on both sides, because the licensed set
            // ignores case.
            var licensedEngineUids = _licensedEngineInfos.Select(e => e.Uid.ToUpper());

            // can currently install another voice
            var count = GetVoiceListCache().Where(v => licensedEngineUids.Contains(v.EngineId.ToUpper())).Count();
            // At most two voices from licensed engines may be installed; with one installed (count
            // 1) another is still allowed, with two it is not.
            return count < 2; // 0 or 1 voice installed
        }

        public IReadOnlyCollection<string> LicensedEngineUids()
        {
            // fine to allocate. called at edit start not ever run time.
            List<string> xList = new List<string>();
            xList.AddRange(_licensedEngineInfos.Select(e => e.Uid.ToUpper()));
            return new ReadOnlyCollection<string>(xList);
        }

        /// <summary>
        /// Gets TTS voices that could be installed for use by TTS.
        /// </summary>
        /// <returns></returns>
        public virtual Task<IReadOnlyCollection<RubiconVoiceInfo>> GetNotInstalledVoices()
        {
            // platforms supported are responsible for this.
            return Task.FromResult((IReadOnlyCollection<RubiconVoiceInfo>)Array.Empty<RubiconVoiceInfo>());
        }

        public virtual void OpenSystemTtsSettings()
        {
            /* no-op */
        }

        public virtual async Task RefreshVoiceList()
        {
            await UpdateVoiceListCacheAsync();
        }

        /// <summary>
        /// Clamps to -10..10 and scales by 10; for example 5 gives 0.5 and -10 gives -1.0.
        /// </summary>
        private static float GetEngineRate(int rate)
        {
            if (rate > 10) rate = 10;
            if (rate < -10) rate = -10;
            // Negative rate / 10  --> rate slows down
            // Positive rate / 10  --> rate speeds up
            return (float)rate / 10;

        }

        /// <summary>
        /// Clamps to 0..100 and scales to 0..1; for example 50 gives 0.5.
        /// </summary>
        private static float GetEngineVolume(int volume)
        {
            if (volume > 100) volume = 100;
            if (volume < 0) volume = 0;
            return (float)volume / 100;
        }

        /// <summary>
        /// Blocks only voices from licensed engines, and only while licensed voices are not
        /// allowed.
        /// </summary>
        private bool CanSpeakLicensedVoice(string voiceEngineId)
        {
            if (AllowLicensedVoices || _licensedEngineInfos.Count == 0) return true;

            foreach (var engineInfo in _licensedEngineInfos)
            {
                if (engineInfo.Uid.Equals(voiceEngineId, StringComparison.OrdinalIgnoreCase)) return false;
            }

            return true;
        }

        /// <summary>
        /// Delivers a speech event to the caller
        /// </summary>
        protected virtual void DispatchSpeechEvent(Action deliver)
        {
            // platform layer overrides this to thread-hop onto a main thread.
            deliver();
        }

        /// <summary>
        /// Sends a Start and an End through the same dispatch path used for real engine events.
        /// </summary>
        private void DispatchStartEnd(SpeechDelegate speechDelegate, string text)
        {
            DispatchSpeechEvent(() =>
            {
                speechDelegate(text, ReadTextEvent.Start, null);
                speechDelegate(text, ReadTextEvent.End, null);
            });
        }

        private void OnSpeechCallback(ISpeakable speakable, Briteza.Tts.ReadTextEvent readTextEvent, object tag)
        {
            // The tag carries the caller's delegate from Speak; previews pass null, so they raise
            // no events.
            var speechDelegate = tag as SpeechDelegate;
            if (speechDelegate != null)
            {
                var text = speakable?.Text;
                var rubiconEvent = BritezaTtsToRubicon(readTextEvent);
                DispatchSpeechEvent(() => speechDelegate(text, rubiconEvent, null));
            }
        }

        /// <summary>
        /// Maps the engine trigger to the matching trigger in this namespace; any trigger not
        /// listed becomes Unknown, while the offset and length are copied unchanged.
        /// </summary>
        private static ReadTextEvent BritezaTtsToRubicon(Briteza.Tts.ReadTextEvent readTextEvent)
        {
            var rubiconTrigger = ReadTextTrigger.Unknown;
            switch (readTextEvent.Trigger)
            {
                case Briteza.Tts.ReadTextTrigger.Boundary:
                    rubiconTrigger = ReadTextTrigger.Boundary;
                    break;
                case Briteza.Tts.ReadTextTrigger.End:
                    rubiconTrigger = ReadTextTrigger.End;
                    break;
                case Briteza.Tts.ReadTextTrigger.Progress:
                    rubiconTrigger = ReadTextTrigger.Progress;
                    break;
                case Briteza.Tts.ReadTextTrigger.Start:
                    rubiconTrigger = ReadTextTrigger.Start;
                    break;
            }
            return new ReadTextEvent(rubiconTrigger, null, readTextEvent.TextOffset, readTextEvent.TextLength);
        }

        /// <summary>
        /// Returns true if the text to speak is a single period sign ('.')
        /// This is a workaround because GRC does not work well with a single period and just hangs the process
        /// </summary>
        private static bool IsTextOnlyPeriod(string text)
        {
            // Surrounding whitespace is ignored, so " . " counts as a lone period; null text
            // returns false.
            return text?.Trim() == ".";
        }
    }
}
