/*
 * Builds the Brevity word-prediction engine from bundled seed data and a per-user data folder.
 * When construction fails it returns null instead of throwing, so the host can run without
 * prediction.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Prediction;
using Microsoft.Extensions.Logging;
using Briteza.Prediction;

namespace Boardmaker.AppHostServices.Prediction;

public sealed class BrevityPredictionEngineFactory : IPredictionEngineFactory
{
    private readonly IPathConfig                            _pathConfig;
    private readonly ILogger<BrevityPredictionEngineFactory> _logger;

    public BrevityPredictionEngineFactory(IPathConfig pathConfig, ILogger<BrevityPredictionEngineFactory> logger)
    {
        _pathConfig = pathConfig;
        _logger     = logger;
    }

    public IPredictionEngine? Create()
    {
        try
        {
            var seedDataPath = Path.Combine(_pathConfig.PredictionStaticDataPath, "Brevity");
            // User data sits beside the logs folder, not inside it: a LogsPath of C:\Data\Logs
            // gives C:\Data\UserPredictionData. If LogsPath has no parent, GetDirectoryName
            // returns null and Path.Combine then throws into the catch below.
            var userDataPath = Path.Combine(
                Path.GetDirectoryName(_pathConfig.LogsPath)!,
                "UserPredictionData");

            // The host composes the data providers: vocabulary + ngram lists
            // with the default scoring profile.
            var ngramProviders = new List<INgramProvider>
            {
                new UserNgramProvider(userDataPath, seedDataPath, _logger),
                new SeedNgramProvider(seedDataPath, _logger),
                new PosTransitionNgramProvider(seedDataPath, _logger)
            };

            var vocabularyProviders = new List<IVocabularyProvider>
            {
                new BrevityVocabularyProvider(userDataPath, seedDataPath, _logger)
            };

            // The engine gets three n-gram providers, one vocabulary provider and the default
            // scoring profile, and it also receives the user path directly.
            var engine = new BrevityPredictionEngine(
                ngramProviders,
                vocabularyProviders,
                new DefaultScoringProfile(),
                userDataPath,
                _logger);

            _logger.LogDebug(
                "Brevity prediction engine created. seedDataPath={SeedPath}, userDataPath={UserPath}",
                seedDataPath, userDataPath);

            return engine;
        }
        catch (Exception ex)
        {
            // Any exception, whether from building paths or from a constructor, ends here; the
            // null result leaves the caller without an engine.
            _logger.LogError(ex,
                "Failed to create the Brevity prediction engine. Word prediction will be unavailable.");
            return null;
        }
    }
}
