using System.IO;
using System.Threading.Tasks;
using Brevity;
using Common.NetStandard.Diagnostics;
using Microsoft.Extensions.Logging;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.NetStandard.BrevitySearch;

/// <summary>
/// Loads the Brevity language model (symbols, senses, tags and the lemmas of each language) from
/// the languages data folder.
/// </summary>
public class BrevityBase
{
    public const string ModelFileName = "Brevity.Data";

    private readonly ILogger _logger;
    private readonly IPathConfig _pathConfig;

    public BrevityBase(ILogger logger, IPathConfig pathConfig)
    {
        _logger = logger;
        _pathConfig = pathConfig;
    }

    /// <summary>
    /// Null until Init has loaded the model.
    /// </summary>
    public LanguageModel Model { get; private set; }

    public async Task Init(StartupProgress startupProgress)
    {
        string path = Path.Combine(_pathConfig.LanguagesDataPath, ModelFileName);
        if (!File.Exists(path))
            throw new FileNotFoundException("The language model was not found.", path);

        using var step = await startupProgress.CreateChild("Loading language model...").ConfigureAwait(false);
        var model = new LanguageModel(Path.GetFileNameWithoutExtension(path), _pathConfig.LanguagesDataPath, _logger);
        await Task.Run(() =>
        {
            model.LoadFromBinary(path, new SerializationContext(StorageMethodEnum.ClassicBinary) { LoadTagDefinitions = true }, step);
            model.InitializeAfterLoad();
            // Symbols are found by the labels of every language (SearchBoss.SearchSymbolForSymbol).
            model.CultureBoss.SetSymbolLanguages((Language[])null);
            model.SymbolBoss.SetAllSearchLabels(false, DictionaryStyleEnum.None, null);
        }).ConfigureAwait(false);
        Model = model;
        _logger.LogDebug("Language model loaded from {Path}.", path);
    }
}
