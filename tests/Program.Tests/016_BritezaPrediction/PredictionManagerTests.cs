/*
 * Checks that the prediction manager hands out a predictor from a registered engine that has the
 * language. It uses a named preferred engine only when that engine has the language, and falls
 * back to a StubWordPredictor otherwise or once the engine is unregistered.
 */
using Briteza.Prediction;

namespace Program.Tests.Prediction;

public class PredictionManagerTests
{
    private sealed class Engine(string uid, params string[] languages) : IPredictionEngine
    {
        public PredictionEngineInfo Info { get; } = new() { Uid = uid };
        public bool HasLanguage(string languageCode) => languages.Contains(languageCode);
        /// <summary>
        /// Each predictor carries its engine's uid so a test can tell which engine served it;
        /// predictions and model updates do nothing.
        /// </summary>
        public IWordPredictor FactoryWordPredictor(string languageCode) => new Predictor(uid);
    }

    private sealed class Predictor(string uid) : IWordPredictor
    {
        public string EngineUid => uid;
        public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction) { }
        public Task UpdateDynamicModel(string sequenceText) => Task.CompletedTask;
        public void Dispose() { }
    }

    [Fact]
    public void HandsOutTheRegisteredEngineForALanguageAndTheFallbackOtherwise()
    {
        var manager = new PredictionManager();
        var engine = new Engine("swift", "en-US");
        manager.RegisterEngine(engine);

        Assert.True(manager.HasLanguage("en-US"));
        Assert.Equal("swift", manager.FactoryWordPredictor("en-US").EngineUid);
        Assert.IsType<StubWordPredictor>(manager.FactoryWordPredictor("fr-FR"));

        manager.UnregisterEngine(engine);
        Assert.IsType<StubWordPredictor>(manager.FactoryWordPredictor("en-US"));
    }

    [Fact]
    public void PreferredEngineIsUsedOnlyForALanguageItHas()
    {
        var manager = new PredictionManager();
        manager.RegisterEngine(new Engine("first", "en-US", "de-DE"));
        manager.RegisterEngine(new Engine("preferred", "de-DE"));

        Assert.Equal("preferred", manager.FactoryWordPredictor("de-DE", "preferred").EngineUid);
        // The preferred engine lacks en-US, so the first registered engine that has it is used.
        Assert.Equal("first", manager.FactoryWordPredictor("en-US", "preferred").EngineUid);
    }
}
