/*
 * Builds an application manager for parsing without a UI. The script engine, themes dictionary and
 * UI object are created once per instance and returned on every access. Every optional service
 * returns null, both product types are Unknown, DPI is fixed, and the hot-key calls report that
 * nothing was found, set or removed. The themes dictionary holds a single default theme, and
 * lookups fall back to that theme.
 */
using Common.NetStandard.Storage;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.Interfaces;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.ActivityConverter.Internal;

/// <summary>
/// Minimal <see cref="IAppMngr"/> so the AtomEngine's ATOM action scripts can be parsed
/// without standing up the full Rubicon application.
/// </summary>
internal sealed class HeadlessAppMngr : IAppMngr
{
    /// <summary>
    /// The engine is built with a null argument at field initialisation, so each manager owns its
    /// own engine instance.
    /// </summary>
    private readonly AseAtomEngine _scriptEngine = new(null);
    private readonly IThemesDictionary _themes = new HeadlessThemesDictionary();
    private readonly IAppManagerUI _appUi = new HeadlessAppManagerUI();

    public HeadlessAppMngr(ILogger logger)
    {
        Logger = logger;
    }

    public string CorrelationId { get; set; } = string.Empty;
    public string ProjectDisplayName { get; set; } = string.Empty;

    public ILogger Logger { get; }
    public IAppManagerUI AppUI => _appUi;
    public ISoundManager? SoundManager => null;
    public ITDXPlatformIntegrationService? BRITEZAPlatformIntegrationService => null;
    public Predictor? Predictor => null;
    public IThemesDictionary Themes => _themes;
    public AseAtomEngine ScriptEngine => _scriptEngine;
    public ISettingsCache? SettingsCache => null;
    public ProductType HostProduct => ProductType.Unknown;
    public IPerfEventMngr? PerfEventMngr => null;
    public ProductType Product => ProductType.Unknown;
    /// <summary>
    /// 96 is the standard logical DPI for 100% display scaling, so no scale factor is applied.
    /// </summary>
    public float DPI => 96f;
    public HotKeyList? HotKeyList => null;
    public IFileOperations? FileOperations => null;
    public IMediaServiceManager? MediaServiceManager => null;

    public HotKey? FindHotKey(SysButton btn) => null;
    /// <summary>
    /// This always fails: the out value is null and the result is false, whatever key or overwrite
    /// flag is passed.
    /// </summary>
    public bool SetHotKey(Keys keyCode, Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey? hotKey)
    {
        hotKey = null;
        return false;
    }

    public bool RemoveHotKey(HotKey hotKey) => false;

    public T? GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog => default;
}

/// <summary>
/// The dictionary is seeded in the constructor with one theme, which also becomes Default.
/// </summary>
internal sealed class HeadlessThemesDictionary : Dictionary<Guid, PelteMex.Themes.ITheme>, IThemesDictionary
{
    public HeadlessThemesDictionary()
    {
        var theme = new PelteMex.Rubicon.RubiconThemes.BmsDfltTheme(null);
        Add(theme.UniqueID, theme);
        Default = theme;
    }

    public PelteMex.Themes.ITheme Default { get; }

    /// <summary>
    /// An unknown ID returns Default instead of throwing, so every lookup gets a theme.
    /// </summary>
    public PelteMex.Themes.ITheme GetThemeOrDefault(Guid themeID) =>
        TryGetValue(themeID, out var theme) ? theme : Default;
}
