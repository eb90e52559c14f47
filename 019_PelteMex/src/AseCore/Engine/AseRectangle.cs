/*
 * Holds a mutable rectangle as double x, y, width and height, and reports itself as a value type.
 * It supplies the position and size members of AseSizePosType. Position and Size come back as
 * fresh copies, but Rectangle comes back as this object itself. It is stored as text through the
 * RectangleF form of TextConverter, at float precision. Nothing keeps width or height
 * non-negative.
 */
using PelteMex.AseActionCommon;
using PelteMex.Core;
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.AseCore.Engine;

/// <summary>
/// Used as a rectangle class.
/// </summary>
[ActionAttr(null, "Rectangle_this_DescriptionKey", ActionCategory.SizePosition)]
public class AseRectangle : AseSizePosType, IComparable
{
    public double _x;
    public double _y;
    public double _width;
    public double _height;

    public override bool IsValueType => true;

    public AseRectangle()
    {
    }

    public AseRectangle(AseRectangle rect)
    {
        _x = rect._x;
        _y = rect._y;
        _width = rect._width;
        _height = rect._height;
    }

    public AseRectangle(Rectangle rect)
    {
        _x = rect.X;
        _y = rect.Y;
        _width = rect.Width;
        _height = rect.Height;
    }

    public AseRectangle(double x, double y, double width, double height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }

    [ActionAttr(true)]
    public int CompareTo(Object obj)
    {
        // Null, or anything that is not an AseRectangle, sorts after. Otherwise rectangles order
        // by width, then height, then x, then y; the chain stops at the first field that differs.
        AseRectangle rect = obj as AseRectangle;
        if (rect == null)
            return 1;

        if (_x == rect._x && _y == rect._y && _width == rect._width && _height == rect._height)
            return 0;

        int c = _width.CompareTo(rect._width);
        if (c == 0) c = _height.CompareTo(rect._height);
        if (c == 0) c = _x.CompareTo(rect._x);
        if (c == 0) c = _y.CompareTo(rect._y);
        return c;
    }

    [ActionAttr(true)]
    public override string ToString()
    {
        return "X: " + _x + "  Y: " + _y + "  Width: " + _width + "  Height: " + _height;
    }

    [ActionAttr(true)]
    public override AseType Clone()
    {
        return new AseRectangle(this);
    }

    [ActionAttr(true)]
    public override bool Load(XPathNavigator node, string valStr)
    {
        // Parsed values arrive as float and widen to double, and success is reported
        // unconditionally.
        RectangleF rect = TextConverter.RectangleF(valStr);
        _x = rect.X;
        _y = rect.Y;
        _width = rect.Width;
        _height = rect.Height;
        return true;
    }

    [ActionAttr(true)]
    public override bool Save(XmlWriter writer, out string valStr, ref string className)
    {
        // Values narrow to float, so very large or precise ones may not round-trip exactly.
        valStr = TextConverter.ToString(new RectangleF((float)_x, (float)_y, (float)_width, (float)_height));
        return true;
    }

    [ActionAttr("NewRectangle0_DescriptionKey")]
    public static AseRectangle NewRectangle()
    {
        AseRectangle rect = new AseRectangle();
        return rect;
    }

    [ActionAttr("NewRectangle1_DescriptionKey")]
    public static AseRectangle NewRectangle([ActionParam("NewRectangle1_rectangle_desc")] AseRectangle rectangle)
    {
        AseRectangle rect = new AseRectangle(rectangle);
        return rect;
    }

    [ActionAttr("NewRectangle4_DescriptionKey")]
    public static AseRectangle NewRectangle([ActionParam("NewRectangle4_x_desc")] double x, [ActionParam("NewRectangle4_y_desc")] double y,
        [ActionParam("NewRectangle4_width_desc")] double width, [ActionParam("NewRectangle4_height_desc")] double height)
    {
        AseRectangle rect = new AseRectangle(x, y, width, height);
        return rect;
    }

    public static implicit operator Rectangle(AseRectangle rect)
    {
        // Adding 0.5 before the truncating cast rounds positive values half up: 2.5 becomes 3 and
        // 2.4 becomes 2. Negative values still move toward zero, so -2.7 becomes -2.
        return new Rectangle((int)(rect._x + 0.5), (int)(rect._y + 0.5),
            (int)(rect._width + 0.5), (int)(rect._height + 0.5));
    }

    public override double Xpos
    {
        get { return _x; }
        set { _x = value; }
    }

    public override double Ypos
    {
        get { return _y; }
        set { _y = value; }
    }

    public override double Width
    {
        get { return _width; }
        set { _width = value; }
    }

    public override double Height
    {
        get { return _height; }
        set { _height = value; }
    }

    public override AsePosition Position
    {
        // A new object each time, so editing the returned position does not move the rectangle. To
        // move it, assign Position or call SetPosition.
        get { return new AsePosition(_x, _y); }
        set { _x = value._x; _y = value._y; }
    }

    public override AseSize Size
    {
        get { return new AseSize(_width, _height); }
        set { _width = value.Width; _height = value.Height; }
    }

    public override AseRectangle Rectangle
    {
        // Unlike Position and Size, this returns the object itself, so changes made through the
        // result affect this rectangle.
        get { return this; }
        set { _x = value._x; _y = value._y; _width = value._width; _height = value._height; }
    }

    public override void SetPosition(double x, double y)
    {
        _x = x;
        _y = y;
    }

    public override void MovePosition(double x, double y)
    {
        // The offsets move the corner and leave the size unchanged.
        _x += x;
        _y += y;
    }

    public override void MovePosition(AsePosition value)
    {
        _x += value._x;
        _y += value._y;
    }

    public override void SetSize(double width, double height)
    {
        _width = width;
        _height = height;
    }

    public override void ChangeSize(double width, double height)
    {
        // Adds the deltas to width and height; a negative delta larger than the size leaves a
        // negative dimension.
        _width += width;
        _height += height;
    }

    public override void ChangeSize(AseSize value)
    {
        _width += value._width;
        _height += value._height;
    }

    public override void SetRectangle(double x, double y, double width, double height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }
}
