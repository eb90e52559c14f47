/*
 * Hosts the app's web UI in a MAUI WebView backed by WebView2 on Windows and connects page script
 * with .NET in both directions. InitWebView sets the page source, creates the RubiconObject
 * dispatcher with JsInvoker as its way to run script, and subscribes to HandlerChanged. Once the
 * native WebView2 exists, OnHandlerChanged configures it and hooks the permission, message and
 * navigation events. Each successful navigation injects the bridge script, the launch file path
 * and the symbol editor URL, then hands JsInvoker to PipeClient. Incoming messages go to the
 * window handler first and otherwise to RubiconObject, and ShutdownWebView unhooks everything
 * before disposing the dispatcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using PelteMex.Rubicon.Diagnostics;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Extensions.Logging;
using Autofac;
using Boardmaker.Resources;
using Boardmaker.Editor.Services.IPC;

namespace Boardmaker.Editor
{
    public class MainPageHelper
    {
        protected MainPage mainPage;
        /// <summary>
        /// Static, so it is shared by every helper instance; SetupDevVariables fills it from the
        /// LOCAL_IP environment variable or DevServer.LocalUrl.
        /// </summary>
        protected static string mainWebViewDevUrl;
        bool _logEvent;
        string[] _eventsToLog;
        string[] _eventsToSkip;
        private const int LimitParameterLength = 200; // Don't print more than this number of characters of any individual parameter.
        protected const string SymbolEditorDir = "symbolEditor";
        protected const string SymbolEditorRelativePath = "symbolEditor/index.html";
        /// <summary>
        /// Created in InitWebView and set back to null by ShutdownWebView; while it is null,
        /// OnWebMessageReceived throws, and its own catch logs the failure.
        /// </summary>
        private RubiconObject _rubiconObj;
        private readonly ILifetimeScope _appScope;
        private readonly ILogger<MainPageHelper> _logger;
        private readonly ILogger _jsLogger;
        /// <summary>
        /// Used only to turn a message into a readable call description for debug logging.
        /// </summary>
        private readonly IObjectProxyTracker _proxyTracker;

        protected void SetupWebViewInterop()
        {
            mainPage.MainWebView.HandlerChanged += OnHandlerChanged;
        }

        protected void StopWebViewInterop()
        {
            mainPage.MainWebView.HandlerChanged -= OnHandlerChanged;
            CleanupWebViewInterop();
        }

        /// <summary>
        /// Defines invokeRubiconAction, which forwards its argument through
        /// window.chrome.webview.postMessage so it arrives in OnWebMessageReceived. It also sets
        /// the interopAvailable and platform globals. A navigation replaces the page's window
        /// globals, so OnNavCompleted injects this again after every successful load.
        /// </summary>
        protected const string BridgeFunctions = "function invokeRubiconAction(data){window.chrome.webview.postMessage(data);}window.interopAvailable=true;window.platform='windows'";

        protected const string WindowsAssetBasePath = "/Resources/wwwroot"; // map to the virtual "assets/" folder. Which folder it is desktop vs mobile

        #region Quickboard fields
        /// <summary>
        /// Assigned in OnHandlerChanged and cleared in CleanupWebViewInterop; JsInvoker refuses to
        /// run while it or its CoreWebView2 is null.
        /// </summary>
        private WebView2 _windowsWebView;
        #endregion Quickboard fields

        protected void SetupDevVariables()
        {
            // The fallback applies only when the variable is unset; a variable set to an empty
            // string is kept as it is.
            mainWebViewDevUrl = Environment.GetEnvironmentVariable("LOCAL_IP") ?? DevServer.LocalUrl;
        }

        protected static string GetLocalWebViewPath()
        {
            // MAUI WebView resolves source paths relative to the app package root, which in a sandboxed
            // WixMsix install lives under C:\Program Files\WindowsApps\<pkg>\. The leading "/" anchors at that root.
            return WindowsAssetBasePath + "/index.html";
        }

        protected static string GetSymbolEditorUrl()
        {
            // Yields "/Resources/wwwroot/symbolEditor/index.html", which OnNavCompleted passes to
            // the page.
            return WindowsAssetBasePath + "/" + SymbolEditorRelativePath;
        }

        protected async Task<string> JsInvoker(string input)
        {
            // The work is run on the main thread because a CoreWebView2 may only be used from the
            // UI thread that created it. ExecuteScriptAsync returns the script's result encoded as
            // JSON, so a string result comes back with its quotes.
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Throws before the handler has created the native view, and again after cleanup.
                if (_windowsWebView?.CoreWebView2 is not { } coreWebView2)
                    throw new InvalidOperationException("JsInvoker called without initialized webview.");
                return await coreWebView2.ExecuteScriptAsync(input);
            });
        }

        public MainPageHelper(MainPage mainPage, ILifetimeScope appScope)
        {
            this.mainPage = mainPage;
            this._appScope = appScope;
            _logger = appScope.Resolve<ILogger<MainPageHelper>>();
            _jsLogger = appScope.Resolve<ILogger<LogService>>();
            _proxyTracker = appScope.Resolve<IObjectProxyTracker>();
        }

        /// <summary>
        /// Initialize the WebView for all platforms. The WebView is responsible for displaying the UX for the application.
        /// </summary>
        public void InitWebView()
        {
            SetupMainPageWebViewSource();
            // Created before the events are hooked, so the first message received already has a
            // dispatcher to go to.
            _rubiconObj = new RubiconObject(JsInvoker, _appScope);

            SetupWebViewInterop();

            // Hide the loading overlay once the JS app signals it is ready
            UIStateService.WhenReady(() => mainPage.HideLoadingOverlay());
            UIStateService.SetTimeout(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Shut down the WebView
        /// </summary>
        /// <returns>Task</returns>
        public async Task ShutdownWebView()
        {
            _logger.LogTrace($"{nameof(MainPageHelper)}.{nameof(ShutdownWebView)}() called.");

            // Unhooking first means no new message can reach the dispatcher while it is being
            // disposed.
            StopWebViewInterop();

            // Do Dispose() of _rubiconObj on a background thread to avoid blocking the UI thread.
            await Task.Run(() =>
            {
                _rubiconObj?.Dispose();
            });
            // After this, late messages hit the null check in OnWebMessageReceived and are logged
            // rather than sent to a disposed object.
            _rubiconObj = null;
        }

        /// <summary>
        /// This function returns the path to an activity that was "double clicked" on to start the application.
        /// </summary>
        /// <returns>If anything goes wrong exactly null is returned. Otherwise there's no guarantee on the return value.</returns>
        public string? GetActivityPath()
        {
            try
            {
                // args[0] is the executable path, so args[1] is the first user argument; any
                // further arguments are ignored.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length < 2)
                {
                    return null;
                }
                else if (!File.Exists(args[1]))
                {
                    // Only the extension is logged at warning level; the full path appears only at
                    // debug level.
                    _logger.LogWarning("Launch argument is not an existing file; ignoring. Extension={Extension}.",
                        Path.GetExtension(args[1]));
                    _logger.LogDebug("GetActivityPath() - ignored argument: {Arg}", args[1]);
                    return null;
                }
                else
                {
                    _logger.LogInformation("Opening activity from command line. Extension={Extension}.",
                        Path.GetExtension(args[1]));
                    _logger.LogDebug("GetActivityPath() - ActivityPath={Path}", args[1]);
                    return args[1];
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetActivityPath() failed");
                return null;
            }
        }

        /// <summary>
        /// Load the local web view path.
        /// </summary>
        void SetupMainPageWebViewSource()
        {
            mainPage.MainWebView.Source = GetLocalWebViewPath();
        }

        async void OnHandlerChanged(object? sender, EventArgs e)
        {
            // A platform view that is not a WebView2 throws, and so does a null Handler, which
            // reports "<null>" as the type name.
            _windowsWebView = mainPage.MainWebView.Handler?.PlatformView is WebView2 webView2
                ? webView2
                : throw new InvalidOperationException(
                    $"WebView Handler is not WebView2: {mainPage.MainWebView.Handler?.PlatformView?.GetType().Name ?? "<null>"}");

            // CoreWebView2 stays null until this completes, so the settings and event hooks below
            // must come after it.
            await _windowsWebView.EnsureCoreWebView2Async();

            if (MauiProgram.EnableWebViewAutomation) _windowsWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
            // Disable drag and drop - prevents errant unsupported text/file drops
            _windowsWebView.AllowDrop = false;
            _windowsWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            _windowsWebView.CoreWebView2.Settings.IsReputationCheckingRequired = false;
            // CleanupWebViewInterop removes exactly these three handlers, so any handler added
            // here needs a matching removal there.
            _windowsWebView.CoreWebView2.PermissionRequested += OnPermissionRequested;
            _windowsWebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
            _windowsWebView.CoreWebView2.NavigationCompleted += OnNavCompleted;
        }

        void OnPermissionRequested(CoreWebView2 sender, CoreWebView2PermissionRequestedEventArgs args)
        {
            // Only microphone requests are answered; every other kind is left unhandled, so
            // WebView2 applies its default behaviour.
            if (args.PermissionKind == CoreWebView2PermissionKind.Microphone)
            {
                _logger.LogDebug("Granting WebView2 microphone permission request from {Uri}.", args.Uri);
                args.State = CoreWebView2PermissionState.Allow;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Log the details of a message from JavaScript.
        /// </summary>
        /// <param name="messageObject">Message sent from JS.</param>
        protected void LogEventDetails(JsMessage messageObject, string message)
        {
            if(!_logEvent || _eventsToLog is null || _eventsToSkip is null) return;

            if (messageObject is null)
            {
                if (_jsLogger.IsEnabled(LogLevel.Warning))
                {
                    _jsLogger.LogWarning("WebMessage failed to deserialize; Message=({Message}).",
                        WebMessageLogRedactor.RedactMessage(message));
                }
            }
            else if (_jsLogger.IsEnabled(LogLevel.Debug))
            {
                var messageDescr = messageObject.DescribeCall(_proxyTracker);
                // Because && binds tighter than ||, a description that matches a listed event is
                // logged even if it also matches the skip list; the skip list applies only under
                // "*". For example, with log ["*"] and skip ["Mouse"], every call is logged except
                // those whose description contains "Mouse".
                if (_eventsToLog.Any(x => messageDescr.Contains(x)) ||
                    _eventsToLog.Any(x => x == "*") && !_eventsToSkip.Any(x => messageDescr.Contains(x)))
                {
                    string paramDetail = FormatMessageParameters(messageObject);
                    _jsLogger.LogDebug("WebMessage: {MessageDescr} Parameters={Parameters}",
                        messageDescr, paramDetail);
                }
            }
        }

        /// <summary>
        /// Write a web navigation completed event to the log.
        /// </summary>
        protected void LogNavigationCompleted(WebNavigatedEventArgs args)
        {
            // Successful navigations log at Debug and any other result at Warning, so failures
            // show up at the default levels.
            _logger.Log(args.Result == WebNavigationResult.Success ? LogLevel.Debug : LogLevel.Warning,
                "WebView Navigation {Result}: {NavigationEvent} {Url}",
                args.Result, args.NavigationEvent, args.Url);
        }

        /// <summary>
        /// Format the parameters of a JsMessage for logging.
        /// </summary>
        static string FormatMessageParameters(JsMessage messageObject)
        {
            // A null message or an empty parameter array gives "[]"; two parameters give "[a, b]".
            return messageObject?.Parameters?.Length > 0
                ? "[" + string.Join(", ", messageObject.Parameters.Select(p => FormatMessageParameter(messageObject.MethodName, p))) + "]"
                : "[]";
        }

        /// <summary>
        /// Redacts methods with sensitive data, and removes new line characters and long strings from the parameters.
        /// </summary>
        static string FormatMessageParameter(string methodName, JsonElement p)
        {
            // For a JSON string element, ToString returns the raw text without quotes; other kinds
            // return their JSON text.
            string redacted = WebMessageLogRedactor.Redact(methodName, p.ToString() ?? "null");
            // int.Min keeps the range valid for short strings; a 250-character value keeps its
            // first 200. Newlines are escaped after cutting, so each one adds a character and the
            // result can exceed the limit.
            return redacted[..int.Min(redacted.Length, LimitParameterLength)].Replace("\n", "\\n");
        }

        async void OnWebMessageReceived(CoreWebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // Use JsonSerializer.Deserialize since we must serialize/deserialize to break the reference
            string message = args.WebMessageAsJson;
            try
            {
                JsMessage messageObject = JsonSerializer.Deserialize<JsMessage>(message)
                    ?? throw new InvalidOperationException("Message deserialized as null.");

                if (_logEvent)
                {
                    LogEventDetails(messageObject, message);
                }

                if (mainPage.WindowHandler is null)
                    throw new InvalidOperationException("WindowHandler not initialized.");

                // The window handler gets the first look; a true result means it has consumed the
                // message, and the dispatcher never sees it.
                if (mainPage.WindowHandler.HandleWindowMessage(messageObject))
                    return;

                if (_rubiconObj is null) throw new InvalidOperationException("Uninitialized _rubiconObj.");
                // The continuation may resume off the UI thread, which is harmless here because
                // nothing after the await touches the UI.
                await _rubiconObj.Invoke(messageObject).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // This catch keeps exceptions inside the async void handler, where they would
                // otherwise be raised on the synchronization context; the message text is redacted
                // before logging.
                _logger.LogError(e, "Failed to handle web message '{Message}'.",
                    WebMessageLogRedactor.RedactMessage(message));
            }
        }

        async void OnNavCompleted(CoreWebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
        {
            try
            {
                if (!args.IsSuccess)
                {
                    _logger.LogError("WebView2 failed to load content. Navigation failed with error: {WebErrorStatus}.",
                        args.WebErrorStatus);
                    return;
                }
                _logger.LogDebug("WebView2 Navigation completed: {HttpStatus}.", args.HttpStatusCode);
                await sender.ExecuteScriptAsync(BridgeFunctions);
                var activityPath = GetActivityPath();
                if (!string.IsNullOrWhiteSpace(activityPath))
                {
                    // Backslashes become forward slashes, so C:\Boards\a.x becomes C:/Boards/a.x.
                    // JsonSerializer then emits a quoted, escaped string literal that is safe to
                    // embed in the script.
                    activityPath = activityPath.Replace("\\", "/");
                    await sender.ExecuteScriptAsync("window.activityPath = " + JsonSerializer.Serialize(activityPath) + ";");
                }

                // Send the symbolEditorUrl to the JS app. This is used when a "Symbol Editor" is launched.
                string symbolEditorUrl = GetSymbolEditorUrl();
                await sender.ExecuteScriptAsync($"window.symbolEditorUrl = '{symbolEditorUrl}';");

                // Set up WebView2 message channel for buildInfo requests
                PipeClient.JsInvoker = JsInvoker;
                JsCallbackContext.SetInitialized();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "WebView2 navigation completed handler");
            }
        }

        void CleanupWebViewInterop()
        {
            try
            {
                // CoreWebView2 is still null if EnsureCoreWebView2Async never finished; in that
                // case only the fields are cleared.
                var coreWebView = _windowsWebView?.CoreWebView2;
                if (coreWebView is not null)
                {
                    coreWebView.PermissionRequested -= OnPermissionRequested;
                    coreWebView.WebMessageReceived -= OnWebMessageReceived;
                    coreWebView.NavigationCompleted -= OnNavCompleted;
                }
                _windowsWebView = null;
                PipeClient.JsInvoker = null;
            }
            catch (Exception e)
            {
                // Failures here are logged as warnings and not rethrown, so StopWebViewInterop and
                // ShutdownWebView still go on to dispose the dispatcher.
                _logger.LogWarning(e, "CleanupMainPageWebViewInterop encountered an error.");
            }
        }
    }
}
