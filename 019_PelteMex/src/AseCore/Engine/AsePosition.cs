/*
 * Holds a mutable two-dimensional point with double coordinates and reports itself as a value
 * type. It fills in the position members of AseSizePosType and can be built from a Point, another
 * position or text. It persists through the PointF text form of TextConverter, so saved
 * coordinates keep only float precision.
 */
using PelteMex.AseActionCommon;
using PelteMex.Core;
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.AseCore.Engine;

/// <summary>
/// Used as a position class.
/// </summary>
[ActionAttr(null, "PositionClass_this_DescriptionKey", ActionCategory.SizePosition)]
public class AsePosition : AseSizePosType, IComparable
{
    public double _x;
    public double _y;

    public override bool IsValueType => true;

    public AsePosition()
    {
    }

    public AsePosition(AsePosition pos)
    {
        _x = pos._x;
        _y = pos._y;
    }

    public AsePosition(Point pos)
    {
        _x = pos.X;
        _y = pos.Y;
    }

    public AsePosition(double x, double y)
    {
        _x = x;
        _y = y;
    }

    /// <summary>
    /// The text splits on comma or space into at most two parts, each parsed with int.Parse.
    /// "10,20" gives (10, 20), "7" sets only x, and a fractional value such as "1.5" throws a
    /// FormatException. Null or empty text leaves (0, 0).
    /// </summary>
    public AsePosition(string valStr)
    {
        if (!string.IsNullOrEmpty(valStr))
        {
            string[] strAr = valStr.Split(new char[] { ',', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (strAr != null)
            {
                if (strAr.Length > 0)
                    _x = int.Parse(strAr[0]);
                if (strAr.Length > 1)
                    _y = int.Parse(strAr[1]);
            }
        }
    }

    [ActionAttr(true)]
    public int CompareTo(Object obj)
    {
        // Null, or anything that is not an AsePosition, sorts after. Otherwise positions order by
        // x, then by y.
        AsePosition sp = obj as AsePosition;
        if (sp == null)
            return 1;

        if (_x == sp._x && _y == sp._y)
            return 0;

        if (_x < sp._x)
            return -1;

        if (_x > sp._x)
            return 1;

        return _y < sp._y ? -1 : 1;
    }

    [ActionAttr(true)]
    public override string ToString()
    {
        return "X: " + _x + "  Y: " + _y;
    }

    [ActionAttr(true)]
    public override AseType Clone()
    {
        return new AsePosition(this);
    }

    [ActionAttr(true)]
    public override bool Load(XPathNavigator node, string valStr)
    {
        PointF pt = TextConverter.PointF(valStr);
        _x = pt.X;
        _y = pt.Y;
        return true;
    }

    [ActionAttr(true)]
    public override bool Save(XmlWriter writer, out string valStr, ref string className)
    {
        // Coordinates are narrowed to float here, so large or very precise values may not
        // round-trip exactly.
        valStr = TextConverter.ToString(new PointF((float)_x, (float)_y));
        return true;
    }

    [ActionAttr("NewPosition0_DescriptionKey")]
    public static AsePosition NewPosition()
    {
        AsePosition pos = new AsePosition();
        return pos;
    }

    [ActionAttr("NewPosition2_DescriptionKey")]
    public static AsePosition NewPosition([ActionParam("NewPosition2_x_desc")] double x, [ActionParam("NewPosition2_y_desc")] double y)
    {
        AsePosition pos = new AsePosition(x, y);
        return pos;
    }

    [ActionAttr("NewPosition1_DescriptionKey")]
    public static AsePosition NewPosition([ActionParam("NewPosition1_textValue_desc")] string textValue)
    {
        AsePosition pos = new AsePosition(textValue);
        return pos;
    }

    public static implicit operator Point(AsePosition point)
    {
        // The cast truncates toward zero: (2.7, -2.7) becomes (2, -2), unlike the AseRectangle
        // conversion, which adds 0.5 first.
        return new Point((int)point._x, (int)point._y);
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

    public override AsePosition Position
    {
        // Returns this object itself, so changing the returned position moves this one. The setter
        // copies the coordinates instead of keeping the argument.
        get { return this; }
        set { _x = value._x; _y = value._y; }
    }

    public override void SetPosition(double x, double y)
    {
        _x = x;
        _y = y;
    }

    public override void MovePosition(double x, double y)
    {
        // Adds the offsets to the current coordinates rather than replacing them.
        _x += x;
        _y += y;
    }

    public override void MovePosition(AsePosition value)
    {
        _x += value._x;
        _y += value._y;
    }
}
