using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Shape to draw a Line.
    /// </summary>
    public class LineDrawShape : IDrawShape, IDisposable
    {
        /// Type of shape to be drawn in Draw OS.
        public ShapeDrawType Type { get { return ShapeDrawType.Line; } }

        /// <summary>
        /// Build a line shape
        /// </summary>
        /// <param name="start">starting coordinates</param>
        /// <param name="end">ending coordinates</param>
        /// <param name="color">The color.</param>
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Okay, complaining it's null." )]
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "Ah, complaining it is null after being checked?" )]
        public LineDrawShape(AtomPointF start, AtomPointF end, Color color) : this(start, end, new Pen(color, 1f, ThemeLineStyle.Solid)) { }

        /// <summary>
        /// Build a line shape
        /// </summary>
        /// <param name="x1">starting x coordinate</param>
        /// <param name="y1">starting y coordinate</param>
        /// <param name="x2">ending x coordinate</param>
        /// <param name="y2">ending x coordinate</param>
        /// <param name="pen">The pen.</param>
        public LineDrawShape(float x1, float y1, float x2, float y2, Pen pen) : this(new AtomPointF(x1, y1), new AtomPointF(x2, y2), pen) { }

        /// <inheritdoc/>
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0" )]
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1" )]
        public LineDrawShape(AtomPointF start, AtomPointF end, Pen pen)
        {
            // The pen may be null. Only the Color overload always supplies one, a solid pen one
            // unit wide.
            Start = start;
            End = end;
			Pen = pen;
        }

        /// <summary>
        /// Starting Position
        /// </summary>
        public AtomPointF Start { get; set; }

        /// <summary>
        /// Ending position
        /// </summary>
        public AtomPointF End { get; set; }

        public Pen Pen { get; set; }

        /// <inheritdoc/>
        public void Dispose()
        { }
    }
}
