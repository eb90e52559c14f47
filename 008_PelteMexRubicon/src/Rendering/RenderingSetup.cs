using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.TextContentRenderers;

namespace PelteMex.Rubicon.Rendering;

/// <summary>Registers Rubicon/Atlas rendering implementations with the helper library's factories.</summary>
public static class RenderingSetup
{
    private static readonly object Gate = new();
    private static bool _initialized;

    /// <summary>Registers all renderer factories. Safe to call multiple times.</summary>
    public static void Initialize()
    {
        // The lock together with the flag keeps the factories from being registered twice when
        // several threads start at once.
        lock (Gate)
        {
            if (_initialized)
                return;

            RenderingAtomRendererRegistry.Register();
            ContentChunkRendererRegistry.Register();
            // Set only after both registrations return; if one of them throws, a later call tries
            // again.
            _initialized = true;
        }
    }
}
