/*
 * Wraps a native text-to-speech library behind the app's engine and voice interfaces: the engine
 * class lists voices, installs voice packages from zip files and deletes the files of installed
 * voices, while a nested voice class speaks text. Voice listing opens a short-lived native
 * instance over the configured data paths and walks languages, voices and speech databases with
 * count-then-fill native calls. Each voice object owns its own native instance and voice handle.
 * Text goes to a background synthesis thread, the native output callback pushes PCM chunks into a
 * queue that an audio streamer pulls from, and word markers become timeline markers on that
 * streamer. Start, word and end events reach the caller's delegate in queue order on a second
 * background thread, whose idle state is what IsSpeaking, Halt and the next Speak wait on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// Implements the TTS engine interface for the Nuance TTS engine.
    /// </summary>
    public abstract class NuanceEngine : INuanceEngine
    {
        #region Static / Implementation

        /// <summary>
        /// Result code: operation successful
        /// </summary>
        private static readonly NUAN_ERROR NUAN_OK = 0x00000000;

        #endregion

        #region Fields

        /// <summary>
        /// Not checked for null by the constructor; its only use, the voice's Log helper, calls it
        /// through a null-conditional.
        /// </summary>
        private readonly ITtsLogger _logger;
        private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
        private readonly INativeMethods _nativeMethods;

        /// <summary>
        /// Roots whose voices cannot be removed. Voice listing and each voice's native instance
        /// search them first, and CanUninstallVoice treats any voice file whose path contains one
        /// of these strings as read-only.
        /// </summary>
        private readonly string[] _readonlyDataPaths;
        /// <summary>
        /// The single writable root, or null. Zip installs extract here, install returns null when
        /// it is null or empty, and uninstall passes it along when removing emptied directories.
        /// </summary>
        private readonly string _installDataPath;
        /// <summary>
        /// Single-slot gate that both install and uninstall pass their work through via
        /// DoLockedOperation.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock;

        /// <summary>
        /// Created by the first uninstall call. Its token goes to the locked uninstall; Dispose
        /// cancels, releases and clears it, and the next uninstall then makes a fresh one.
        /// </summary>
        private CancellationTokenSource _asyncLockCts;

        #endregion

        #region Properties

        /// <summary>
        /// Built once in the constructor; only Version comes from the native library.
        /// </summary>
        public TtsEngineInfo Info { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the engine and obtains engine properties.
        /// </summary>
        protected NuanceEngine(ITtsLogger logger,
                               ITtsVoicePathProvider voicePathProvider,
                               ITtsAudioStreamerFactory audioStreamerFactory,
                               INativeMethods nativeMethods)
        {
            // The logger is stored as given; the path provider is checked but not stored, because
            // its paths are copied out below.
            _logger = logger;

            if (voicePathProvider == null)
            {
                throw new ArgumentNullException(nameof(voicePathProvider));
            }

            _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException(nameof(nativeMethods));

            // Initial and maximum count of one, so at most one locked operation holds it at a
            // time.
            _asyncLock = new SemaphoreSlim(1, 1);

            VE_PRODUCT_VERSION verInfo = default(VE_PRODUCT_VERSION);
            // Filled by reference; for example major 3, minor 1 and maint 0 give the Version
            // string "3.1.0" below.
            _nativeMethods.GetProductVersion(ref verInfo);

            // Uid must stay equal to the EngineUid written on each listed voice and to the string
            // Factory compares against, or FactoryVoice returns null for this engine's own voices.
            Info = new TtsEngineInfo
            {
                DisplayName  = "Cerence",
                Manufacturer = "Vocalizer",
                Name         = $"Cerence TTS",
                Version      = $"{verInfo.major}.{verInfo.minor}.{verInfo.maint}",
                Uid          = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E"
            };

            // Materialized once so the two queries below do not enumerate the provider twice.
            List<VoicePath> voiceDataPaths = voicePathProvider.GetVoicePaths().ToList();

            // Keeps the provider's order. When no path matches, this is an empty array, so loops
            // over it run zero times rather than failing.
            _readonlyDataPaths = voiceDataPaths.Where(vp => vp.Type == VoicePathType.InstallAndDeviceReadOnly || vp.Type == VoicePathType.ApplicationReadOnly)?.Select(vp => vp.Path)?.ToArray();
            // Only the first InstallReadWrite path is used; any further ones are ignored.
            _installDataPath = voiceDataPaths.FirstOrDefault(vp => vp.Type == VoicePathType.InstallReadWrite)?.Path;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~NuanceEngine()
        {
            // Finalizer path; the disposing flag is not consulted, so both paths do the same work.
            Dispose(false);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose already released everything, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ITtsEngine Implementation

        /// <summary>
        /// Returns the data for all available TTS voices.
        /// </summary>
        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            // Stays empty, and is still returned, when native initialization fails.
            List<TtsVoiceInfo> allVoices = new List<TtsVoiceInfo>();
            NUAN_ERROR rc = NUAN_OK;

            // Nulls and duplicates are dropped. Example: read-only roots "A" and "B" with a null
            // install path give ["A","B"]; with install path "A" the second "A" is removed by
            // Distinct.
            string[] dataPaths = EnumerateDataPaths().Where(p => p != null).Distinct().ToArray();

            // Each listing builds its own native instance, separate from any voice's instance,
            // with no log callback, and releases it at the end.
            IntPtr instance = _nativeMethods.Initialize(dataPaths, dataPaths.Length, null, ref rc);

            if (rc != NUAN_OK)
            {
                // Initialization failed, so there is no instance to release.
                return Task.FromResult((IReadOnlyList<TtsVoiceInfo>)allVoices);
            }

            // Determine how many languages are supported.
            ushort languageCount = 0;
            VE_LANGUAGE[] languages = null;

            // Count query: a zero buffer pointer asks only for the count. The second call below
            // fills a buffer sized count times the struct size, e.g. 3 languages need 3 structs.
            rc = _nativeMethods.GetLanguageList(instance, IntPtr.Zero, ref languageCount);

            if (rc == NUAN_OK && languageCount > 0)
            {
                IntPtr langPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_LANGUAGE)) * languageCount);

                // The count is passed by reference again and may be updated by the fill call.
                rc = _nativeMethods.GetLanguageList(instance, langPtr, ref languageCount);
                // Read from langPtr before the buffer is freed on the next line.
                languages = MarshalHelper.PtrToStructures<VE_LANGUAGE>(langPtr, languageCount);

                Marshal.FreeHGlobal(langPtr);
            }

            // rc here is the result of the fill call; any failure skips straight to Uninitialize
            // and returns an empty list.
            if (rc == NUAN_OK && languages != null && languages.Length > 0)
            {
                // For each language, determine what voices exist for that language.
                // There can be more than one voice per language.
                foreach (VE_LANGUAGE lang in languages)
                {
                    ushort voiceCount = 0;
                    VE_VOICEINFO[] voices = null;

                    // Same count-then-fill pattern, per language, keyed by szLanguage.
                    rc = _nativeMethods.GetVoiceList(instance, lang.szLanguage, IntPtr.Zero, ref voiceCount);

                    if (rc == NUAN_OK && voiceCount > 0)
                    {
                        IntPtr voicePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_VOICEINFO)) * voiceCount);
                        rc = _nativeMethods.GetVoiceList(instance, lang.szLanguage, voicePtr, ref voiceCount);
                        voices = MarshalHelper.PtrToStructures<VE_VOICEINFO>(voicePtr, voiceCount);
                        Marshal.FreeHGlobal(voicePtr);
                    }

                    // A language whose voice query failed or found nothing is skipped, not fatal;
                    // rc is overwritten by the next language's query.
                    if (rc != NUAN_OK || voices == null || voices.Length == 0)
                    {
                        continue;
                    }

                    // For each voice, determine what data is available for the voice.
                    foreach (VE_VOICEINFO vox in voices)
                    {
                        ushort speechDbCount = 0;
                        VE_SPEECHDBINFO[] dbs = null;

                        // Same pattern again, per voice, keyed by both language and voice name.
                        rc = _nativeMethods.GetSpeechDBList(instance, lang.szLanguage, vox.szVoiceName, IntPtr.Zero, ref speechDbCount);

                        if (rc == NUAN_OK && speechDbCount > 0)
                        {
                            IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_SPEECHDBINFO)) * speechDbCount);
                            rc = _nativeMethods.GetSpeechDBList(instance, lang.szLanguage, vox.szVoiceName, dataPtr, ref speechDbCount);
                            dbs = MarshalHelper.PtrToStructures<VE_SPEECHDBINFO>(dataPtr, speechDbCount);
                            Marshal.FreeHGlobal(dataPtr);
                        }

                        // Voices with no speech database, or whose query failed, are left out of
                        // the result.
                        if (rc != NUAN_OK || dbs == null || dbs.Length == 0)
                        {
                            continue;
                        }

                        // 12.2.x voice data:
                        // two files, ending in .dat and .hdr
                        // .dat == actual voice data.  Located in volume "data"
                        // .hdr == used to map voice name to the .dat file.  Located in volume voices\{language_3_digit}\hdr
                        // Normally these two files at least in the same directory, so there is usually a 1:1 relationship between dat:hdr files and the voice.
                        // But the .hdr can contain mappings to .dat files in other locations, and lots of mappings.
                        // So ... we really are not going to worry about multiple .dat files per .hdr files right now.

                        // This may happen with the Mandy English voice -- there may be more than one db per voice.

                        // sort the dbs by operating point. High Quality should be the first;
                        if (dbs.Length > 1)
                        {
                            // The comparer orders High first, Pro next and everything else after,
                            // so dbs[0] below is the highest operating point; a single database
                            // needs no sort.
                            dbs = dbs.OrderBy(db => db, new VoiceOperatingPointComparer()).ToArray();
                        }

                        // Builds two data ids for the native lookup. Example: language "Abc",
                        // voice "Max", operating point "High", version "1.2.3", frequency 22 give
                        // "abc/max/high/1-2-3" and "ve/pipeline/abc/max/22/high/1-2-3".
                        var language = lang.szLanguageTLW.ToLower();
                        var name = vox.szVoiceName.ToLower();
                        var operatingPoint = dbs[0].szVoiceOperatingPoint.ToLower();
                        var version = dbs[0].szVersion.Replace(".", "-");
                        var freq = $"{dbs[0].u16Freq}";
                        var path1 = $"{language}/{name}/{operatingPoint}/{version}";
                        var path2 = $"ve/pipeline/{language}/{name}/{freq}/{operatingPoint}/{version}";

                        // Each id is resolved by the still-open native instance; an id that cannot
                        // be resolved yields null.
                        var data = new
                        {
                            pathToDatFile = GetDataLocation(instance, path1),
                            pathToHdrFile = GetDataLocation(instance, path2),
                        };

                        // Tag holds only the resolved, non-empty paths; CanUninstallVoice,
                        // uninstall and the voice constructor all read it back as string[]. Age,
                        // gender and quality go through the mapping helpers, which give NotSet for
                        // unknown strings, and quality follows the first database after sorting.
                        allVoices.Add(new TtsVoiceInfo
                        {
                            EngineUid = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E",
                            DisplayName = vox.szVoiceName,
                            Language = ToNetLanguage(lang.szLanguageTLW),
                            Age = ToVoiceAge(vox.szVoiceAge),
                            Gender = ToVoiceGender(vox.szVoiceType),
                            Quality = ToVoiceQuality(dbs[0].szVoiceOperatingPoint),
                            Version = vox.szVersion,
                            Tag = new[] { data.pathToDatFile, data.pathToHdrFile }.Where(h => !string.IsNullOrEmpty(h)).ToArray(),
                        });
                    }
                }
            }

            // Released only after all nested queries, including the GetDataLocation calls, which
            // need the instance.
            _nativeMethods.Uninitialize(instance);

            // Local iterator: read-only roots first, then the install root, which may be null and
            // is filtered out by the caller.
            IEnumerable<string> EnumerateDataPaths()
            {
                foreach (string path in _readonlyDataPaths)
                {
                    yield return path;
                }

                yield return _installDataPath;
            }

            string GetDataLocation(IntPtr inst, string id)
            {
                int sizeOfPath = 0;

                // First call with a null buffer only reports the required length in sizeOfPath;
                // the second fills a builder of that capacity. A failed size query yields null,
                // which is then dropped from Tag.
                if (_nativeMethods.GetDataLocation(inst, id, null, ref sizeOfPath) == NUAN_OK)
                {
                    StringBuilder sb = new StringBuilder(sizeOfPath);

                    _nativeMethods.GetDataLocation(inst, id, sb, ref sizeOfPath);

                    return sb.ToString();
                }

                return null;
            }

            // All work above runs synchronously, so the returned task is already complete.
            return Task.FromResult((IReadOnlyList<TtsVoiceInfo>)allVoices);
        }

        /// <summary>
        /// Creates an ITtsVoice facade object for a TTS voice using the given voice information.
        /// </summary>
        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            // Returns null instead of a voice when the info carries another engine's EngineUid.
            return NuanceVoice.Factory(this, info, _audioStreamerFactory);
        }

        /// <summary>
        /// Install a voice into this installation.
        /// </summary>
        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation,
                                                    ITtsZipFileService zipFileService,
                                                    ITtsOperationProgressCallback<bool> progressCallback,
                                                    CancellationToken cancellationToken)
        {
            // The caller's token is handed to DoLockedOperation together with the locked install.
            return _asyncLock.DoLockedOperation(ct => InstallVoiceAsyncLocked(voiceDataLocation, zipFileService, progressCallback, ct), cancellationToken);
        }

        /// <summary>
        /// Determines whether the voice is a voice that can be uninstalled.
        /// </summary>
        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            // Tag is written by GetVoicesAsync; a null Tag or one of any other type gives null
            // here and so false below.
            var filePaths = voiceInfo.Tag as string[];

            if (filePaths == null || filePaths.Length == 0)
            {
                return false;
            }

            foreach (var p in filePaths)
            {
                foreach(string readOnlyPath in _readonlyDataPaths){
                    // Plain substring test. Example: read-only root "C:\ro" makes "C:\ro\v\a.dat"
                    // read-only, and also "C:\ro2\a.dat", since that path contains the same text.
                    if(p.Contains(readOnlyPath)){
                        return false;
                    }
                }
                
            }
            
            // Reached only when every tagged path lies outside all read-only roots.
            return true;
        }

        /// <summary>
        /// Uninstall a voice from this installation.
        /// </summary>
        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            if(_asyncLockCts == null){
                // Made on first use and again after Dispose has cleared it.
                _asyncLockCts = new CancellationTokenSource();
            }

            // The token comes from the engine's own source, which Dispose cancels; the caller
            // supplies none.
            return _asyncLock.DoLockedOperation(ct => UninstallVoiceAsyncLocked(voiceInfo, ct), _asyncLockCts.Token);
        }

        /// <summary>
        /// Provides platform dependent hints on what to say to play an audio preview of the specified voice.
        /// </summary>
        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            // Null means no platform hint for preview text.
            return null;
        }

        #endregion  

        #region Implementation
        private void Dispose(bool disposing)
        {
            // The only resource this class holds across calls is the uninstall token source;
            // native instances live per listing call and per voice.
            if (_asyncLockCts != null)
            {
                _asyncLockCts.Cancel();
                _asyncLockCts.Dispose();
                _asyncLockCts = null;
            }
        }

        /// <summary>
        /// Attempts to install a new TTS voice.
        /// </summary>
        /// <param name="voiceDataLocation">Location of the voice to be installed.</param>
        /// <param name="zipFileService">Callback service to install the zip file into the</param>
        /// <returns>Task returning the newly installed voice info.</returns>
        private async Task<TtsVoiceInfo> InstallVoiceAsyncLocked(string voiceDataLocation,
                                                    ITtsZipFileService zipFileService,
                                                    ITtsOperationProgressCallback<bool> progressCallback,
                                                    CancellationToken cancellationToken)
        {
            // Without a writable root there is nowhere to extract, so the install yields null.
            if (String.IsNullOrEmpty(_installDataPath))
            {
                return null;
            }

            try
            {
                // Snapshot before extraction; compared with the one taken after it to find the new
                // voice.
                IReadOnlyList<TtsVoiceInfo> preInstallVoices = await GetVoicesAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                ITtsOperationProgressCallback callbackWrapper = null;

                if (progressCallback != null)
                {
                    // Adapts the typed callback to the untyped one the zip service takes;
                    // completion reports success only when not cancelled and no error was given.
                    callbackWrapper = new TtsConcreteProgressOperationCallback(progressCallback.ProgressFrequencyRatio,
                                                                               (received, total) => progressCallback.OnProgressChanged(received, total),
                                                                               (cancelled, err) => progressCallback.OnOperationCompleted(cancelled, err, !cancelled && err == null));
                }

                // Note: this could be a very long operation -- run in a task.
                await Task.Run(() => zipFileService.ExtractZipFile(voiceDataLocation, _installDataPath, cancellationToken, callbackWrapper));
                // These checks throw OperationCanceledException, which the catch below does not
                // match because it only takes the TaskCanceledException subtype, so such
                // cancellations reach the caller's task.
                cancellationToken.ThrowIfCancellationRequested();

                // Find the difference in available voices.
                // There is no windows utility that lets us install a voice per language or name, so we instead
                // find the single difference that was installed from the zip.

                IReadOnlyList<TtsVoiceInfo> postInstallVoices = await GetVoicesAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // Equal counts mean nothing new was found. Example: 5 voices before and 6 after
                // return the one voice in the second list that Except does not find in the first,
                // using the voice info's own equality.
                return (preInstallVoices.Count == postInstallVoices.Count) ? null : postInstallVoices.Except(preInstallVoices).FirstOrDefault();
            }
            catch (TaskCanceledException)
            {
                // A TaskCanceledException from the awaited steps becomes a null result.
                return null;
            }
        }

        /// <summary>
        /// Attempts to uninstall a TTS voice.
        /// </summary>
        /// <param name="voiceInfo">Data associated with the voice to uninstall.</param>
        /// <returns>True of the voice was able to be uninstalled.</returns>
        private Task<bool> UninstallVoiceAsyncLocked(TtsVoiceInfo voiceInfo, CancellationToken cancellationToken)
        {
            // Only attempt to uninstall voices that can be uninstalled.
            if (!CanUninstallVoice(voiceInfo))
            {
                // Read-only or untagged voices return false and nothing is deleted.
                return Task.FromResult(false);
            }

            // Non-null here, since CanUninstallVoice already returned false for a missing or empty
            // Tag.
            var filePaths = voiceInfo.Tag as string[];

            // At 11.6, there were two or more volumes that could contain data for a voice.
            // The registry maintained this list, using the at_VoiceVolumeNames registry value -- see GetDataLocation()
            //      c:\ve_data\1.0\voices\eng\hdr        [eng+ava+low] [011CFFCA-DCBE-4229-8FBF-5D63A688047E]
            //      c:\ve_data_voices_de_g2\1.0\voices\deu\hdr        [deu+...+pro] [11262FC0-38E6-4dd0-9AB0-156932F71A12]
            // At 12.2
            // One of the files is the actual voice data, and the other is the registry to that data.  So
            // to uninstall at 12.2, we should uninstall at least the .dat file (voice data), and preferably also the .hdr file.
            // The .hdr file is located in a non-removable volume, however.

            // One difference between installed and pre-installed voices: installed voices will generally
            // share a volume 've_data'.  The pre-installed (which cannot be removed) use different volumes.

            foreach (var p in filePaths)
            {
                // Stops at the first failed delete; files deleted before it stay deleted and no
                // directory cleanup runs.
                if (!FileSystemHelpers.DeleteFile(p))
                {
                    return Task.FromResult(false);
                }
            }

            // Remove each directory that held one of the files.
            foreach (string dirPath in filePaths.Select(p => Path.GetDirectoryName(p)).Distinct())
            {
                // If directory is empty, remove the directory.  If the voice.dat is in a sub directory, remove it.
                FileSystemHelpers.DeleteEmptyDirectoryTree(dirPath, _installDataPath);
            }

            // True only when every file was deleted.
            return Task.FromResult(true);
        }

        private static string ToNetLanguage(string nuanceLanguage)
        {
            // Uses the shared table instance to map the native three-letter language code.
            return VE_VOICE_LANGUAGE.Instance.ToNetLanguage(nuanceLanguage);
        }

        private static VoiceAge ToVoiceAge(string nuanceAge)
        {
            // Case-insensitive match against the native constants; null, empty or unmatched text
            // gives NotSet.
            if (!String.IsNullOrEmpty(nuanceAge))
            {
                if (nuanceAge.Equals(VE_VOICE_AGE.VE_VOICE_AGE_ADULT, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceAge.Adult;
                }

                if (nuanceAge.Equals(VE_VOICE_AGE.VE_VOICE_AGE_CHILD, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceAge.Child;
                }
            }

            return VoiceAge.NotSet;
        }

        private static VoiceGender ToVoiceGender(string nuanceGender)
        {
            // Same matching rules as the age mapping: case-insensitive, anything unmatched is
            // NotSet.
            if (!String.IsNullOrEmpty(nuanceGender))
            {
                if (nuanceGender.Equals(VE_VOICE_GENDER.VE_VOICE_GENDER_FEMALE, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceGender.Female;
                }

                if (nuanceGender.Equals(VE_VOICE_GENDER.VE_VOICE_GENDER_MALE, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceGender.Male;
                }
            }

            return VoiceGender.NotSet;
        }

        private static VoiceQuality ToVoiceQuality(string nuanceOperatingPoint)
        {
            // High maps to High, Pro to Standard and Compact to Low; any other operating point,
            // including empty, is NotSet.
            if (!String.IsNullOrEmpty(nuanceOperatingPoint))
            {
                if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_HIGH, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceQuality.High;
                }

                if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_PRO, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceQuality.Standard;
                }

                if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_COMPACT, StringComparison.OrdinalIgnoreCase))
                {
                    return VoiceQuality.Low;
                }
            }

            return VoiceQuality.NotSet;
        }
        #endregion

        /// <summary>
        /// Orders speech databases by operating point for the sort in GetVoicesAsync, so the
        /// highest one comes first.
        /// </summary>
        private class VoiceOperatingPointComparer : IComparer<VE_SPEECHDBINFO>
        {
            public int Compare(VE_SPEECHDBINFO x, VE_SPEECHDBINFO y)
            {
                string source = x.szVoiceOperatingPoint;
                string dest = y.szVoiceOperatingPoint;

                // Same point, in any case, sorts as equal.
                if (source.Equals(dest, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                // High sorts before anything that is not High.
                if (source.Equals(OperatingPointHigh, StringComparison.OrdinalIgnoreCase))
                {
                    return -1;
                }

                if (source.Equals(OperatingPointPro, StringComparison.OrdinalIgnoreCase))
                {
                    // Pro sorts after High and before everything else; e.g. Pro against Compact
                    // gives -1 and Pro against High gives 1.
                    return dest.Equals(OperatingPointHigh, StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                }

                // Any other point, Compact or unknown, sorts after High and Pro.
                return 1;
            }

            /// <summary>
            /// Read by Compare above; set from the native constants when the comparer is created.
            /// </summary>
            private readonly string OperatingPointHigh = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_HIGH;
            private readonly string OperatingPointPro = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_PRO;
            private readonly string OperatingPointCompact = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_COMPACT;
        }

        /// <summary>
        /// One synthesized voice: owns a native instance and voice handle, a sample queue, two
        /// background threads and unmanaged output buffers, all released in Dispose.
        /// </summary>
        private class NuanceVoice : ITtsVoice, ITtsAudioFormatProvider, IDisposable, ITtsAudioStreamDelegate
        {
            #region Fields

            /// <summary>
            /// Gives access to the engine's data paths, logger and native methods.
            /// </summary>
            private readonly NuanceEngine _owner;
            private readonly INativeMethods _nativeMethods;
            private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
            /// <summary>
            /// Kept in a field because the native side holds only a pointer to it from
            /// SetOutDevice; the field keeps the delegate from being collected while the voice
            /// lives.
            /// </summary>
            private readonly fnOutNotify _fnOutNotify;
            /// <summary>
            /// Per-voice single-slot gate that Speak and Halt pass their work through.
            /// </summary>
            private readonly SemaphoreSlim _asyncLock;
            /// <summary>
            /// Its token goes to every locked operation; Dispose cancels it first.
            /// </summary>
            private readonly CancellationTokenSource _asyncLockCts;

            /// <summary>
            /// Both handles are created in the constructor and released in Dispose, voice handle
            /// first.
            /// </summary>
            private IntPtr _engineHandle;
            private IntPtr _voiceHandle;

            /// <summary>
            /// Last values accepted by the setters, both starting at zero.
            /// </summary>
            private float _externalRate;
            private float _externalPitch;

            private string _playbackDeviceId;
            private ITtsAudioStreamer _audioStreamer;
            /// <summary>
            /// True only when the current streamer came from the factory; streamers passed in by
            /// the caller are never disposed here.
            /// </summary>
            private bool _audioStreamerOwnership;

            private NuanceSampleData _audioSamples;

            /// <summary>
            /// Unmanaged buffers handed to the engine on each buffer request and read back on each
            /// buffer-done message.
            /// </summary>
            private IntPtr _nuancePcmData;
            private IntPtr _nuanceMrkData;

            private NuanceSynthesisThread _synthesisThread;
            private NuanceCallbackThread _callbackThread;

            #endregion

            #region Constants

            /// <summary>
            /// Setter changes of this size or smaller are ignored: from 0, setting 0.04 makes no
            /// native call, while 0.06 does.
            /// </summary>
            private const float Threshold = 0.05f;

            /// <summary>
            /// Native speech-rate scale: 50 to 400 around 100, giving a low span of 50 and a high
            /// span of 300.
            /// </summary>
            private static readonly int MinRate = 50;
            private static readonly int MaxRate = 400;
            private static readonly int DefaultRate = 100;
            private static readonly int LowRangeRate = DefaultRate - MinRate;
            private static readonly int HighRangeRate = MaxRate - DefaultRate;

            /// <summary>
            /// Native pitch scale: 50 to 200 around 100, giving a low span of 50 and a high span of
            /// 100.
            /// </summary>
            private static readonly int MinPitch = 50;
            private static readonly int MaxPitch = 200;
            private static readonly int DefaultPitch = 100;
            private static readonly int LowRangePitch = DefaultPitch - MinPitch;
            private static readonly int HighRangePitch = MaxPitch - DefaultPitch;

            /// <summary>
            /// Size in bytes of the PCM buffer the engine fills per request.
            /// </summary>
            private static readonly int PcmDataSize = 4096;
            private static readonly int MrkBlockSize = 100;
            /// <summary>
            /// Room for 100 mark structures.
            /// </summary>
            private static readonly int MrkDataSize = MrkBlockSize * Marshal.SizeOf(typeof(VE_MARKINFO));

            #endregion

            #region Static / Factory

            public static NuanceVoice Factory(NuanceEngine owner,
                                        TtsVoiceInfo info,
                                        ITtsAudioStreamerFactory audioStreamerFactory)
            {
                // Exact, case-sensitive match on the engine's uid string.
                if (!info.EngineUid.Equals("C4BB4E8D-2065-4AA5-9D6C-0215F186663E", StringComparison.Ordinal))
                {
                    return null;
                }

                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                return new NuanceVoice(owner, info, audioStreamerFactory);
            }

            #endregion

            #region Constructor

            private NuanceVoice(NuanceEngine owner,
                                TtsVoiceInfo info,
                                ITtsAudioStreamerFactory audioStreamerFactory)
            {
                _owner = owner;
                _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));

                // Uses the owner's native methods, so voice and engine call through the same
                // object.
                _nativeMethods = _owner._nativeMethods;

                // Created before any native call so Dispose can always cancel it, even after a
                // failed construction.
                this._asyncLock = new SemaphoreSlim(1, 1);
                this._asyncLockCts = new CancellationTokenSource();

                Info = info;

                // Stored before SetOutDevice below, which receives this same field.
                _fnOutNotify = OnNuanceOutNotify;

                AudioFormat = new NuanceAudioFormat();

                // Produces no native log callback.
                Func<fnLog> funcLog = () => null;

                NUAN_ERROR ec = NUAN_OK;

                // Search roots for this voice: read-only roots, then the folders of the voice's
                // tagged files, or the install root when it has none.
                IEnumerable<string> GetWorkingDataCandidates()
                {
                    foreach (var path in _owner._readonlyDataPaths)
                    {
                        yield return path;
                    }

                    string[] voiceDataLocations = Info.Tag as string[];

                    if (voiceDataLocations != null && voiceDataLocations.Length > 0)
                    {
                        foreach (string path in voiceDataLocations)
                        {
                            yield return Path.GetDirectoryName(path);
                        }
                    }
                    else
                    {
                        yield return _owner._installDataPath;
                    }
                }

                // Example: Tag ["D:\v\a.dat","D:\v\a.hdr"] adds "D:\v" once after the read-only
                // roots.
                string[] voiceDataPaths = GetWorkingDataCandidates().Where(p => p != null).Distinct().ToArray();

                // Any failure up to selecting the voice throws, so a constructed voice always has
                // a valid instance and voice handle.
                _engineHandle = _nativeMethods.Initialize(voiceDataPaths, voiceDataPaths.Length, funcLog(), ref ec);

                if (ec != NUAN_OK)
                {
                    throw new NuanceTtsException("nuance_Initialize failed", String.Format("{0}", ec), (uint)ec);
                }

                // Opens a voice handle on the instance just created.
                _voiceHandle = owner._nativeMethods.Open(_engineHandle, ref ec);

                if (ec != NUAN_OK)
                {
                    throw new NuanceTtsException("nuance_Open failed", String.Format("{0}", ec), (uint)ec);
                }

                VE_PARAM_STRING strVal = default(VE_PARAM_STRING);
                strVal.eID = VE_PARAMID.VE_PARAM_VOICE;
                // Selects the voice by its display name, which GetVoicesAsync took from the native
                // voice name; failure throws.
                strVal.uValue.szStringValue = Info.DisplayName;
                ec = _nativeMethods.SetParam(_voiceHandle, strVal);

                if (ec != NUAN_OK)
                {
                    throw new NuanceTtsException("nuance_SetParam(VE_PARAM_VOICE, " + Info.DisplayName + ") failed", String.Format("{0}", ec), (uint)ec);
                }

                VE_PARAM_SHORT shtVal = default(VE_PARAM_SHORT);
                shtVal.eID = VE_PARAMID.VE_PARAM_MARKER_MODE;
                // Turns on markers; without them buffer-done messages carry no word marks and
                // callers get only start and end events. Failure is only logged.
                shtVal.uValue.usValue = VE_MARKERMODE.VE_MRK_ON;
                ec = _nativeMethods.SetParam(_voiceHandle, shtVal);

                if (ec != NUAN_OK)
                {
                    Log($"nuance_SetParam(VE_PARAM_MARKER_MODE, VE_MRK_ON) failed -- {ec}({(uint)ec})");
                }

                // Routes all engine output through the callback with no user data; failure is only
                // logged.
                ec = _nativeMethods.SetOutDevice(_voiceHandle, IntPtr.Zero, _fnOutNotify);

                if (ec != NUAN_OK)
                {
                    Log($"nuance_SetOutDevice failed -- {ec}({(uint)ec})");
                }

                // Allocated after all fatal checks; both are freed in Dispose.
                _nuancePcmData = Marshal.AllocHGlobal(PcmDataSize);
                _nuanceMrkData = Marshal.AllocHGlobal(MrkDataSize);

                // The synthesis thread reports texts the engine refused before starting back
                // through OnSynthesisRejected.
                _synthesisThread = new NuanceSynthesisThread(_voiceHandle, _nativeMethods, OnSynthesisRejected);
                _callbackThread = new NuanceCallbackThread();

                // Starts empty and open for adding.
                _audioSamples = new NuanceSampleData();
            }

            /// <summary>
            /// Destructor.
            /// </summary>
            ~NuanceVoice()
            {
                // Finalizer path; does the same work as Dispose.
                Dispose(false);
            }

            #endregion

            #region ITtsVoice Implementation

            public event EventHandler<Exception> SpeechError;

            public TtsVoiceInfo Info { get; }

            public ITtsAudioFormat AudioFormat { get; }

            public float Rate
            {
                get => _externalRate;
                set
                {
                    // Example: rate 0 with value 0.5 converts and sends; 0.53 afterwards is within
                    // the threshold and changes nothing, not even the stored value.
                    if (Math.Abs(_externalRate - value) > Threshold)
                    {
                        _externalRate = value;

                        int nativeRate = DefaultRate;

                        if (_externalRate < 0.0f)
                        {
                            // Negative values scale the low span, positive ones the high span.
                            // Examples: -0.5 gives 100 - 25 = 75, 0.5 gives 100 + 150 = 250, 1
                            // gives 400.
                            nativeRate = DefaultRate - (int)Math.Round(LowRangeRate * Math.Abs(_externalRate));
                        }
                        else if (_externalRate > 0.0f)
                        {
                            nativeRate = DefaultRate + (int)Math.Round(HighRangeRate * _externalRate);
                        }

                        VE_PARAM_SHORT shtVal = default(VE_PARAM_SHORT);
                        shtVal.eID = VE_PARAMID.VE_PARAM_SPEECHRATE;
                        // The result of SetParam is not checked.
                        shtVal.uValue.usValue = (ushort)nativeRate;
                        _nativeMethods.SetParam(_voiceHandle, shtVal);
                    }
                }
            }

            public bool CanConfigurePitch => true;

            public float Pitch
            {
                get => _externalPitch;
                set
                {
                    if (Math.Abs(_externalPitch - value) > Threshold)
                    {
                        _externalPitch = value;

                        int nativePitch = DefaultPitch;

                        if (_externalPitch < 0.0f)
                        {
                            // Same scheme as the rate. Examples: -0.5 gives 75, -1 gives 50, 0.5
                            // gives 150, 1 gives 200.
                            nativePitch = DefaultPitch - (int)Math.Round(LowRangePitch * Math.Abs(_externalPitch));
                        }
                        else if (_externalPitch > 0.0f)
                        {
                            nativePitch = DefaultPitch + (int)Math.Round(HighRangePitch * _externalPitch);
                        }

                        VE_PARAM_SHORT shtVal = default(VE_PARAM_SHORT);
                        shtVal.eID = VE_PARAMID.VE_PARAM_PITCH;
                        shtVal.uValue.usValue = (ushort)nativePitch;
                        _nativeMethods.SetParam(_voiceHandle, shtVal);
                    }
                }
            }

            public bool CanBoost => true;

            public bool Boost { get; set; }

            public float? Volume { get; set; }

            /// <summary>
            /// Busy from the moment Prepare runs until the callback thread has handled the End
            /// event.
            /// </summary>
            public bool IsSpeaking => !_callbackThread.IsIdle;

            /// <summary>
            /// Queues the given text to be spoken on the given playback device and returns immediately.
            /// </summary>
            public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
            {
                // Returns before any speech starts; errors inside the locked work are caught in
                // SpeakAsyncLocked and raised through SpeechError.
                _asyncLock.DoLockedOperation(ct => SpeakAsyncLocked(speakable, playbackDeviceId, null, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
            }

            /// <summary>
            /// Queues the given text to be spoken into the given streamer and returns immediately.
            /// </summary>
            public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
            {
                // The caller's streamer is used as given and is not disposed by this voice.
                _asyncLock.DoLockedOperation(ct => SpeakAsyncLocked(speakable, null, streamer, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
            }

            public bool Halt()
            {
                // The halt is queued behind any pending Speak work; true is returned without
                // waiting for it.
                _asyncLock.DoLockedOperation(ct => HaltAsyncLocked(), _asyncLockCts.Token).FireAndForget(null);
                return true;
            }

            #endregion

            #region IDisposable Implementation

            /// <summary>
            /// Releases all resources used by this object.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases resources.
            /// </summary>
            /// <param name="disposing"></param>
            private void Dispose(bool disposing)
            {
                // Cancelled first so locked Speak or Halt work still waiting gets a cancelled
                // token.
                _asyncLockCts.Cancel();

                // Joined before the buffers are freed: the output callback runs on this thread
                // during ProcessText2Speech and writes into those buffers.
                _synthesisThread?.Dispose();
                _synthesisThread = null;

                // Only factory-made streamers are disposed; the reference is cleared either way.
                if (_audioStreamerOwnership)
                {
                    _audioStreamer?.Dispose();
                }
                _audioStreamer = null;

                // Waits up to one second for a pending End before its worker stops.
                _callbackThread?.Dispose();
                _callbackThread = null;

                if (_nuancePcmData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_nuancePcmData);
                }
                _nuancePcmData = IntPtr.Zero;

                if (_nuanceMrkData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_nuanceMrkData);
                }
                _nuanceMrkData = IntPtr.Zero;

                _audioSamples?.Dispose();
                _audioSamples = null;

                // The voice handle is closed before the instance it was opened on is released.
                if (_voiceHandle != IntPtr.Zero)
                {
                    _nativeMethods.Close(_voiceHandle);
                    _voiceHandle = IntPtr.Zero;
                }

                if (_engineHandle != IntPtr.Zero)
                {
                    _nativeMethods.Uninitialize(_engineHandle);
                    _engineHandle = IntPtr.Zero;
                }
            }

            #endregion

            #region ITtsAudioStreamDelegate Implementation

            TtsAudioStreamStatus ITtsAudioStreamDelegate.TryGetData(out byte[] data)
            {
                data = null;

                // After Dispose the streamer is told the stream was cancelled.
                if (_audioSamples == null)
                {
                    return TtsAudioStreamStatus.Cancelled;
                }

                TtsAudioStreamStatus status = _audioSamples.TryTake(out data, out bool lastFrame);

                if (status != TtsAudioStreamStatus.OK)
                {
                    return status;
                }

                // Trim the trailing zero padding of the last frame.
                if (lastFrame && data != null && data.Length > 1)
                {
                    // Only the last frame is trimmed. Example: [5,0,7,0,0] becomes [5,0,7]; an
                    // all-zero frame has no non-zero byte and is kept whole.
                    int lastIndex = Array.FindLastIndex(data, b => b != 0);

                    if (lastIndex != -1)
                    {
                        Array.Resize(ref data, lastIndex + 1);
                    }
                }

                return TtsAudioStreamStatus.OK;
            }

            void ITtsAudioStreamDelegate.StreamComplete()
            {
                // Queues End, which clears the callback and makes the voice idle once handled.
                _callbackThread.SpeechEnded();
            }

            // The engine's callback fills the sample queue itself; these let a writer feed it too.
            void ITtsAudioStreamDelegate.WriteAudioData(byte[] audioData)
            {
                _audioSamples?.TryAdd(audioData);
            }

            void ITtsAudioStreamDelegate.CompleteWriting()
            {
                _audioSamples?.Finish(processAllSamples: true);
            }

            void ITtsAudioStreamDelegate.WaitForStreamComplete()
            {
                // Blocks the caller until the End event has been handled.
                _callbackThread?.IdleTask.Wait();
            }

            #endregion

            #region Implementation

            private void Log(string message)
            {
                _owner._logger?.Log(message);
            }

            /// <summary>
            /// Handles engine messages.
            /// </summary>
            private NUAN_ERROR OnNuanceOutNotify(IntPtr userData, ref VE_CALLBACKMSG message)
            {
                // Stays OK for every message except a stop, where the user-stop code is returned.
                NUAN_ERROR abort = NUAN_OK;

                VE_MSG ns = message.eMessage;

                if (ns == VE_MSG.VE_MSG_BEGINPROCESS)
                {
                    // Begin: the streamer starts pulling through TryGetData, Start is queued for
                    // the caller, and Began tells the synthesis thread the engine accepted the
                    // text.
                    _audioStreamer.Stream(this);
                    _callbackThread.SpeechBegan();
                    _synthesisThread.Began = true;
                }
                else if (ns == VE_MSG.VE_MSG_ENDPROCESS)
                {
                    // End of processing: no more audio is added, but frames already queued are
                    // still played out.
                    _audioSamples?.Finish(processAllSamples: true);
                }
                else if (ns == VE_MSG.VE_MSG_STOP)
                {
                    // Stop: queued frames are dropped, so TryGetData reports Completed.
                    abort = NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    _audioSamples?.Finish(processAllSamples: false);
                }
                else if (ns == VE_MSG.VE_MSG_OUTBUFREQ)
                {
                    // A disposed or finished queue makes the engine stop instead of producing
                    // audio nobody will read.
                    if (_audioSamples == null)
                    {
                        return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    }

                    if (_audioSamples.IsAddingComplete)
                    {
                        return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    }

                    // The engine passes an output-data struct; the same two buffers are filled in
                    // with their sizes and written back in place.
                    VE_OUTDATA outData = MarshalHelper.PtrToStructure<VE_OUTDATA>(message.pParam);

                    outData.cntPcmBufLen = (UIntPtr)PcmDataSize;
                    outData.pOutPcmBuf = _nuancePcmData;

                    outData.cntMrkListLen = (UIntPtr)MrkDataSize;
                    outData.pMrkList = _nuanceMrkData;

                    Marshal.StructureToPtr(outData, message.pParam, true);
                }
                else if (ns == VE_MSG.VE_MSG_OUTBUFDONE)
                {
                    if (_audioSamples == null)
                    {
                        return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    }

                    if (_audioSamples.IsAddingComplete)
                    {
                        return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    }

                    VE_OUTDATA resData = MarshalHelper.PtrToStructure<VE_OUTDATA>(message.pParam);

                    // Copied into a fresh array because the unmanaged buffer is handed out again
                    // on the next request.
                    if ((uint)resData.cntPcmBufLen != 0u)
                    {
                        byte[] audioData = new byte[(int)resData.cntPcmBufLen];
                        Marshal.Copy(resData.pOutPcmBuf, audioData, 0, (int)resData.cntPcmBufLen);
                        _audioSamples.TryAdd(audioData);
                    }

                    if ((uint)resData.cntMrkListLen != 0u)
                    {
                        VE_MARKINFO[] markInfos = MarshalHelper.PtrToStructures<VE_MARKINFO>(resData.pMrkList, (int)resData.cntMrkListLen);

                        foreach (VE_MARKINFO mark in markInfos)
                        {
                            // Only word marks become events; other mark types are skipped.
                            if (mark.eMrkType == VE_MARKTYPE.VE_MRK_WORD)
                            {
                                // Sample position to time: a position equal to the sample rate is
                                // 1000 ms, half of it 500 ms.
                                TimeSpan ts = TimeSpan.FromMilliseconds(((float)mark.cntDestPos / AudioFormat.SampleRate) * 1000f);
                                // Source positions are byte offsets into the UTF-16 text, so
                                // dividing by the char size gives chars: byte 10 is char 5.
                                var markData = new NuanceMarkData()
                                {
                                    TextOffset = (int)mark.cntSrcPos / sizeof(System.Char),
                                    TextLength = (int)mark.cntSrcTextLen / sizeof(System.Char),
                                };

                                // When playback reaches ts the streamer calls
                                // OnStreamerTimelineNotify with markData.
                                _audioStreamer.AddTimelineMarker(ts, new Action<Object>(OnStreamerTimelineNotify), markData);
                            }
                        }
                    }
                }

                return abort;
            }

            private Task<ITtsAudioStreamer> CreateStreamerAsync(string playbackDeviceId)
            {
                // The factory streamer always uses this voice's fixed audio format.
                return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
            }

            private async Task SpeakAsyncLocked(ISpeakable speakable, string playbackDeviceId, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
            {
                string text = speakable.Text;

                if (String.IsNullOrWhiteSpace(text))
                {
                    // Blank text skips the engine: Start and End go to the delegate directly on
                    // this thread, not through the callback thread.
                    speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);
                    speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);
                    return;
                }

                try
                {
                    // Any current utterance is stopped and awaited, since Prepare below throws
                    // unless the callback thread is idle.
                    if (IsSpeaking)
                    {
                        await HaltAsyncLocked();
                    }

                    await ConfigureAudioStreamer(playbackDeviceId, streamer);

                    _callbackThread.Prepare(speakable, speechDelegate, tag);

                    // Must follow the halt: halting completes the old queue, and buffer messages
                    // reject a completed queue, so a fresh open one is needed.
                    _audioSamples.Clear();

                    // Only queues the text; the lock is released while the engine runs on the
                    // synthesis thread.
                    _synthesisThread.Synthesize(text);
                }
                catch (Exception ex)
                {
                    // Start and End are queued around the error so a prepared utterance still ends
                    // and the voice goes idle; when Prepare did not run there is no callback, and
                    // nothing reaches the delegate.
                    _callbackThread.SpeechBegan();
                    SpeechError?.Invoke(this, ex);
                    _callbackThread.SpeechEnded();
                }
            }

            /// <summary>
            /// Runs on the synthesis thread when the engine refuses the text before BEGINPROCESS.
            /// No streamer was started, so no StreamComplete would bring End; the utterance ends
            /// here as a failure to start does in SpeakAsyncLocked.
            /// </summary>
            private void OnSynthesisRejected(NUAN_ERROR ec)
            {
                _callbackThread.SpeechBegan();
                SpeechError?.Invoke(this, new NuanceTtsException("nuance_ProcessText2Speech failed", String.Format("{0}", ec), (uint)ec));
                _callbackThread.SpeechEnded();
            }

            private async Task HaltAsyncLocked()
            {
                // Nothing is being spoken, so there is nothing to stop or wait for.
                if (_callbackThread.IsIdle)
                {
                    return;
                }

                _nativeMethods.Stop(_voiceHandle);
                // The forced finish makes TryGetData report Completed, the streamer then calls
                // StreamComplete, and the queued End completes IdleTask.
                _audioSamples.Finish(processAllSamples: false);

                await _callbackThread.IdleTask;
            }

            private async Task ConfigureAudioStreamer(string playbackDeviceId, ITtsAudioStreamer streamer)
            {
                // Null and empty ids count as the same device.
                string currentId = _playbackDeviceId ?? "";
                string requestedId = playbackDeviceId ?? "";

                // The streamer is replaced when there is none yet, when the device id changed, or
                // when a different streamer is passed in; a null streamer with the same id keeps
                // the current one.
                if (_audioStreamer == null ||
                    !currentId.Equals(requestedId, StringComparison.Ordinal) ||
                    (streamer != null && _audioStreamer != streamer))
                {
                    _playbackDeviceId = playbackDeviceId;

                    if (_audioStreamerOwnership)
                    {
                        _audioStreamer?.Dispose();
                    }
                    _audioStreamer = null;

                    _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);
                    // Example: a factory streamer for device "A" is disposed when device "B" is
                    // requested, and the new factory streamer is owned.
                    _audioStreamerOwnership = (streamer == null);
                }
            }

            private void OnStreamerTimelineNotify(Object tag)
            {
                // The tag is the mark data passed to AddTimelineMarker in the output callback.
                NuanceMarkData mark = (NuanceMarkData) tag;
                _callbackThread.WillSpeakWord(mark.TextOffset, mark.TextLength);
            }
            #endregion

            #region NuanceMarkData class

            /// <summary>
            /// Word position in chars of the spoken text, carried as a timeline marker's tag.
            /// </summary>
            private class NuanceMarkData
            {
                public int TextOffset { get; set; }
                public int TextLength { get; set; }
            }

            #endregion

            #region NuanceSampleData class

            /// <summary>
            /// Hands PCM frames from the output callback, which adds them, to the streamer, which
            /// takes them; one lock guards each access and the swap done by Clear.
            /// </summary>
            private class NuanceSampleData : IDisposable
            {
                private readonly object _lock;
                /// <summary>
                /// Replaced by Clear, so each utterance gets its own collection.
                /// </summary>
                private BlockingCollection<byte[]> _samples;
                /// <summary>
                /// Set only by a forced finish; makes TryTake report Completed at once.
                /// </summary>
                private volatile bool _forceComplete;

                public NuanceSampleData()
                {
                    _lock = new object();

                    // Builds the first collection so the queue starts open.
                    this.Clear();
                }

                public void Clear()
                {
                    lock (_lock)
                    {
                        _samples = new BlockingCollection<byte[]>();
                        _forceComplete = false;
                    }
                }

                public void Dispose()
                {
                    // Afterwards every member treats the queue as gone.
                    _samples?.Dispose();
                    _samples = null;
                }

                public bool IsAddingComplete
                {
                    get
                    {
                        lock (_lock)
                        {
                            // A disposed queue counts as complete, so the output callback stops
                            // the engine.
                            return _samples == null || _samples.IsAddingCompleted;
                        }
                    }
                }

                public void TryAdd(byte[] data)
                {
                    lock (_lock)
                    {
                        // A disposed or finished queue silently drops the frame.
                        if (_samples == null)
                        {
                            return;
                        }

                        if (_samples.IsAddingCompleted)
                        {
                            return;
                        }

                        try
                        {
                            // Add throws InvalidOperationException once adding is complete; that
                            // case is swallowed like the checks above.
                            _samples.Add(data);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }

                public TtsAudioStreamStatus TryTake(out byte[] data, out Boolean lastFrame)
                {
                    lock (_lock)
                    {
                        data = null;
                        lastFrame = false;

                        if (_samples == null)
                        {
                            return TtsAudioStreamStatus.Cancelled;
                        }

                        // A forced finish reports Completed even while frames are still queued.
                        if (_forceComplete)
                        {
                            return TtsAudioStreamStatus.Completed;
                        }

                        // Complete and empty: after the last frame of a normal end has been taken,
                        // further calls get Cancelled.
                        if (_samples.IsCompleted)
                        {
                            return TtsAudioStreamStatus.Cancelled;
                        }

                        // unblock & read from the buffer
                        _samples.TryTake(out data);

                        // The take does not wait, so data stays null with status OK while the
                        // queue is empty but still open. lastFrame is set when this take emptied a
                        // queue already closed for adding.
                        if (_samples.IsCompleted)
                        {
                            lastFrame = true;
                        }

                        return TtsAudioStreamStatus.OK;
                    }
                }

                public void Finish(Boolean processAllSamples)
                {
                    lock (_lock)
                    {
                        if (_samples == null)
                        {
                            return;
                        }

                        // Without processing all samples the rest are abandoned via the force
                        // flag; either way adding closes.
                        if (!processAllSamples)
                        {
                            _forceComplete = true;
                        }

                        _samples.CompleteAdding();
                    }
                }
            }

            #endregion

            #region TtsThread class

            /// <summary>
            /// Runs queued operations one at a time, in order, on its own background thread, so
            /// events reach PerformOp in the order they were queued.
            /// </summary>
            private abstract class TtsThread<TOp> : IDisposable
            {
                private readonly BlockingCollection<Tuple<TOp, object>> _ops;
                /// <summary>
                /// Set when the worker leaves ThreadProc; Dispose waits on it.
                /// </summary>
                private AutoResetEvent _joinEvent;
                private CancellationTokenSource _cts;

                protected abstract void PerformOp(TOp op, object param);

                protected TtsThread()
                {
                    _ops = new BlockingCollection<Tuple<TOp, object>>();
                    _joinEvent = new AutoResetEvent(false);

                    // Background thread, so it does not keep the process alive.
                    Thread t = new Thread(ThreadProc)
                    {
                        IsBackground = true
                    };

                    _cts = new CancellationTokenSource();
                    // The token is passed as the thread's start argument.
                    t.Start(_cts.Token);
                }

                public void Dispose()
                {
                    Dispose(true);
                }

                protected void TryOp(TOp op, object param = null)
                {
                    // After Dispose new operations are dropped.
                    if (_cts == null || _cts.IsCancellationRequested)
                    {
                        return;
                    }

                    _ops.Add(new Tuple<TOp, object>(op, param));
                }

                /// <summary>
                /// Queued operations not yet started are discarded; one already running finishes
                /// first. A second call does nothing, since both fields are cleared.
                /// </summary>
                protected virtual void Dispose(Boolean disposing)
                {
                    if (_cts != null)
                    {
                        _cts.Cancel();
                        _cts.Dispose();
                        _cts = null;
                    }

                    if (_joinEvent != null)
                    {
                        // Blocks until the worker thread has exited.
                        _joinEvent.WaitOne();
                        _joinEvent.Dispose();
                        _joinEvent = null;
                    }
                }

                private void ThreadProc(object tag)
                {
                    CancellationToken ct = (CancellationToken)tag;

                    try
                    {
                        while (true)
                        {
                            // Waits for work without a timeout; cancelling the token makes it
                            // throw, ending the loop.
                            if (_ops.TryTake(out Tuple<TOp, object> todo, Timeout.Infinite, ct))
                            {
                                TOp op = todo.Item1;
                                object param = todo.Item2;

                                PerformOp(op, param);

                                // Checked after each operation so Dispose can stop the worker
                                // between operations.
                                ct.ThrowIfCancellationRequested();
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    finally
                    {
                        // Runs on every exit path, so Dispose never waits forever on a worker that
                        // ended.
                        _joinEvent.Set();
                    }
                }
            }

            #endregion

            #region NuanceSynthesisThread class

            /// <summary>
            /// Runs ProcessText2Speech off the caller's thread; the engine's output callback runs
            /// on this thread during that call.
            /// </summary>
            private class NuanceSynthesisThread : TtsThread<NuanceSynthesisThread.Op>
            {
                public enum Op
                {
                    Synthesize
                }

                private readonly IntPtr _voice;
                private readonly INativeMethods _nativeMethods;
                private readonly Action<NUAN_ERROR> _rejected;

                /// <summary>
                /// Set by OnNuanceOutNotify on BEGINPROCESS, on this thread, during the call.
                /// </summary>
                public bool Began { get; set; }

                public NuanceSynthesisThread(IntPtr voice, INativeMethods nativeMethods, Action<NUAN_ERROR> rejected)
                {
                    _voice = voice;
                    _nativeMethods = nativeMethods;
                    _rejected = rejected;
                }

                public void Synthesize(string text)
                {
                    // Queues the text; it is spoken after any text queued before it.
                    TryOp(Op.Synthesize, text);
                }

                protected override void PerformOp(Op op, object param)
                {
                    switch (op)
                    {
                        case Op.Synthesize:
                            {
                                VE_TEXTFORMAT textFormat = VE_TEXTFORMAT.VE_NORM_TEXT;
                                // Encoded as UTF-16, two bytes per char for common text: "Hi"
                                // gives 4 bytes, and that byte count is what the engine receives.
                                byte[] utf8Array = Encoding.Unicode.GetBytes((string)param);
                                int byteCount = utf8Array.Length;
                                // Pinned so the array cannot move while the engine reads it during
                                // the call; unpinned right after the call returns.
                                GCHandle handle = GCHandle.Alloc(utf8Array, GCHandleType.Pinned);

                                // Reset before each call, so Began reflects only this text.
                                Began = false;
                                NUAN_ERROR ec = _nativeMethods.ProcessText2Speech(_voice, textFormat, handle.AddrOfPinnedObject(), byteCount);
                                handle.Free();

                                // An error before BEGINPROCESS starts no streamer, so End would
                                // never come and the voice would stay busy.
                                if (ec != NUAN_OK && !Began)
                                {
                                    _rejected(ec);
                                }
                            }
                            break;
                    }
                }
            }

            #endregion

            #region NuanceCallbackThread class

            /// <summary>
            /// Delivers Start, Word and End events to the current utterance's callback on its own
            /// thread, and tracks whether an utterance is in progress.
            /// </summary>
            private class NuanceCallbackThread : TtsThread<NuanceCallbackThread.Op>
            {
                public enum Op
                {
                    Start,
                    Word,
                    End
                }

                private readonly object _lock;
                /// <summary>
                /// Callback of the utterance in progress; cleared when End is handled, so later
                /// events for it are dropped.
                /// </summary>
                private SpeechCallback _callback;
                private TaskCompletionSource<bool> _finishedTcs;

                public NuanceCallbackThread()
                {
                    _lock = new object();
                    // Created already completed, so a new voice starts idle.
                    _finishedTcs = new TaskCompletionSource<bool>();
                    _finishedTcs.SetResult(true);
                }

                public bool IsIdle
                {
                    get
                    {
                        lock (_lock)
                        {
                            return _finishedTcs.Task.IsCompleted;
                        }
                    }
                }

                public Task IdleTask
                {
                    get
                    {
                        lock (_lock)
                        {
                            return _finishedTcs.Task;
                        }
                    }
                }

                public void Prepare(ISpeakable speakable, SpeechDelegate ddelegate, object tag)
                {
                    lock (_lock)
                    {
                        // Only one utterance at a time; callers halt first.
                        if (!_finishedTcs.Task.IsCompleted)
                        {
                            throw new InvalidOperationException("NuanceCallbackThread must be idle to prepare");
                        }

                        _callback = new SpeechCallback(speakable, ddelegate, tag);
                        // A fresh, unfinished source marks the voice busy until End is handled.
                        _finishedTcs = new TaskCompletionSource<bool>();
                    }
                }

                public void SpeechBegan()
                {
                    TryOp(Op.Start, null);
                }

                public void SpeechEnded()
                {
                    TryOp(Op.End, null);
                }

                public void WillSpeakWord(int offset, int length)
                {
                    TryOp(Op.Word, new Tuple<int, int>(offset, length));
                }

                protected override void PerformOp(Op op, object param)
                {
                    ReadTextEvent rte = null;

                    switch (op)
                    {
                        case Op.Start:
                            rte = ReadTextEvent.Start;
                            break;

                        case Op.End:
                            rte = ReadTextEvent.End;
                            break;

                        case Op.Word:
                            {
                                Tuple<int, int> tupleParam = (Tuple<int, int>)param;
                                rte = ReadTextEvent.WordEvent(tupleParam.Item1, tupleParam.Item2);
                            }
                            break;
                    }

                    SpeechCallback callback = null;

                    lock (_lock)
                    {
                        // The callback is read, and on End cleared with the task completed, under
                        // the lock so Prepare sees a consistent state.
                        callback = _callback;

                        if (op == Op.End)
                        {
                            _callback = null;
                            _finishedTcs.TrySetResult(true);
                        }
                    }

                    // Invoked outside the lock, so caller code never runs while the lock is held.
                    callback?.Invoke(rte);
                }

                protected override void Dispose(Boolean disposing)
                {
                    // Gives a pending End up to one second to be delivered before the worker is
                    // stopped.
                    IdleTask.Wait(1000);
                    base.Dispose(disposing);
                }
            }

            #endregion

            #region NuanceAudioFormat class

            /// <summary>
            /// Fixed output format taken from the native audio constants; always linear PCM.
            /// </summary>
            private class NuanceAudioFormat : ITtsAudioFormat
            {
                public Int32 Channels => (Int32)VE_VOICE_AUDIO.VE_VOICE_AUDIO_NUM_CHANNELS;

                public Int32 SampleRate => (Int32)VE_VOICE_AUDIO.VE_VOICE_AUDIO_SAMPLE_RATE;

                public Int32 BitsPerSample => (Int32)VE_VOICE_AUDIO.VE_VOICE_AUDIO_BITS_PER_SAMPLE;

                public TtsAudioEncoding AudioEncoding => TtsAudioEncoding.LinearPcm;
            }
            #endregion
        }
    }
}
