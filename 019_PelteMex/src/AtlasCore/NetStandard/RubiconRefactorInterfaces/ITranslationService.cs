/*
 * Translates TranslatableString values synchronously or asynchronously, reports its culture, and
 * can reset its cache.
 */
using System.Globalization;
using System.Threading.Tasks;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public interface ITranslationService
{
    void ResetCache();

    Task<string> TranslateAsync(TranslatableString translatable);

    string Translate(TranslatableString translatable);

    CultureInfo GetCultureInfo();
}
