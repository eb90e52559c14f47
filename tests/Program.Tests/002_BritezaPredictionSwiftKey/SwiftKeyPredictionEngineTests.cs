/*
 * Tests SwiftKeyPredictionEngine on the native SDK from NativeSdkFactory, using model archives
 * written by the constructor: one zip per language holding a tab-separated list of words with
 * counts. The native library's registration call is made through P/Invoke so that TestKey opens
 * sessions. xUnit creates a new instance for each test, so each test gets its own temp root, which
 * Dispose deletes along with the engine NewEngine last made. Predictions arrive through a
 * callback, and Predict turns that callback into an awaitable task with a ten-second limit.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey;
using Briteza.Prediction.SwiftKey.Native;

namespace Program.Tests.BritezaPredictionSwiftKey;

/// <summary>
/// The SwiftKey engine over 022's NativeSwiftKeySdk and 020's NativeMethods, with the swiftkey-c
/// stand-in and a model archive made here. One class: the engine keeps its SDK in a static field.
/// </summary>
public sealed class SwiftKeyPredictionEngineTests : IDisposable
{
    // Only a key registered by the test opens a session; the code's own key (011) is not.
    private const string TestKey = "test-licence";
    private const string CodeKey = "<swiftkey-license-key>";

    /// <summary>
    /// Registers a key with the native swiftkey-c library; the constructor calls it with TestKey
    /// before any engine is built.
    /// </summary>
    [DllImport("swiftkey-c")]
    private static extern void SwiftKeyStandIn_registerLicenseKey(string key);

    private readonly string _root = Directory.CreateTempSubdirectory("swiftkey").FullName;
    private readonly Paths _paths;
    private readonly Logger _logger = new();
    /// <summary>
    /// Holds the engine NewEngine made last, so that Dispose can release it.
    /// </summary>
    private SwiftKeyPredictionEngine _engine;

    public SwiftKeyPredictionEngineTests()
    {
        _paths = new Paths(_root);
        Directory.CreateDirectory(_paths.SwiftKeyModelArchivePath);
        foreach (var lang in new[] { "en_US", "en_GB" })
        {
            using var zip = ZipFile.Open(Path.Combine(_paths.SwiftKeyModelArchivePath, lang + ".zip"), ZipArchiveMode.Create);
            using var words = new StreamWriter(zip.CreateEntry("words.txt").Open());
            // Each line is a word, a tab, then a count. For the prefix he, the expected order
            // hello, help, health follows the counts 50, 30, 10 from high to low.
            words.Write("hello\t50\nhelp\t30\nhealth\t10\nthe\t100\n");
        }
        SwiftKeyStandIn_registerLicenseKey(TestKey);
    }

    public void Dispose()
    {
        _engine?.Dispose();
        Directory.Delete(_root, true);
    }

    [Fact]
    public void HasLanguage_MapsLanguageCodesToTheArchives()
    {
        var engine = NewEngine(TestKey);

        Assert.True(engine.HasLanguage("en-GB"));
        Assert.True(engine.HasLanguage("EN_gb"));
        Assert.True(engine.HasLanguage("en"));       // en -> en_US
        Assert.False(engine.HasLanguage("en-AU"));   // supported, but no archive
        Assert.False(engine.HasLanguage("zh"));      // no default culture
        // A code with no archive still returns a predictor, of the stub type.
        Assert.IsType<StubSwiftKeyWordPredictor>(engine.CreateWordPredictor("xx"));
    }

    [Fact]
    public async Task WordPredictor_PredictsByPrefixAndLearnsTrainedWords()
    {
        var engine = NewEngine(TestKey);
        using var predictor = engine.CreateWordPredictor("en-US");

        Assert.Equal(new[] { "hello", "help", "health" }, await Predict(predictor, "", "he"));

        // Training must store the sentence's words in lower case, learn that "are" follows
        // "zebras", and write the dynamic model under DynamicWorkingPath/en_US/dynamic.txt.
        await predictor.UpdateDynamicModel("Zebras are striped.");
        Assert.Equal(new[] { "zebras" }, await Predict(predictor, "", "zeb"));
        Assert.Equal("are", (await Predict(predictor, "zebras ", ""))[0]);
        Assert.Contains("zebras", File.ReadAllText(Path.Combine(_paths.DynamicWorkingPath, "en_US", "dynamic.txt")));
        Assert.Empty(_logger.Errors);
    }

    [Fact]
    public async Task CodesOwnKey_IsRefused()
    {
        var engine = NewEngine(CodeKey);
        using var predictor = engine.CreateWordPredictor("en-US");

        // With CodeKey no session opens, so predictions come back empty and the failure is logged
        // rather than thrown.
        Assert.Empty(await Predict(predictor, "", "he"));
        Assert.Contains(_logger.Errors, e => e.StartsWith("Failed to write to trainer"));
    }

    [Fact]
    public async Task SessionLoad_ReportsAModelSetTheEngineCannotLoad()
    {
        var sdk = NativeSdkFactory.CreateNativeSwiftkeySdk();
        using var session = await sdk.CreateSession(TestKey);
        using var missing = await sdk.CreateModelSetDescription(Path.Combine(_root, "missing.txt"));

        // Load on a description of a file that does not exist returns false.
        Assert.False(await session.Load(missing));
    }

    private SwiftKeyPredictionEngine NewEngine(string key) =>
        _engine = new(NativeSdkFactory.CreateNativeSwiftkeySdk(), _paths, _logger, new Unzip(), key);

    private static async Task<IReadOnlyList<string>> Predict(IWordPredictor predictor, string sentence, string word)
    {
        var result = new TaskCompletionSource<IReadOnlyList<string>>();
        // Asks for at most 3 predictions; TrySetResult ignores any later callback.
        predictor.GetPredictions(sentence, word, 3, list => result.TrySetResult(list));
        return await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private sealed class Paths(string root) : IBritezaSwiftkeyPathProvider
    {
        public string SwiftKeyModelArchivePath => Path.Combine(root, "SwiftKey");
        public string StaticWorkingPath => Path.Combine(root, "StaticModels");
        public string DynamicWorkingPath => Path.Combine(root, "DynamicModels");
        public string DesiredTempPath => root;
        public string SwiftKeyDefaultPunctuationFilePath => null;
    }

    private sealed class Logger : IBritezaPredictionLogger
    {
        public List<string> Errors { get; } = new();
        public void LogAndTrackError(string message) => Errors.Add(message);
        public void LogAndTrackError(Exception ex, string message) => Errors.Add(message + " " + ex);
    }

    private sealed class Unzip : IBritezaPredictionZipFileService
    {
        /// <summary>
        /// Extracts with the framework's ZipFile, then returns every extracted file path, including
        /// those in subfolders.
        /// </summary>
        public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken)
        {
            ZipFile.ExtractToDirectory(zipFilePath, extractPath);
            return Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories);
        }
    }
}
