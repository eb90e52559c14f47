using AppHostServices = Boardmaker.AppHostServices;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;
using Rubicon.Tts;

namespace Boardmaker.AppHostServices;

/// <summary>
/// Text-to-speech service whose native manager is built only on Windows.
/// </summary>
public class TextToSpeechService : TtsService
{
    public TextToSpeechService(ILogger<TextToSpeechService> logger, IPathConfig pathConfig) : base(logger)
    {
        logger.LogTrace("TextToSpeechService created.");

        string pVoiceDir  = pathConfig.VoxDataPath;
        string pEngineDir = pathConfig.VoxEnginePath;

        logger.LogDebug(
            "TTS paths: EngineDir={EngineDir} VoiceDir={VoiceDir}",
            pEngineDir,
            pVoiceDir);

        // The native TTS manager is created on Windows only (or over the engine's stand-in where
        // TTsMngrFactory uses it); on Mac and Android nothing is set up here and no warning is logged.
        if (OperatingSystem.IsWindows() || TTsMngrFactory.UsesStandInEngine)
        {
            TTsMngrFactory factory = new TTsMngrFactory();
            _ttsMngr = factory.CreateTTSManager(logger, pEngineDir, pVoiceDir);

            // Not awaited: initialisation runs in the background, so voices may still be
            // unavailable right after construction.
            SafeInitializeTtsService("Windows");
        }
        else if (!OperatingSystem.IsMacCatalyst() && !OperatingSystem.IsMacOS() && !OperatingSystem.IsAndroid())
        {
            logger.LogWarning(
                "TextToSpeechService is not available for {Platform}. TTS disabled.",
                Environment.OSVersion);
        }
    }

    /// <summary>
    /// Starts <see cref="TtsService.InitializeTtsService"/> without blocking the
    /// constructor. Any exception is logged and swallowed.
    /// </summary>
    private void SafeInitializeTtsService(string platformTag)
    {
        if (_ttsMngr is null)
        {
            _logger.LogWarning(
                "SafeInitializeTtsService called with null _ttsMngr; skipping.");
            return;
        }

        // Discarded task; InitializeAsync catches and logs its own failures, so nothing goes
        // unobserved.
        _ = InitializeAsync(platformTag);
    }

    private async Task InitializeAsync(string platformTag)
    {
        try
        {
            await InitializeTtsService();

            // The voice count is read after initialisation has completed.
            _logger.LogInformation(
                "TTS service initialized on {PlatformTag}. Voices available: {Count}.",
                platformTag,
                _voiceListCache.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "InitializeTtsService failed on {PlatformTag}.", platformTag);
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Hops onto the ambient default JavaScript execution context and runs
    /// <paramref name="deliver"/> there via the <c>FireAndForget</c> helper.
    /// Falls back to a synchronous inline call when no context is registered.
    /// </remarks>
    protected override void DispatchSpeechEvent(Action deliver)
    {
        // Speech events go to JavaScript on the default execution context so handlers run where
        // the script expects them.
        IExecutionContext? ctx = RubiconExecutionContexts.DefaultExecutionContext;
        if (ctx is null)
        {
            // Without a context the event runs synchronously on the calling thread.
            deliver();
            return;
        }

        ctx.RunAsync(deliver).FireAndForget(_logger);
    }
}
