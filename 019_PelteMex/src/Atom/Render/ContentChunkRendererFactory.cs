/*
 * Maps each ContentChunk type to a renderer type at registration, then builds a renderer for a
 * given chunk by reflection.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Atom.Render
{
    public static class ContentChunkRendererFactory
    {
        private static readonly Dictionary<Type, Type> Drawers = new Dictionary<Type, Type>();

        public static void Register<TChunk, TChunkRenderer>()
            where TChunk : ContentChunk
            where TChunkRenderer : IContentChunkRenderer<TChunk>
        {
            // Registering the same chunk type twice throws ArgumentException.
            Drawers.Add(typeof(TChunk), typeof(TChunkRenderer));
        }

        public static IContentChunkRenderer Create(ContentChunk chunk)
        {
            // Lookup uses the exact runtime type, so an unregistered subclass throws
            // KeyNotFoundException. The renderer needs a constructor that accepts the chunk.
            return (IContentChunkRenderer)Activator.CreateInstance(Drawers[chunk.GetType()], chunk);
        }
    }
}
