namespace Boardmaker.Editor;

/// <summary>
/// The development server of the page's JavaScript app, on this machine at the port that
/// EditorModule gives the resources project.
/// </summary>
internal static class DevServer
{
    public const string LocalUrl = "http://localhost:8888";
}
