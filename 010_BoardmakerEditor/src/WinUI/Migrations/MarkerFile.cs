using Boardmaker.Editor.Services.Files;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// A shared timestamp file under the app's own logs folder, used to let any
/// process belonging to this app tell whether another one of its processes has
/// recently acted on the same thing. Lifetime and what the timestamp proves
/// are entirely the reader's private convention, not something this class
/// imposes.
/// </summary>
internal sealed class MarkerFile
{
    private readonly string _path;

    public MarkerFile(string fileName) =>
        _path = Path.Combine(PathConfigFactory.LogsPath, fileName);

    /// <summary>Whether the marker exists and was written within <paramref name="lifetime"/>.</summary>
    public bool IsFresh(TimeSpan lifetime)
    {
        try
        {
            // Any I/O error counts as not fresh, so a reader falls back to treating the marker as
            // absent.
            return File.Exists(_path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(_path) < lifetime;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Creates the marker if it does not exist yet, returning whether this call
    /// wrote it.
    /// </summary>
    public bool TryClaim()
    {
        try
        {
            // The check and the write are separate steps, so two processes racing here can both
            // see no file and both report a claim.
            if (File.Exists(_path)) return false;
            File.WriteAllText(_path, DateTime.UtcNow.ToString("O"));
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Records "something just happened here," for any reader's own IsFresh window.</summary>
    public void Touch()
    {
        // Failures are ignored; a missed touch only makes the marker look older to readers.
        try { File.WriteAllText(_path, DateTime.UtcNow.ToString("O")); } catch { }
    }

    /// <summary>Removes the marker, returning whether this call actually deleted one.</summary>
    public bool Clear()
    {
        try
        {
            if (!File.Exists(_path)) return false;
            File.Delete(_path);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
