/*
 * Creates the SwiftKey prediction engine from the SDK, giving it folders derived from IPathConfig,
 * a logger adapter and a zip service. Creation failures are logged and turned into a null engine.
 * PredictionLogger sends the engine's error reports to the host ILogger at Error level with a
 * fixed prefix. SwiftkeyPathProvider only holds the four folders.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Infrastructure;
using Microsoft.Extensions.Logging;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey;
using Briteza.Prediction.SwiftKey.Native;

namespace Boardmaker.AppHostServices.Prediction;

/// <summary>
/// Builds the SwiftKey <see cref="SwiftKeyPredictionEngine"/> the host wires
/// into the prediction pipeline.
/// </summary>
public sealed class SwiftKeyPredictionEngineFactory : IPredictionEngineFactory
{
    // SwiftKey license key.
    private const string License = "<swiftkey-license-key>";

    private readonly IPathConfig                                _pathConfig;
    private readonly ILogger<SwiftKeyPredictionEngineFactory>   _logger;

    public SwiftKeyPredictionEngineFactory(
        IPathConfig                                pathConfig,
        ILogger<SwiftKeyPredictionEngineFactory>   logger)
    {
        _pathConfig = pathConfig;
        _logger    = logger;
    }

    public IPredictionEngine? Create()
    {
        try
        {
            // The SDK is created inside the try, so a failure while creating it also reaches the
            // catch and produces a null result.
            var sdk = NativeSdkFactory.CreateNativeSwiftkeySdk();

            // The static and dynamic model folders are siblings under the working path: a working
            // path W gives W/SwiftKey/StaticModels and W/SwiftKey/DynamicModels. The archive comes
            // from the SwiftKey folder under the static data path.
            var pathProvider = new SwiftkeyPathProvider
            {
                // Paths come from the host's IPathConfig.
                SwiftKeyModelArchivePath = Path.Combine(
                    _pathConfig.PredictionStaticDataPath, "SwiftKey"),
                StaticWorkingPath = Path.Combine(
                    _pathConfig.PredictionWorkingDataPath, "SwiftKey", "StaticModels"),
                DynamicWorkingPath = Path.Combine(
                    _pathConfig.PredictionWorkingDataPath, "SwiftKey", "DynamicModels"),
                DesiredTempPath = _pathConfig.TempDataPath
            };

            var engine = new SwiftKeyPredictionEngine(
                sdk,
                pathProvider,
                new PredictionLogger(_logger),
                new BritezaZipFileService(),
                License);

            // This logs the base configured paths, not the combined SwiftKey folders.
            _logger.LogTrace("SwiftKey prediction engine created. Paths: static={StaticPath} working={WorkingPath}",
                _pathConfig.PredictionStaticDataPath, _pathConfig.PredictionWorkingDataPath);

            return engine;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to create the SwiftKey prediction engine. Word prediction will be unavailable.");
            return null;
        }
    }
}

/// <summary>
/// Routes engine diagnostics to the supplied <see cref="ILogger"/> so they
/// land in the same log sink as the rest of the host.
/// </summary>
internal sealed class PredictionLogger : IBritezaPredictionLogger
{
    private readonly ILogger _logger;

    public PredictionLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Both overloads log at Error level with the same message template, so their entries can be
    /// found by the prefix.
    /// </summary>
    public void LogAndTrackError(string message)
    {
        _logger.LogError("SwiftKey prediction: {Message}", message);
    }

    public void LogAndTrackError(Exception ex, string message)
    {
        _logger.LogError(ex, "SwiftKey prediction: {Message}", message);
    }
}

/// <summary>
/// Host-side paths handed to <see cref="SwiftKeyPredictionEngine"/>.
/// </summary>
internal sealed class SwiftkeyPathProvider : IBritezaSwiftkeyPathProvider
{
    /// <summary>
    /// The required modifier forces all four paths to be set in the object initializer when the
    /// object is created.
    /// </summary>
    public required string SwiftKeyModelArchivePath { get; set; }
    public required string StaticWorkingPath        { get; set; }
    public required string DynamicWorkingPath       { get; set; }
    public required string DesiredTempPath          { get; set; }
    /// <summary>
    /// Always null; the null-forgiving operator only silences the nullable warning for the
    /// non-nullable string type.
    /// </summary>
    public string SwiftKeyDefaultPunctuationFilePath => null!;
}
