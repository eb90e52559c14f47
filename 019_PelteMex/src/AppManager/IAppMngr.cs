/*
 * Declares the application-wide service hub: logging, the UI contract, sound, media, file
 * operations, themes, the script engine, cached settings and performance events. It also gives the
 * product identity and screen scale, and owns the hot-key table with lookup by system button and
 * calls to add or remove keys.
 */
using AtlasBridge;
using Common.NetStandard.Storage;
using PelteMex.AseActionCommon;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.Interfaces;
using ProjectSys;
using Microsoft.Extensions.Logging;
using PelteMex.AseAtom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.AppManager
{
    public interface IAppMngr
    {
        ILogger Logger { get; }
        IAppManagerUI AppUI { get; }
        ISoundManager SoundManager { get; }
        ITDXPlatformIntegrationService BRITEZAPlatformIntegrationService { get; }
        Predictor Predictor { get; }
        IThemesDictionary Themes { get; }
        AseAtomEngine ScriptEngine { get; }
        ISettingsCache SettingsCache { get; }
        ProductType HostProduct { get; }
        IPerfEventMngr PerfEventMngr { get; }
        ProductType Product { get; }
        float DPI { get; }

        HotKey FindHotKey(SysButton btn);
        string CorrelationId { get; set; }
        string ProjectDisplayName { get; set; }
        HotKeyList HotKeyList { get; }
        IFileOperations FileOperations { get; }
        IMediaServiceManager MediaServiceManager { get; }

        /// <summary>
        /// Returns a bool, and hands back the resulting HotKey through the out parameter. overwrite
        /// is passed in by the caller alongside the key, modifiers and system button.
        /// </summary>
        bool SetHotKey(Keys keyCode, Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey hotKey);
        bool RemoveHotKey(HotKey hotKey);
        T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
    }
}
