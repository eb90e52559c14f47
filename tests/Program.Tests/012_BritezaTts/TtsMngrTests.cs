/*
 * Checks how the TTS manager picks a voice across several registered engines, and how a voice
 * description is read from its serialized form and written back. A small engine that only lists
 * fixed voices is registered beside the engine built from on-disk voice data, so matching has to
 * choose between engines. The Voice helper builds both the wanted descriptions and the candidates
 * that the manager ranks.
 */
using Briteza.Tts;
using Program.Tests.Speech;

namespace Program.Tests.Tts;

public class TtsMngrTests
{
    /// <summary>
    /// Engine uid that the assertions expect on voices from the voice-data engine; the wanted
    /// voices also name it.
    /// </summary>
    private const string Cerence = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E";

    /// <summary>A second engine that only lists voices.</summary>
    private class ListedEngine(string uid, params TtsVoiceInfo[] voices) : ITtsEngine
    {
        public TtsEngineInfo Info { get; } = new() { Uid = uid };
        /// <summary>
        /// Voices come back in the order given. The other members return null or false, so this
        /// engine can only be listed and matched.
        /// </summary>
        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken) => Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(voices);
        public ITtsVoice FactoryVoice(TtsVoiceInfo voiceInfo) => null;
        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken) => Task.FromResult<TtsVoiceInfo>(null);
        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => false;
        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo) => Task.FromResult(false);
        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => null;
        public void Dispose() { }
    }

    /// <summary>
    /// Age is always Adult, so only engine, name, language and gender tell two voices apart.
    /// </summary>
    private static TtsVoiceInfo Voice(string engine, string name, string language, VoiceGender gender) =>
        new() { EngineUid = engine, DisplayName = name, Language = language, Gender = gender, Age = VoiceAge.Adult };

    /// <summary>
    /// With the flag false, the unknown voice Ava yields null. With it true, Samantha beats the
    /// other engine's Zoe, though both are en-US and female. For a fr-CA female request, the male
    /// Thomas written under FRF is taken.
    /// </summary>
    [Fact]
    public async Task GetVoiceFindsTheBestVoiceAmongTheRegisteredEngines()
    {
        using var data = new NuanceVoiceData();
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Tom", "Male");
        NuanceVoiceData.WriteVoice(data.BuiltIn, "ENU", "Samantha", "Female");
        NuanceVoiceData.WriteVoice(data.BuiltIn, "FRF", "Thomas", "Male");
        var mngr = new TtsMngr();
        mngr.RegisterEngine(new ListedEngine("other", Voice("other", "Zoe", "en-US", VoiceGender.Female)));
        mngr.RegisterEngine(data.Engine());

        var wanted = Voice(Cerence, "Ava", "en-US", VoiceGender.Female);
        Assert.Null(await mngr.GetVoiceAsync(wanted, false, default));
        var best = await mngr.GetVoiceAsync(wanted, true, default);

        Assert.Equal((Cerence, "Samantha"), (best.EngineUid, best.DisplayName));
        Assert.Equal("Thomas", (await mngr.GetVoiceAsync(Voice(Cerence, "x", "fr-CA", VoiceGender.Female), true, default)).DisplayName);
    }

    [Fact]
    public void CultureOutranksGenderAndAFilterThatMatchesNothingIsSkipped()
    {
        var candidates = new[]
        {
            Voice(Cerence, "Tom", "en-US", VoiceGender.Male),
            Voice(Cerence, "Serena", "en-GB", VoiceGender.Female),
            Voice(Cerence, "Kate", "en-GB", VoiceGender.Female),
        };

        var best = new TtsMngr().FindBestMatchingVoice(Voice(Cerence, "x", "en-GB", VoiceGender.Male), candidates);

        // Both en-GB voices survive the gender filter, so the first by name wins.
        Assert.Equal("Kate", best.DisplayName);
    }

    /// <summary>
    /// Of the eight @@-separated fields, the key and the quality are read as written, while the
    /// version 8.501 is expected back as 1.8. Writing the voice out with ToString and reading it
    /// again must give an equivalent voice.
    /// </summary>
    [Fact]
    public void SerializedVoiceOfEightFieldsReadsKeyAndQualityAndMendsTheOldAcapelaVersion()
    {
        var info = new TtsVoiceInfo("2B5DF768-0BE9-4A08-8928-9AC4DF710C08@@Laura@@key@@en-US@@Adult@@Female@@High@@8.501");

        Assert.Equal(("key", VoiceQuality.High, "1.8"), (info.Key, info.Quality, info.Version));
        Assert.True(new TtsVoiceInfo(info.ToString()).IsEquivalent(info));
    }
}
