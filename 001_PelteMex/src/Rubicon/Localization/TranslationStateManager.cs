using Autofac;

using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Localization;

/// <summary>
/// Owns the cascade that runs when the active string-resource language changes:
/// reset the translation cache, then invalidate every open app window so it redraws.
/// </summary>
public class TranslationStateManager
{
    private readonly ITranslationService _translationService;
    private readonly ILifetimeScope _lifetimeScope;

    /// <summary>
    /// Optional dependencies are resolved lazily at call-time from the
    /// <see cref="ILifetimeScope"/> rather than at construction time.
    /// </summary>
    public TranslationStateManager(
        ITranslationService translationService,
        ILifetimeScope lifetimeScope)
    {
        _translationService = translationService;
        _lifetimeScope = lifetimeScope;
    }

    /// <summary>
    /// Tells the translation service the language has changed (clears its cache),
    /// then invalidates every open app window so the UI redraws consistently.
    /// <see cref="IAppManagerUI"/> is optional and resolved inside the method body.
    /// </summary>
    public void SetCurrentLanguage(string languageId)
    {
        // The cache is reset before windows are invalidated, so the redraw reads strings for the
        // new language. The languageId argument is not used here.
        _translationService.ResetCache();

        IAppManagerUI appManagerUI = _lifetimeScope.ResolveOptional<IAppManagerUI>();
        if (appManagerUI is not null)
        {
            foreach (IMainWindowHost window in appManagerUI.OpenWindows)
            {
                // Windows that are null or have no main window are skipped.
                window?.MainWindow?.Invalidate();
            }
        }
    }
}
