namespace Boardmaker.Editor;

/// <summary>
/// The URI scheme this app registers and launches with, and the auth callback
/// URI built from it.
/// </summary>
public static class AppLinks
{
    public const string Scheme = "boardmakereditor";
    public const string AuthHost = "auth";
    public const string AuthCallbackPath = "/callback";
    public const string AuthCallbackUri = $"{Scheme}://{AuthHost}{AuthCallbackPath}";
}
