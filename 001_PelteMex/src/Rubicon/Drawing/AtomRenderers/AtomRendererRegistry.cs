/*
 * Registers the video, message window and text box renderers with AtomRendererFactory once per
 * process. The lock and flag make repeated or concurrent calls return without registering again.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    internal static class AtomRendererRegistry
    {
        private static readonly object Gate = new object();
        private static bool _registered;

        public static void RegisterApplicationRenderers()
        {
            lock (Gate)
            {
                if (_registered)
                    return;

                AtomRendererFactory.Register<Video, VideoRenderer>();
                AtomRendererFactory.Register<MessageWindow, MessageWindowRenderer>();
                AtomRendererFactory.Register<TextBox, TextBoxRenderer>();

                _registered = true;
            }
        }
    }
}
