/*
 * Fills the helper library's two renderer factories. Each content chunk type is mapped to the
 * renderer class that draws it, and one renderer is registered for whole text contents. Register
 * is called by RenderingSetup.Initialize, which holds a lock and sets a flag, so these
 * registrations run once per process.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers;

/// <summary>Registers Rubicon's ContentChunkRenderer implementations with the helper library.</summary>
internal static class ContentChunkRendererRegistry
{
    /// <summary>Registers the ContentChunkRenderer implementations.</summary>
    public static void Register()
    {
        // Each call pairs one chunk type with the renderer class the chunk factory uses for it.
        ContentChunkRendererFactory.Register<AtomChunk, AtomChunkRenderer>();
        ContentChunkRendererFactory.Register<CodeChunk, CodeChunkRenderer>();
        ContentChunkRendererFactory.Register<EndOfParaChunk, EndOfParaChunkRenderer>();
        ContentChunkRendererFactory.Register<ImageChunk, ImageChunkRenderer>();
        ContentChunkRendererFactory.Register<KeyChunk, KeyChunkRenderer>();
        ContentChunkRendererFactory.Register<SilenceChunk, SilenceChunkRenderer>();
        ContentChunkRendererFactory.Register<SlotButtonChunk, SlotButtonChunkRenderer>();
        ContentChunkRendererFactory.Register<SlotChunk, SlotChunkRenderer>();
        ContentChunkRendererFactory.Register<SpeechStyleChunk, SpeechStyleChunkRenderer>();
        ContentChunkRendererFactory.Register<SoundChunk, SoundChunkRenderer>();
        ContentChunkRendererFactory.Register<SpeechEffectChunk, SpeechEffectChunkRenderer>();
        ContentChunkRendererFactory.Register<SymButtonChunk, SymButtonChunkRenderer>();
        ContentChunkRendererFactory.Register<TabChunk, TabChunkRenderer>();
        ContentChunkRendererFactory.Register<TextChunk, TextChunkRenderer>();

        // The text content renderer goes to a separate factory and needs no chunk type as its key.
        TextContentRendererFactory.Register<TextContentRenderer>();
    }
}
