// Stands in for the Windows App SDK's WebView2 control (Microsoft.UI.Xaml.Controls.WebView2) and its
// CoreWebView2 (Microsoft.Web.WebView2.Core), which are not served here. There is no browser: the
// page "loads" at once, its posted messages come from the host (PostWebMessageAsJson), and every
// script the program runs in the page goes to ScriptOutput, a line each.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.UI.Xaml.Controls
{
    public class WebView2
    {
        public CoreWebView2? CoreWebView2 { get; private set; }

        public bool AllowDrop { get; set; } = true;

        /// <summary>
        /// Creates the core once; its navigation completes on the UI thread after the caller, which
        /// awaits this, has wired its events.
        /// </summary>
        public Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 is null)
            {
                var core = CoreWebView2 = new CoreWebView2();
                SynchronizationContext.Current!.Post(_ => core.CompleteNavigation(), null);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        public static TextWriter ScriptOutput { get; set; } = Console.Out;

        public CoreWebView2Settings Settings { get; } = new();

        public event Action<CoreWebView2, CoreWebView2PermissionRequestedEventArgs>? PermissionRequested;
        public event Action<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public event Action<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        /// <summary>
        /// Writes the script on one line; without a script engine its result is JSON null.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            ScriptOutput.WriteLine(javaScript.ReplaceLineEndings(" "));
            ScriptOutput.Flush();
            return Task.FromResult("null");
        }

        /// <summary>
        /// What the page's window.chrome.webview.postMessage(json) delivers.
        /// </summary>
        public void PostWebMessageAsJson(string webMessageAsJson)
            => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(webMessageAsJson));

        internal void CompleteNavigation()
            => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true, 200, CoreWebView2WebErrorStatus.Unknown));
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool IsReputationCheckingRequired { get; set; } = true;
    }

    public enum CoreWebView2PermissionKind { UnknownPermission, Microphone }

    public enum CoreWebView2PermissionState { Default, Allow, Deny }

    public enum CoreWebView2WebErrorStatus { Unknown }

    /// <summary>
    /// No page here asks for a permission, so the event that carries these is never raised.
    /// </summary>
    public class CoreWebView2PermissionRequestedEventArgs
    {
        public string Uri { get; init; } = "";
        public CoreWebView2PermissionKind PermissionKind { get; init; }
        public CoreWebView2PermissionState State { get; set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson)
    {
        public string WebMessageAsJson { get; } = webMessageAsJson;
    }

    public class CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int httpStatusCode, CoreWebView2WebErrorStatus webErrorStatus)
    {
        public bool IsSuccess { get; } = isSuccess;
        public int HttpStatusCode { get; } = httpStatusCode;
        public CoreWebView2WebErrorStatus WebErrorStatus { get; } = webErrorStatus;
    }
}
