/*
 * Turns a DrawingPath into a list of drawable shapes, chiefly path-data strings in SVG syntax.
 * Draw walks the parts in order, appending move, line, arc and cubic commands to a shared
 * StringBuilder while recording the parts that contributed them. The local EndCurrentPath turns
 * that pending text into one PathDrawShape, whose bounds GetPathBounds unions from the recorded
 * parts. Start and close parts end the pending sub-path, nested groups recurse, and ellipses and
 * rectangles become standalone shapes. Every emitted shape carries the pen and brush given to
 * Draw.
 */
using System.Drawing;
using System.Text;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
 
namespace PelteMex.Rubicon.Drawing.Shapes;
 
internal static class DrawingPathDrawer
{
    public static List<IDrawShape> Draw(DrawingPath path, Pen? pen, Brush? brush)
    {
        List<IDrawShape> shapes = new();
        StringBuilder pathBuilder = new();
        List<IPathPart> currentParts = new();
 
        // Flushes the pending sub-path only when at least one segment part was recorded. It clears
        // both the text and the part list, so the next segment opens with "M" again.
        void EndCurrentPath()
        {
            if (currentParts.Count > 0)
            {
                shapes.Add(new PathDrawShape(pathBuilder.ToString(), pen, brush, GetPathBounds(currentParts)));
                currentParts.Clear();
                pathBuilder.Clear();
            }
        }
 
        foreach (IPathPart part in path.Parts)
        {
            // Parts of any type not matched below are skipped.
            switch (part)
            {
                // A start part only ends the previous sub-path. The next segment then opens with
                // "M" because the builder is empty.
                case StartPathPart:
                    EndCurrentPath();
                    continue;
                // Z closes the sub-path back to its first point before the sub-path is flushed as
                // its own shape.
                case ClosePathPart:
                    pathBuilder.Append("Z");
                    EndCurrentPath();
                    continue;
                case ArcPathPart arc:
                {
                    currentParts.Add(part);
                    // The start and end points lie on the ellipse inscribed in the arc's box, with
                    // angles in degrees. Example: box 0,0,100,50 with start 0 and sweep 90 gives
                    // centre (50,25), start (100,25) and end about (50,50), written as "M 100 25
                    // A50 25 0 0 1 50 50 ".
                    float cx = arc.X + arc.Width / 2f;
                    float cy = arc.Y + arc.Height / 2f;
                    double startX = cx + arc.Width / 2f * Math.Cos(arc.StartAngle * Math.PI / 180);
                    double startY = cy + arc.Height / 2f * Math.Sin(arc.StartAngle * Math.PI / 180);
                    double endX = cx + arc.Width / 2f * Math.Cos((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
                    double endY = cy + arc.Height / 2f * Math.Sin((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
                    // The first segment of a sub-path moves to its start point. Later segments
                    // draw a straight line from the previous end to it, so consecutive parts join
                    // up.
                    pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                    pathBuilder.Append(" ");
                    // The invariant culture keeps "." as the decimal separator. A culture using
                    // "," would write 12.5 as "12,5", which a path-data parser reads as two
                    // numbers.
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", startX);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", startY);
                    pathBuilder.Append(" A");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", arc.Width / 2f);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", arc.Height / 2f);
                    pathBuilder.Append(" 0 ");
                    // The large-arc flag is 1 only for sweeps beyond 180 degrees in either
                    // direction, and the sweep flag is 1 for positive sweeps. The rotation is
                    // always 0, so the radii stay aligned with the axes.
                    pathBuilder.Append(Math.Abs(arc.SweepAngle) > 180 ? "1" : "0");
                    pathBuilder.Append(arc.SweepAngle > 0 ? " 1 " : " 0 ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", endX);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", endY);
                    pathBuilder.Append(" ");
                    break;
                }
                // p1 is the start point, p2 and p3 are the control points and p4 is the end,
                // emitted as one cubic C command.
                case BezierPath bezier:
                    currentParts.Add(part);
                    pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p1.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p1.Y);
                    pathBuilder.Append(" ");
                    pathBuilder.Append("C");
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p2.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p2.Y);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p3.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p3.Y);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p4.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", bezier.p4.Y);
                    pathBuilder.Append(" ");
                    break;
                case LinePathPart line:
                    currentParts.Add(part);
                    pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                    pathBuilder.Append(" ");
                    // In path data, a coordinate pair after M or L with no letter of its own is an
                    // implicit line-to. So this writes the segment start and then its end, e.g. "M
                    // 0 0 10 5 ".
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", line.Start.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", line.Start.Y);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", line.End.X);
                    pathBuilder.Append(" ");
                    pathBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", line.End.Y);
                    pathBuilder.Append(" ");
                    break;
                // The clipping part's returned text is spliced in as it is, and the part still
                // counts toward the bounds.
                case ClippingPathPart clip:
                    currentParts.Add(part);
                    pathBuilder.Append(clip.DrawClippingPath(pen, brush));
                    break;
                // Nested paths are drawn recursively with the same pen and brush. Their shapes are
                // added at once, so they come before the still-pending path in the result.
                case PathPart group:
                    shapes.AddRange(Draw(group.Path, pen, brush));
                    break;
                // Ellipses and rectangles bypass the path text. They neither flush it nor count
                // toward its bounds.
                case EllipsePathPart ellipse:
                    shapes.Add(new EllipseDrawShape(ellipse.X, ellipse.Y, ellipse.Width, ellipse.Height, pen, brush));
                    break;
                case RectanglePathPart rectangle:
                    shapes.Add(new RectDrawShape(rectangle.Rect, pen, brush));
                    break;
            }
        }
 
        // Flushes a last sub-path that was never closed or restarted.
        EndCurrentPath();
        return shapes;
    }
 
    private static RectangleF GetPathBounds(IEnumerable<IPathPart> parts)
    {
        // Parts with no bounds are skipped. The union starts from the first bound, so the origin
        // is only included when a part covers it.
        List<RectangleF> allBounds = parts.Select(p => p.GetBounds()).Where(b => b != null).Select(b => b!.Value).ToList();
        // With no bounded parts the result is RectangleF.Empty.
        return allBounds.Count == 0 ? RectangleF.Empty : allBounds.Aggregate((bounds, bound) => RectangleF.Union(bounds, bound));
    }
}
