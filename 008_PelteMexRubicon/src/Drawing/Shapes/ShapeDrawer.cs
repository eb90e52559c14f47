/*
 * Collects drawing requests as IDrawShape records in call order instead of painting them. Each
 * Draw method appends one record built from its arguments. DrawPath is the exception: it appends
 * every shape DrawingPathDrawer produces for the path, passing null for whichever of pen or brush
 * the overload lacks. GetShapeData hands back the collected list.
 */
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
 
namespace PelteMex.Rubicon.Drawing.Shapes;
 
public class ShapeDrawer
{
    /// <summary>
    /// Shapes stay in the order they were requested, and nothing in this class removes them.
    /// </summary>
    private readonly List<IDrawShape> _shapeData = new List<IDrawShape>();
 
    public void DrawLine(PointF start, PointF end, Color color)
    {
        _shapeData.Add(new LineDrawShape(start, end, color));
    }
 
    public void DrawLine(PointF start, PointF end, Pen pen)
    {
        _shapeData.Add(new LineDrawShape(start, end, pen));
    }
 
    public void DrawLine(float x1, float y1, float x2, float y2, Pen pen)
    {
        _shapeData.Add(new LineDrawShape(x1, y1, x2, y2, pen));
    }
 
    /// <summary>
    /// Font is not set by this overload.
    /// </summary>
    public void DrawText(string text, RectangleF rect, Color fill)
    {
        _shapeData.Add(new TextDrawShape() { Text = text, Rect = rect, TextColor = fill });
    }
 
    public void DrawText(string text, AtomFont font, RectangleF rect, Color fill)
    {
        _shapeData.Add(new TextDrawShape() { Text = text, Rect = rect, TextColor = fill, Font = font});
    }
 
    public void DrawRect(RectangleF rect, Pen outline)
    {
        _shapeData.Add(new RectDrawShape(rect, outline));
    }
 
    public void DrawRect(RectangleF rect, Brush fill)
    {
        _shapeData.Add(new RectDrawShape(rect, fill));
    }
 
    public void DrawRect(RectangleF rect, Pen outline, Brush fill)
    {
        _shapeData.Add(new RectDrawShape(rect, outline, fill));
    }
 
    public void DrawEllipse(RectangleF rect, Pen outline)
    {
        _shapeData.Add(new EllipseDrawShape(rect, outline));
    }
 
    public void DrawEllipse(RectangleF rect, Brush fill)
    {
        _shapeData.Add(new EllipseDrawShape(rect, fill));
    }
 
    public void DrawEllipse(RectangleF rect, Pen outline, Brush fill)
    {
        _shapeData.Add(new EllipseDrawShape(rect, outline, fill));
    }
 
    /// <summary>
    /// Outline only: the brush passed on is null, so the path shapes get no fill.
    /// </summary>
    public void DrawPath(DrawingPath path, Pen outline)
    {
        _shapeData.AddRange(DrawingPathDrawer.Draw(path, outline, null));
    }
 
    public void DrawPath(DrawingPath path, Brush fill)
    {
        _shapeData.AddRange(DrawingPathDrawer.Draw(path, null, fill));
    }
 
    public void DrawPath(DrawingPath path, Pen outline, Brush fill)
    {
        _shapeData.AddRange(DrawingPathDrawer.Draw(path, outline, fill));
    }
 
    public void DrawAtom(string atomId, List<AtomRenderData> renderData)
    {
        _shapeData.Add(new AtomDrawShape(atomId, renderData));
    }
 
    /// <summary>
    /// Returns the live list itself, not a copy. Later Draw calls keep adding to what the caller
    /// holds, and any change the caller makes affects this drawer.
    /// </summary>
    public List<IDrawShape> GetShapeData()
    {
        return _shapeData;
    }
}
