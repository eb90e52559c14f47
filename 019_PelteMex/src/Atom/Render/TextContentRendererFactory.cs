/*
 * Holds a single renderer type and builds it by reflection, passing the content to its
 * constructor.
 */
using System;

namespace PelteMex.Atom.Render
{
    public static class TextContentRendererFactory
    {
        private static Type _rendererType;

        public static void Register<T>() where T : ITextContentRenderer
        {
            // A later call replaces the type registered earlier.
            _rendererType = typeof(T);
        }

        public static ITextContentRenderer Create(TextContent content)
        {
            return (ITextContentRenderer) Activator.CreateInstance(_rendererType, content);
        }
    }
}
