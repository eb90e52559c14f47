using System.IO.Compression;
using Boardmaker.AppHostServices;
using Boardmaker.AppHostServices.Prediction;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.LWData;
using PelteMex.Prediction;
using Program.Tests.Engine;

namespace Program.Tests.AppHostServices;

/// <summary>
/// The word-prediction service over its engine factory (SwiftKey, through the swiftkey-c stand-in), as
/// EditorModule joins them. The factory passes the code's own licence key, which the SDK refuses, so the
/// service stays behind the licence check and answers as its code says.
/// </summary>
[Collection(EngineCollection.Name)]
public sealed class TextPredictionServiceTests(EngineFixture engine)
{
    [Fact]
    public async Task BehindTheLicenceCheck_TheServiceAnswersNoPredictions()
    {
        string archive = Path.Combine(engine.Paths.PredictionStaticDataPath, "SwiftKey");
        Directory.CreateDirectory(archive);
        string model = Path.Combine(archive, LWDataManager.ActiveLanguage.ISOName.Replace('-', '_') + ".zip");
        using (var zip = ZipFile.Open(model, ZipArchiveMode.Create))
        using (var words = new StreamWriter(zip.CreateEntry("words.txt").Open()))
            words.Write("hello\t50\nhelp\t30\n");
        var log = new ErrorLog();
        try
        {
            var service = new TextPredictionService(NullLogger<TextPredictionService>.Instance,
                new SwiftKeyPredictionEngineFactory(engine.Paths, log));

            Assert.Empty(await service.GetPredictionListAsync("I need he"));
            Assert.Contains(log.Errors, e => e.Contains("Failed to write to trainer")); // the refused session
        }
        finally
        {
            File.Delete(model);
        }
    }

    [Fact]
    public void AtSentenceStart_CompletionsFromEveryVocabularyAreRankedByScore()
    {
        var predictor = new BrevityWordPredictor([], [new Vocabulary(("hello", 5)), new Vocabulary(("help", 50))], null, "en-US");
        IReadOnlyList<string>? words = null;
        predictor.GetPredictions("he", "he", 1, w => words = w);
        Assert.Equal(["help"], words);
    }

    private sealed class Vocabulary(params (string Word, double Score)[] words) : IVocabularyProvider
    {
        public IReadOnlyList<ScoredWord> GetCandidatesByPrefix(string prefix, int count) => words.Select(w => new ScoredWord(w.Word, w.Score)).ToList();
        public IReadOnlyList<ScoredWord> GetTopCandidates(int count) => [];
        public void RecordUsage(string word) { }
        public bool Load(string locale) => true;
        public void Save() { }
        public bool HasLocale(string locale) => true;
    }

    private sealed class ErrorLog : ILogger<SwiftKeyPredictionEngineFactory>
    {
        public readonly List<string> Errors = [];
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (logLevel >= LogLevel.Error) lock (Errors) Errors.Add(formatter(state, exception));
        }
    }
}
