// Stands in for the native speech engine library nuance_tts (the exports behind 005's
// INativeMethods). It loads no voice model: it finds the voices in its data paths, and for a text
// calls back as the engine does (BEGINPROCESS, OUTBUFREQ/OUTBUFDONE with 16-bit PCM sized to the
// text and a word mark at each word, ENDPROCESS); Stop halts it.
//
// Voice data layout: anywhere under a data path, a speech database is a "<name>.hdr" text file of
// key=value lines, whose "data" key names its ".dat" file (relative to the .hdr):
//   language=ENU  languageName=American English  voice=Tom  gender=Male  age=Adult
//   operatingPoint=embedded-pro  frequency=22  version=1.0.0  data=tom.dat
// A database whose .dat is missing is not listed.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance.StandIn;

public class StandInNativeMethods : INativeMethods
{
    private sealed record SpeechDb(string Tlw, string LanguageName, string Voice, string Gender, string Age,
        string OperatingPoint, ushort Frequency, string Version, string HdrPath, string DatPath);

    private sealed class Voice(SpeechDb[] dbs)
    {
        public readonly SpeechDb[] Dbs = dbs;
        public SpeechDb Db;
        public fnOutNotify Notify;
        public nint UserData;
        public bool Markers;
        public int Rate = 100, Pitch = 100;
        public bool Processing, StopRequested;
    }

    private static readonly Regex WordRegex = new(@"\w+(?:['’]\w+)*");
    /// <summary>
    /// Every voice comes out at this one rate, whatever frequency its header gives, whereas the
    /// engine's output rate follows the frequency of the selected speech database.
    /// </summary>
    private const int SampleRate = 22050;
    private readonly ConcurrentDictionary<nint, object> _handles = new();
    private long _nextHandle = 0x1000;

    /// <summary>
    /// This always reports version 1.0.0, unlike the engine, which reports the version of the
    /// library actually loaded.
    /// </summary>
    public NUAN_ERROR GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion)
    {
        ttsProductVersion.major = 1;
        ttsProductVersion.minor = 0;
        ttsProductVersion.maint = 0;
        return NUAN_ERROR.NUAN_OK;
    }

    /// <summary>
    /// The logger callback is never called here, unlike the engine, which reports its diagnostics
    /// through it. Voice data is only located and listed, never loaded or checked.
    /// </summary>
    public nint Initialize(string[] locations, int locationsLength, fnLog logger, ref NUAN_ERROR error)
    {
        if (locations == null)
        {
            error = NUAN_ERROR.NUAN_E_NULLPOINTER;
            return 0;
        }

        var hdrFiles = locations.Take(locationsLength).Where(Directory.Exists)
            .SelectMany(dir => Directory.EnumerateFiles(dir, "*.hdr", SearchOption.AllDirectories))
            .Select(Path.GetFullPath).Distinct();
        error = NUAN_ERROR.NUAN_OK;
        return AddHandle(hdrFiles.Select(ReadHeader).Where(db => db != null).ToArray());
    }

    public NUAN_ERROR Uninitialize(nint engine) => _handles.TryRemove(engine, out _) ? NUAN_ERROR.NUAN_OK : NUAN_ERROR.NUAN_E_INVALIDHANDLE;

    public NUAN_ERROR GetLanguageList(nint engine, nint languages, ref ushort numLanguages)
    {
        if (_handles.GetValueOrDefault(engine) is not SpeechDb[] dbs) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        var list = dbs.DistinctBy(db => db.Tlw.ToUpperInvariant())
            .Select(db => new VE_LANGUAGE { szLanguage = db.LanguageName, szLanguageTLW = db.Tlw, szVersion = db.Version });
        return WriteList(list.ToArray(), languages, ref numLanguages);
    }

    public NUAN_ERROR GetVoiceList(nint engine, string language, nint voices, ref ushort numVoices)
    {
        if (_handles.GetValueOrDefault(engine) is not SpeechDb[] dbs) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        var list = dbs.Where(db => IsLanguage(db, language)).DistinctBy(db => db.Voice.ToUpperInvariant())
            .Select(db => new VE_VOICEINFO { szVersion = db.Version, szLanguage = db.LanguageName, szVoiceName = db.Voice, szVoiceAge = db.Age, szVoiceType = db.Gender });
        return WriteList(list.ToArray(), voices, ref numVoices);
    }

    public NUAN_ERROR GetSpeechDBList(nint engine, string language, string voice, nint speechDbs, ref ushort numSpeechDbs)
    {
        if (_handles.GetValueOrDefault(engine) is not SpeechDb[] dbs) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        var list = dbs.Where(db => IsLanguage(db, language) && db.Voice.Equals(voice, StringComparison.OrdinalIgnoreCase))
            .Select(db => new VE_SPEECHDBINFO { szVersion = db.Version, szLanguage = db.LanguageName, szVoiceName = db.Voice, szVoiceOperatingPoint = db.OperatingPoint, u16Freq = db.Frequency });
        return WriteList(list.ToArray(), speechDbs, ref numSpeechDbs);
    }

    /// <summary>
    /// Ids are "tlw/voice/operatingpoint/version" for the .dat and
    /// "ve/pipeline/tlw/voice/freq/operatingpoint/version" for the .hdr (version with dashes).
    /// </summary>
    public NUAN_ERROR GetDataLocation(IntPtr engine, string dataId, StringBuilder dataFullPath, ref int dataFullPathLength)
    {
        if (_handles.GetValueOrDefault(engine) is not SpeechDb[] dbs) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        string path = null;
        foreach (var db in dbs)
        {
            string tail = $"{db.Tlw}/{db.Voice}";
            string version = db.Version.Replace('.', '-');
            if (string.Equals(dataId, $"{tail}/{db.OperatingPoint}/{version}", StringComparison.OrdinalIgnoreCase))
                path = db.DatPath;
            else if (string.Equals(dataId, $"ve/pipeline/{tail}/{db.Frequency}/{db.OperatingPoint}/{version}", StringComparison.OrdinalIgnoreCase))
                path = db.HdrPath;
            if (path != null) break;
        }

        if (path == null) return NUAN_ERROR.NUAN_E_NOTFOUND;
        dataFullPathLength = path.Length + 1;
        dataFullPath?.Clear().Append(path);
        return NUAN_ERROR.NUAN_OK;
    }

    public nint Open(nint engine, ref NUAN_ERROR error)
    {
        if (_handles.GetValueOrDefault(engine) is not SpeechDb[] dbs)
        {
            error = NUAN_ERROR.NUAN_E_INVALIDHANDLE;
            return 0;
        }
        error = NUAN_ERROR.NUAN_OK;
        return AddHandle(new Voice(dbs));
    }

    public NUAN_ERROR Close(nint voice) => _handles.TryRemove(voice, out _) ? NUAN_ERROR.NUAN_OK : NUAN_ERROR.NUAN_E_INVALIDHANDLE;

    public NUAN_ERROR SetOutDevice(nint voice, nint userData, fnOutNotify notify)
    {
        if (_handles.GetValueOrDefault(voice) is not Voice v) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        v.UserData = userData;
        v.Notify = notify;
        return NUAN_ERROR.NUAN_OK;
    }

    public NUAN_ERROR SetParam(nint voice, VE_PARAM_SHORT ttsParam)
    {
        if (_handles.GetValueOrDefault(voice) is not Voice v) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        ushort value = ttsParam.uValue.usValue;
        switch (ttsParam.eID)
        {
            case VE_PARAMID.VE_PARAM_MARKER_MODE: v.Markers = value != VE_MARKERMODE.VE_MRK_OFF; break;
            case VE_PARAMID.VE_PARAM_SPEECHRATE when value is >= 50 and <= 400: v.Rate = value; break;
            case VE_PARAMID.VE_PARAM_PITCH when value is >= 50 and <= 200: v.Pitch = value; break;
            // Any other parameter, such as volume, is refused here with NUAN_E_INVALIDPARAM,
            // unlike the engine, which accepts it.
            default: return NUAN_ERROR.NUAN_E_INVALIDPARAM;
        }
        return NUAN_ERROR.NUAN_OK;
    }

    public NUAN_ERROR SetParam(nint voice, VE_PARAM_STRING ttsParam)
    {
        if (_handles.GetValueOrDefault(voice) is not Voice v) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        if (ttsParam.eID != VE_PARAMID.VE_PARAM_VOICE) return NUAN_ERROR.NUAN_E_INVALIDPARAM;
        var db = v.Dbs.FirstOrDefault(d => d.Voice.Equals(ttsParam.uValue.szStringValue, StringComparison.OrdinalIgnoreCase));
        if (db == null) return NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND;
        v.Db = db;
        return NUAN_ERROR.NUAN_OK;
    }

    /// <summary>
    /// Blocks for the whole text. Each character takes 50 ms of audio at rate 100; letters and
    /// digits sound a tone at the pitch, the rest is silence.
    /// </summary>
    public NUAN_ERROR ProcessText2Speech(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes)
    {
        if (_handles.GetValueOrDefault(voice) is not Voice v) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        if (v.Notify == null) return NUAN_ERROR.NUAN_E_TTS_MISSING_OUTDEVICE;
        if (v.Db == null) return NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND;
        if (textBytes == 0) return NUAN_ERROR.NUAN_E_NULLPOINTER;

        string text = Marshal.PtrToStringUni(textBytes, numTextBytes / sizeof(char));
        int samplesPerChar = SampleRate / 20 * 100 / v.Rate;
        // The voice's .dat file is never read, so the audio depends only on text length, rate and
        // pitch, and two voices give the same output. The engine instead synthesizes speech from
        // the selected speech database.
        byte[] pcm = new byte[text.Length * samplesPerChar * 2];
        for (int i = 0; i < pcm.Length / 2; i++)
        {
            if (!char.IsLetterOrDigit(text[i / samplesPerChar])) continue;
            short sample = (short)(3000 * Math.Sin(2 * Math.PI * 220 * v.Pitch / 100 * i / SampleRate));
            pcm[2 * i] = (byte)sample;
            pcm[2 * i + 1] = (byte)(sample >> 8);
        }
        var marks = !v.Markers ? [] : WordRegex.Matches(text).Select(m => new VE_MARKINFO
        {
            eMrkType = VE_MARKTYPE.VE_MRK_WORD,
            cntSrcPos = (nuint)(m.Index * sizeof(char)),
            cntSrcTextLen = (nuint)(m.Length * sizeof(char)),
            cntDestPos = (nuint)(m.Index * samplesPerChar),
            cntDestLen = (nuint)(m.Length * samplesPerChar),
        }).ToList();

        lock (v)
        {
            v.Processing = true;
            v.StopRequested = false;
        }
        int outSize = Marshal.SizeOf<VE_OUTDATA>(), markSize = Marshal.SizeOf<VE_MARKINFO>();
        nint outPtr = Marshal.AllocHGlobal(outSize);
        var result = NUAN_ERROR.NUAN_OK;
        try
        {
            Send(v, VE_MSG.VE_MSG_BEGINPROCESS, 0);
            int pos = 0, nextMark = 0;
            while (pos < pcm.Length)
            {
                if (v.StopRequested)
                {
                    Send(v, VE_MSG.VE_MSG_STOP, 0);
                    result = NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    break;
                }

                Marshal.StructureToPtr(new VE_OUTDATA { eAudioFormat = VE_AUDIOFORMAT.VE_16LINEAR }, outPtr, false);
                if (Send(v, VE_MSG.VE_MSG_OUTBUFREQ, outPtr) == NUAN_ERROR.NUAN_E_TTS_USERSTOP)
                {
                    result = NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    break;
                }

                // The request gives the sizes of both buffers in bytes; the answer gives the PCM
                // byte count and the number of marks.
                var outData = Marshal.PtrToStructure<VE_OUTDATA>(outPtr);
                int count = (int)Math.Min((ulong)outData.cntPcmBufLen, (ulong)(pcm.Length - pos)) & ~1;
                if (count == 0 || outData.pOutPcmBuf == 0)
                {
                    result = NUAN_ERROR.NUAN_E_TTS_AUDIOOUTWRITE;
                    break;
                }
                Marshal.Copy(pcm, pos, outData.pOutPcmBuf, count);
                int markCount = 0, markRoom = outData.pMrkList == 0 ? 0 : (int)((ulong)outData.cntMrkListLen / (ulong)markSize);
                while (nextMark < marks.Count && markCount < markRoom && (int)marks[nextMark].cntDestPos * 2 < pos + count)
                    Marshal.StructureToPtr(marks[nextMark++], outData.pMrkList + markCount++ * markSize, false);
                outData.cntPcmBufLen = (nuint)count;
                outData.cntMrkListLen = (nuint)markCount;
                Marshal.StructureToPtr(outData, outPtr, false);
                pos += count;
                if (Send(v, VE_MSG.VE_MSG_OUTBUFDONE, outPtr) == NUAN_ERROR.NUAN_E_TTS_USERSTOP)
                {
                    result = NUAN_ERROR.NUAN_E_TTS_USERSTOP;
                    break;
                }
            }
            Send(v, VE_MSG.VE_MSG_ENDPROCESS, 0);
        }
        finally
        {
            Marshal.FreeHGlobal(outPtr);
            lock (v) v.Processing = false;
        }
        return result;
    }

    public NUAN_ERROR Stop(nint voice)
    {
        if (_handles.GetValueOrDefault(voice) is not Voice v) return NUAN_ERROR.NUAN_E_INVALIDHANDLE;
        lock (v)
        {
            // A stop while idle does nothing, as for the engine.
            if (v.Processing) v.StopRequested = true;
        }
        return NUAN_ERROR.NUAN_OK;
    }

    // Not called by 005; the stand-in reports them as not implemented.
    public NUAN_ERROR GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetNtsInfo(nint engine, string language, ref VE_NTSINFO ntsInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetClmInfo(nint engine, string language, ref VE_CLMINFO clmInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR AnalyzeText(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR ProcessText2SpeechStartingAt(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes, nint taNodes, int taNodesIndex) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR Pause(nint voice) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR Resume(nint voice) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR SetParamList(nint voice, nint ttsParams, ushort numParams) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetParam(nint voice, ref VE_PARAM_SHORT ttsParam) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetParam(nint voice, ref VE_PARAM_STRING ttsParam) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetParamList(nint voice, nint ttsParams, ushort numParams) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
    public NUAN_ERROR GetLipSyncInfo(nint voice, ushort usPhoneme, ref VE_LIPSYNC ttsLipSync) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;

    private nint AddHandle(object target)
    {
        nint handle = (nint)Interlocked.Increment(ref _nextHandle);
        _handles[handle] = target;
        return handle;
    }

    private static NUAN_ERROR Send(Voice v, VE_MSG message, nint param)
    {
        var msg = new VE_CALLBACKMSG { eMessage = message, pParam = param };
        return v.Notify(v.UserData, ref msg);
    }

    private static bool IsLanguage(SpeechDb db, string language) =>
        db.LanguageName.Equals(language, StringComparison.OrdinalIgnoreCase) || db.Tlw.Equals(language, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// With a null buffer only the count is given; otherwise up to count entries are written.
    /// </summary>
    private static NUAN_ERROR WriteList<T>(T[] items, nint buffer, ref ushort count) where T : struct
    {
        if (buffer != 0)
        {
            int size = Marshal.SizeOf<T>();
            for (int i = 0; i < Math.Min(count, items.Length); i++)
                Marshal.StructureToPtr(items[i], buffer + i * size, false);
            count = (ushort)Math.Min(count, items.Length);
        }
        else
        {
            count = (ushort)items.Length;
        }
        return NUAN_ERROR.NUAN_OK;
    }

    private static SpeechDb ReadHeader(string hdrPath)
    {
        var keys = File.ReadLines(hdrPath).Select(line => line.Split('=', 2)).Where(kv => kv.Length == 2)
            .GroupBy(kv => kv[0].Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last()[1].Trim(), StringComparer.OrdinalIgnoreCase);
        string Get(string key, string fallback = null) => keys.GetValueOrDefault(key, fallback);

        string tlw = Get("language"), voice = Get("voice"), data = Get("data");
        if (tlw == null || voice == null || data == null) return null;
        string datPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(hdrPath), data));
        if (!File.Exists(datPath)) return null;
        return new SpeechDb(tlw, Get("languageName", tlw), voice, Get("gender", ""), Get("age", ""),
            Get("operatingPoint", "embedded-high"), ushort.Parse(Get("frequency", "22")), Get("version", "1.0.0"), hdrPath, datPath);
    }
}
