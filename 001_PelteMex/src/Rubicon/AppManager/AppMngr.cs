/*
 * Holds the application-wide services, builds most of them in one staged asynchronous startup, and
 * tears some of them down on dispose. The constructor only stores injected dependencies.
 * InitializeAsync runs once: it ensures file paths, extracts archives, applies pending content
 * updates and opens LWDataManager. It then creates the settings cache, templates, script engine,
 * predictor, themes and design manager in that order, each under its own startup-progress child.
 * Properties filled during startup stay null until their stage runs. Hot keys live in one list
 * that SetHotKey, RemoveHotKey and FindHotKey all read and change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.NetStandard.Resources;
using Common.NetStandard.Storage;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.ContentUpdate;
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Settings;
using PelteMex.Rubicon.Templates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace PelteMex.Rubicon.AppManager
{
    public sealed class AppMngr : IAppMngr, IDisposable
    {
        private readonly IPathConfig _pathConfig;
        private readonly IPredictionService _predictionEngine;
        private readonly ILogger<AppMngr> _logger;
        private readonly IFilePathService _filePathService;
        private readonly IArchivesManager _archivesManager;
        private readonly IContentUpdateApplier _contentUpdateApplier;
        private readonly IContentUpdateService _contentUpdateService;
        /// <summary>
        /// Created during InitializeAsync, then stopped and cleared in Dispose.
        /// </summary>
        private SettingsChangeTracker _settingsChangeTracker;

        public ILogger Logger => _logger;

        #region IAppMngr

        public IThemesDictionary Themes { get; } = new ThemesDictionary();

        /// <summary>
        /// Exposes the concrete AppManagerUI through the interface type.
        /// </summary>
        IAppManagerUI IAppMngr.AppUI => AppUI;

        public AppManagerUI AppUI { get; set; }

        public IMediaServiceManager MediaServiceManager { get; set; }
        /// <summary>
        /// Null whenever MediaServiceManager is null.
        /// </summary>
        public ISoundManager SoundManager => MediaServiceManager?.SoundManager;

        public Predictor Predictor { get; set; }

        /// <summary>
        /// Set only by CreateScriptingEngine during InitializeAsync, so it is null before that
        /// stage.
        /// </summary>
        public AseAtomEngine ScriptEngine { get; private set; }

        public ISettingsCache SettingsCache { get; set; }

        public ProductType HostProduct => ProductType.Briteza; // host product is always BRITEZA

        public IPerfEventMngr PerfEventMngr { get; private set; }
        
        public ProductType Product { get; set; }

        public ITDXPlatformIntegrationService BRITEZAPlatformIntegrationService
            => BRITEZAPlatformIntegration.Service;

        /// <summary>
        /// Set only by InitializeAsync's last stage, so it is null until startup gets that far.
        /// </summary>
        public DesignManager DesignManager { get; private set; }
        
        /// <summary>
        /// Stays null for the Hmti product, because InitializeAsync skips the template stage there.
        /// </summary>
        public TemplateCache TemplateCache { get; set; }
        
        public float DPI { get; }

        public string CorrelationId { get; set; }
        
        public string ProjectDisplayName { get; set; }

        /// <summary>
        /// Returns the same list on every access, so hot keys added through SetHotKey stay
        /// visible on the next read.
        /// </summary>
        public HotKeyList HotKeyList { get; } = new HotKeyList();

        public IFileOperations FileOperations { get; }

        #endregion

        /// <summary>
        /// Only stores dependencies and builds the perf event manager. No file, data or service
        /// work happens until InitializeAsync.
        /// </summary>
        public AppMngr(ILogger<AppMngr> logger,
            AppManagerUI appManagerUi,
            IFileOperations fileOperations,
            IFilePathService filePathService,
            IMediaServiceManager mediaServiceManager,
            IPathConfig pathConfig,
            IPredictionService predictionService,
            IArchivesManager resourceProvider,
            IContentUpdateApplier contentUpdateApplier,
            IContentUpdateService contentUpdateService,
            IEnumerable<IPerfEventHandler> perfEventHandlers
        )
        {
            _logger = logger;
            AppUI = appManagerUi;
            FileOperations = fileOperations;
            _filePathService = filePathService;
            MediaServiceManager = mediaServiceManager;
            _pathConfig = pathConfig;
            _predictionEngine = predictionService;
            _archivesManager = resourceProvider;
            _contentUpdateApplier = contentUpdateApplier;
            _contentUpdateService = contentUpdateService;
            PerfEventMngr = new PerfEventMngr(perfEventHandlers);
        }

        /// <summary>
        /// Set only after every stage before it has completed. A run that throws part way leaves it
        /// false, so a later call starts over from the beginning.
        /// </summary>
        private bool _initialized;

        public async Task InitializeAsync(
            IServiceProvider serviceProvider,
            Common.NetStandard.Diagnostics.StartupProgress startupProgress,
            ProductType productType,
            bool isTestBuild)
        {
            // Throws once Dispose has run.
            ObjectDisposedException.ThrowIf(disposedValue, "AppMngr");

            // guard against double-init: on Android, Activity.OnCreate can be called multiple times
            // within the same process (configuration change, process restore) after Task.Run has
            // already completed. AppMngr is a singleton — running init again would try to re-open
            // LiteDB (locked by the first open) and corrupt shared settings state.
            if (_initialized)
            {
                _logger.LogWarning(
                    "[Startup] InitializeAsync called on an already-initialized AppMngr — skipping. " +
                    "This can happen on Android when the activity is recreated without the process terminating.");
                return;
            }
            // Resolved first because both LWDataManager.Open and the settings tracker take it.
            var userSettingsProvider = serviceProvider.GetRequiredService<IUserSettingsProvider>();

            _filePathService.EnsureFilePathsExists();

            Product = productType;

            // A failure here propagates and stops initialization. This differs from the
            // content-update step that follows.
            using (var progress = await startupProgress.CreateChild("Updating file resources...").ConfigureAwait(false))
            {
                await _archivesManager.ExtractArchives(_pathConfig.BoardmakerSharedDataPath, progress).ConfigureAwait(false);
            }

            using (var applyProgress = await startupProgress.CreateChild("Applying content updates...").ConfigureAwait(false))
            {
                // A failure here is logged and swallowed so startup continues with the stages
                // below.
                try
                {
                    await _contentUpdateApplier.ApplyPendingAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Pending content updates could not be applied and will be retried.");
                }
            }

            // Gets the parent progress object directly instead of a child scope.
            await LWDataManager.Open(_logger, _pathConfig, userSettingsProvider, isTestBuild, startupProgress).ConfigureAwait(false);

            // Created only after the data manager has opened.
            SettingsCache = new SettingsCache(this);

            // template cache
            if (productType != ProductType.Hmti)
            {
                using (await startupProgress.CreateChild("Initializing Templates...").ConfigureAwait(false))
                {
                    // The shared template path is listed before the user path.
                    TemplateCache = new TemplateCache(new[]
                    {
                        _pathConfig.SharedTemplatesPath, _pathConfig.UserTemplatesPath
                    }, true, Logger);
                    TemplateCache.Rebuild(true);
                }
            }

            using (await startupProgress.CreateChild("Initializing actions...").ConfigureAwait(false))
            {
                CreateScriptingEngine();
            }

            using (await startupProgress.CreateChild("Initializing prediction...").ConfigureAwait(false))
            {
                Predictor = new Predictor(_predictionEngine);
            }

            // The cast holds because Themes is get-only and initialized with a ThemesDictionary.
            using (await startupProgress.CreateChild("Initializing Themes...").ConfigureAwait(false))
            {
                ((ThemesDictionary)this.Themes).Initialize();
            }

            using (var progressChild = await startupProgress.CreateChild("Getting ready...").ConfigureAwait(false))
            {
                // DesignManager must exist before the settings tracker, which is constructed with
                // it.
                DesignManager = new DesignManager(this, _logger);

                _settingsChangeTracker = new SettingsChangeTracker(this, DesignManager, userSettingsProvider, _logger);
                _settingsChangeTracker.StartTrack();

                MediaServiceManager.StartService();

                var syncEngine = serviceProvider.GetRequiredService<ISyncEngine>();
                // Awaited, so startup does not move on until the sync engine has initialized.
                await syncEngine.Initialize().ConfigureAwait(false);

                // Trigger resolution of the activity store UI proxy notifier. The constructor
                // subscribes to activity-store events (CollectionChanged etc.) so that UI code
                // consuming the notifier from a DI-resolved service can subscribe to events
                // without itself being in the graph. Without this trigger the notifier may never
                // be constructed and the store-change plumbing remains dead code.
                _ = serviceProvider.GetRequiredService<PelteMex.Rubicon.Activities.Service.IActivityStoreUIProxyNotifier>();

                // Share our singleton AppMngr with the InputManager statics.
                PelteMex.Rubicon.Input.InputManager.AppMngr = this;
            }

            _initialized = true;

            // Must be resolved here — the constructor subscribes to all update service events.
            // Without this, SignalR pushed events (e.g. ContentUpdateAvailable) are silently
            // dropped because nothing ever subscribes to the notifier.
            serviceProvider.GetRequiredService<PelteMex.Rubicon.ContentUpdate.ContentUpdateUIProxyNotifier>();

            // Kick off the background update check now that SoundManager is set,
            // so the check notification can play the sound.
            _contentUpdateService.CheckForUpdatesInBackground();
        }

        /// <summary>
        /// The out value is always set. It is the new hot key when that key is added. When the
        /// combination is taken and overwrite is false, it is the existing key, the list is left
        /// unchanged and false is returned. Example: if Ctrl+S is already bound and overwrite is
        /// true, the old entry is removed, the new one is added and the method returns true.
        /// </summary>
        public bool SetHotKey(Keys keyCode, Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey hotKey)
        {
            hotKey = new HotKey(keyCode, modifiers, sysBtn);

            if (HotKeyList.Find(keyCode, modifiers) != null)
            {
                if (overwrite)
                {
                    HotKeyList.Remove(HotKeyList.Find(keyCode, modifiers));
                }
                else
                {
                    hotKey = HotKeyList.Find(keyCode, modifiers);
                    return false;
                }
            }

            HotKeyList.Add(hotKey);

            return true;
        }

        /// <summary>
        /// Returns whatever HotKeyList.Remove reports for this instance.
        /// </summary>
        public bool RemoveHotKey(HotKey hotKey)
        {
            return HotKeyList.Remove(hotKey);
        }

        public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog
        {
            // Delegates to AppUI, which throws when it has no dialog for the type.
            return AppUI.GetSystemDialog<T>(mainWindow);
        }

        public HotKey FindHotKey(SysButton btn)
        {
            // Looks up by system button rather than by key combination.
            return HotKeyList.Find(btn);
        }

        private void CreateScriptingEngine()
        {
            ScriptEngine = new AseAtomEngine(null);
        }

        #region IDisposable Support

        /// <summary>
        /// Stops Dispose from running twice and makes InitializeAsync throw after disposal.
        /// </summary>
        private bool disposedValue;
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _logger.LogDebug("[Shutdown] AppMngr disposing.");
                    // TemplateCache is null when startup skipped the template stage or never ran,
                    // hence the null-conditional calls.
                    TemplateCache?.Dispose();
                    _settingsChangeTracker?.StopTracking();
                    _settingsChangeTracker = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
