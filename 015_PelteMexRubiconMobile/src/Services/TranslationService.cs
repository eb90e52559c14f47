using System.Collections.Concurrent;
using System.Globalization;
using Common.NetStandard.RubiconInterface;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Mobile.Services;

/// <summary>
/// The string tables are the page's: a string is translated by the page and kept until
/// <see cref="ResetCache"/> (strings with replacements are asked for each time). Until the page is
/// connected a string reads as its default text.
/// </summary>
public class TranslationService : ITranslationService
{
    private readonly ConcurrentDictionary<string, Task<string>> _cache = new();

    public void ResetCache()
    {
        _cache.Clear();
    }

    public Task<string> TranslateAsync(TranslatableString translatable)
    {
        if (!JsCallbackContext.Initialized)
            return Task.FromResult(translatable.ToString());

        if (translatable.Replacements is { Count: > 0 } || translatable.Key is null)
            return Ask(translatable);

        var key = translatable.Key;
        var task = _cache.GetOrAdd(key, _ => Ask(translatable));
        // A failed answer is not kept, so the next call asks again.
        task.ContinueWith(_ => _cache.TryRemove(new KeyValuePair<string, Task<string>>(key, task)), TaskContinuationOptions.NotOnRanToCompletion);
        return task;
    }

    /// <summary>
    /// Blocks until the page answers.
    /// </summary>
    public string Translate(TranslatableString translatable)
    {
        return TranslateAsync(translatable).GetAwaiter().GetResult();
    }

    public CultureInfo GetCultureInfo()
    {
        return CultureInfo.CurrentUICulture;
    }

    private static Task<string> Ask(TranslatableString translatable)
    {
        return JsCallbackContext.RunAsyncCallback<string>("translationService", translatable)!;
    }
}
