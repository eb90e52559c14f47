/*
 * Produces render data for one atom outside the normal screen pass. It temporarily moves the atom
 * to the origin at a uniform scale and optional size. It then draws the atom into a fresh
 * thumbnail context with everything invalidated and collects the queued updates. Finally it
 * restores the original transform.
 */
using Microsoft.Extensions.Logging;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.RenderData
{
    public class RenderDataGenerator : IRenderDataGenerator
    {
        private readonly ITextMeasurementService _textMeasurementService;

        public RenderDataGenerator(ITextMeasurementService textMeasurementService, ILogger<RenderDataGenerator> logger)
        {
            _textMeasurementService = textMeasurementService;

            logger.LogDebug("RenderDataGenerator created.");
        }

        public List<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, Size? resize)
        {
            Point previousAtomPosition = atom.Position;
            Size previousAtomSize = atom.Size;
            PointF previousAtomScale = atom.Scale;
            Point previousAtomOffset = atom.Offset;

            // Atoms with zero or negative width or height yield null rather than an empty list.
            if (previousAtomSize.Width <= 0
                || previousAtomSize.Height <= 0)
            {
                return null;
            }

            try
            {
                // Notifications stay suspended while the temporary transform is in place; the
                // finally block restores offset, scale, position and size and resumes them, even
                // if drawing throws.
                atom.MainWindow?.SuspendNotification();
                // The single scale factor is used on both axes, so 0.5 becomes (0.5, 0.5).
                atom.SetTransform(
                    Point.Empty,
                    new PointF(scale, scale),
                    null,
                    Point.Empty,
                    resize);

                var thumbnailDC = new AtomThumbnailDC(atom, _textMeasurementService);
                thumbnailDC.StartNewRenderCycle(AtomDC.InvalidateAll, null);
                atom.Draw(thumbnailDC);

                // The updates are collected before the finally block puts the original transform
                // back.
                return thumbnailDC.GetRenderUpdates();
            }
            finally
            {
                atom.SetTransform(
                    previousAtomOffset,
                    previousAtomScale,
                    null,
                    previousAtomPosition,
                    previousAtomSize);

                atom.MainWindow?.ResumeNotification();
            }
        }
    }
}
