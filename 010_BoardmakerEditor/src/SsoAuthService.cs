namespace Boardmaker.Editor;

/// <summary>
/// Takes the sign-in callback (AppLinks.AuthCallbackUri) that the browser hands back to the app
/// after a single sign-on, and passes it to the sign-in that waits for it.
/// </summary>
public static class SsoAuthService
{
    /// <summary>
    /// Raised with the whole callback URI; its query carries the sign-in's result.
    /// </summary>
    public static event Action<Uri>? AuthCallbackReceived;

    public static bool IsAuthCallback(Uri uri)
        => string.Equals(uri.Scheme, AppLinks.Scheme, StringComparison.OrdinalIgnoreCase)
           && string.Equals(uri.Host, AppLinks.AuthHost, StringComparison.OrdinalIgnoreCase)
           && uri.AbsolutePath == AppLinks.AuthCallbackPath;

    public static void HandleAuthCallback(Uri uri)
    {
        AuthCallbackReceived?.Invoke(uri);
    }
}
