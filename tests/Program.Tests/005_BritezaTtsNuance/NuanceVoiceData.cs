/*
 * Gives a temporary root with two voice folder paths, engine (reported immutable) and install
 * (reported mutable), and builds a StandInNuanceEngine that reads from them. WriteVoice lays out
 * one voice as a header file plus a three-byte data file, and Dispose deletes the root with
 * everything under it.
 */
using Briteza.Tts;
using Briteza.Tts.Nuance.StandIn;

namespace Program.Tests.Speech;

/// <summary>
/// A temporary voice folder pair for the stand-in engine: built-in (Immutable) and install (Mutable).
/// </summary>
internal sealed class NuanceVoiceData : IDisposable, ITtsVoicePathProvider
{
    public string Root { get; } = Directory.CreateTempSubdirectory("speech").FullName;
    public string BuiltIn => Path.Combine(Root, "engine");
    public string Install => Path.Combine(Root, "install");

    public IEnumerable<VoicePath> GetVoicePaths() =>
        [new VoicePath(BuiltIn, VoicePathType.Immutable), new VoicePath(Install, VoicePathType.Mutable)];

    public StandInNuanceEngine Engine(double speed = 10) => new(null, this, new StandInAudioStreamerFactory(speed));

    public static void WriteVoice(string root, string tlw, string voice, string gender, string operatingPoint = "embedded-pro")
    {
        // Folder names are lowercased while file names keep the voice's case, e.g. tlw "ENU" and
        // voice "Ava" give enu/ava/Ava.hdr and Ava.dat.
        string dir = Directory.CreateDirectory(Path.Combine(root, tlw.ToLower(), voice.ToLower())).FullName;
        File.WriteAllText(Path.Combine(dir, voice + ".hdr"),
            $"language={tlw}\nvoice={voice}\ngender={gender}\nage=Adult\noperatingPoint={operatingPoint}\ndata={voice}.dat\n");
        File.WriteAllBytes(Path.Combine(dir, voice + ".dat"), [1, 2, 3]);
    }

    public void Dispose() => Directory.Delete(Root, true);
}
