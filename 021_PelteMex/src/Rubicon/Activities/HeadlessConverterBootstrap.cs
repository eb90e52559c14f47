using System;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.ActivityConverter.Internal;
using PelteMex.Rubicon.Rendering;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Activities;

/// <summary>
/// Registers all statics for running conversion in a headless context
/// </summary>
public static class HeadlessConverterBootstrap
{
    /// <summary>
    /// Sets up the static <see cref="RenderingSetup"/> and <see cref="ImageFactory"/> along with its
    /// <see cref="ImageFactory.Logger">logger</see>.
    /// </summary>
    /// <param name="loggerFactory">The caller's logger factory; it creates the <see cref="ImageFactory"/> logger.</param>
    public static void InitializeConverterStatics(ILoggerFactory loggerFactory)
    {
        // Checked before any static is touched, so a failed call leaves nothing half registered.
        ArgumentNullException.ThrowIfNull(loggerFactory);
        RenderingSetup.Initialize();
        // Registers the Skia image type as the one the factory creates for this path.
        ImageFactory.Register<SkiaAtomImage>();
        ImageFactory.Logger = loggerFactory.CreateLogger(typeof(ImageFactory));
    }

    /// <summary>
    /// Sets up the static <see cref="RenderingSetup"/> and <see cref="ImageFactory"/> along with its
    /// <see cref="ImageFactory.Logger">logger</see>. Will also register a thumbnail generator in <see cref="ThumbnailGeneratorFactory"/>,
    /// if one is provided
    /// </summary>
    /// <param name="thumbnailGenerator">Optional, will be registered with <see cref="ThumbnailGeneratorFactory"/></param>
    /// <param name="loggerFactory">The caller's logger factory; it creates the <see cref="ImageFactory"/> logger.</param>
    public static void InitializeConverterStatics(IThumbnailGenerator thumbnailGenerator, ILoggerFactory loggerFactory)
    {
        InitializeConverterStatics(loggerFactory);
        // A null generator is allowed: the other statics are still set and no thumbnail generator
        // is registered.
        if (thumbnailGenerator != null)
            ThumbnailGeneratorFactory.Register(thumbnailGenerator);
    }
}
