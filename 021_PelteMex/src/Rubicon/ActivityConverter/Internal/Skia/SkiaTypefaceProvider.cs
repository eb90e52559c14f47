using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Resolves bundled Atlas font families for the headless Skia renderer.
/// </summary>
internal sealed class SkiaTypefaceProvider : IDisposable
{
    // Case-insensitive map keyed by font-file stem.
    private readonly Dictionary<string, SKTypeface> _byStem = new(StringComparer.OrdinalIgnoreCase);

    // The bundled ArialMT stem, otherwise any bundled face, otherwise
    // the platform default.
    private readonly SKTypeface _fallback;

    /// <summary>
    /// Null throws, and empty or missing directories are skipped. Earlier directories, and .ttf
    /// before .otf, win on a duplicate stem.
    /// </summary>
    public SkiaTypefaceProvider(IEnumerable<string> fontDirectories)
    {
        if (fontDirectories is null) throw new ArgumentNullException(nameof(fontDirectories));

        foreach (var directory in fontDirectories)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                continue;

            foreach (var file in Directory.EnumerateFiles(directory, "*.ttf", SearchOption.AllDirectories))
                AddFont(file);
            foreach (var file in Directory.EnumerateFiles(directory, "*.otf", SearchOption.AllDirectories))
                AddFont(file);
        }

        // On a miss TryGetValue leaves _fallback null, which the loop and ??= below then fill.
        if (!_byStem.TryGetValue("ArialMT", out _fallback!))
        {
            // No ArialMT in the bundle: any bundled face.
            foreach (var face in _byStem.Values)
            {
                _fallback = face;
                break;
            }
        }

        _fallback ??= SKTypeface.Default;
    }

    /// <summary>
    /// Matches the file stem, ignoring case. Null, empty or unknown names get the fallback.
    /// </summary>
    public SKTypeface Resolve(string? family)
        => !string.IsNullOrEmpty(family) && _byStem.TryGetValue(family, out var face) ? face : _fallback;

    private void AddFont(string path)
    {
        var stem = Path.GetFileNameWithoutExtension(path);
        if (_byStem.ContainsKey(stem))
            return; // first registration wins

        SKTypeface? face;
        // A failed load registers nothing, so a later file with this stem can still take it.
        try { face = SKTypeface.FromFile(path); }
        catch { return; } // unreadable font
        if (face is not null)
            _byStem[stem] = face;
    }

    public void Dispose()
    {
        foreach (var face in _byStem.Values)
            face.Dispose();
        _byStem.Clear();
    }
}
