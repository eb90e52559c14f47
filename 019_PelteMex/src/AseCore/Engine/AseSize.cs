/*
 * Holds a mutable width and height as doubles and reports itself as a value type. It supplies the
 * size members of AseSizePosType and can be built from a Size, another size or text such as
 * "640x480". It persists through the SizeF text form of TextConverter, so saved values keep only
 * float precision.
 */
using PelteMex.AseActionCommon;
using PelteMex.Core;
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.AseCore.Engine;

/// <summary>
/// Used as a size type class.
/// </summary>
[ActionAttr(null, "SizeClass_this_DescriptionKey", ActionCategory.SizePosition)]
public class AseSize : AseSizePosType, IComparable
{
    public double _width;
    public double _height;

    public override bool IsValueType => true;

    public AseSize()
    {
    }

    public AseSize(AseSize size)
    {
        _width = size._width;
        _height = size._height;
    }

    public AseSize(Size size)
    {
        _width = size.Width;
        _height = size.Height;
    }

    public AseSize(double width, double height)
    {
        _width = width;
        _height = height;
    }

    public AseSize(string valStr)
    {
        if (!string.IsNullOrEmpty(valStr))
        {
            // Splits on x, X or space into at most two parts, each parsed with int.Parse.
            // "640x480" gives 640 by 480, "800" sets only the width, and fractional text such as
            // "1.5x2" throws a FormatException. Null or empty text leaves both at 0.
            string[] strAr = valStr.Split(new char[] { 'x', 'X', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (strAr != null)
            {
                if (strAr.Length > 0)
                    _width = int.Parse(strAr[0]);
                if (strAr.Length > 1)
                    _height = int.Parse(strAr[1]);
            }
        }
    }

    [ActionAttr(true)]
    public int CompareTo(Object obj)
    {
        // Null, or anything that is not an AseSize, sorts after. Otherwise wider sizes sort later,
        // and sizes of equal width order by height.
        AseSize size = obj as AseSize;
        if (size == null)
            return 1;

        if (_width == size._width && _height == size._height)
            return 0;

        if (_width < size._width)
            return -1;

        if (_width == size._width && _height < size._height)
            return -1;

        return 1;
    }

    [ActionAttr(true)]
    public override string ToString()
    {
        return "Width: " + _width + "  Height: " + _height;
    }

    [ActionAttr(true)]
    public override AseType Clone()
    {
        return new AseSize(this);
    }

    [ActionAttr(true)]
    public override bool Load(XPathNavigator node, string valStr)
    {
        SizeF size = TextConverter.SizeF(valStr);
        _width = size.Width;
        _height = size.Height;
        return true;
    }

    [ActionAttr(true)]
    public override bool Save(XmlWriter writer, out string valStr, ref string className)
    {
        // Values narrow to float here, so very large or precise ones may not round-trip exactly.
        valStr = TextConverter.ToString(new SizeF((float)_width, (float)_height));
        return true;
    }

    [ActionAttr("NewSize0_DescriptionKey")]
    public static AseSize NewSize()
    {
        AseSize size = new AseSize();
        return size;
    }

    [ActionAttr("NewSize2_DescriptionKey")]
    public static AseSize NewSize([ActionParam("NewSize2_width_desc")] double width, [ActionParam("NewSize2_height_desc")] double height)
    {
        AseSize size = new AseSize(width, height);
        return size;
    }

    [ActionAttr("NewSize1_DescriptionKey")]
    public static AseSize NewSize([ActionParam("NewSize1_textValue_desc")] string textValue)
    {
        AseSize size = new AseSize(textValue);
        return size;
    }

    public static implicit operator Size(AseSize size)
    {
        // The cast truncates toward zero, so 10.9 by 4.2 becomes 10 by 4.
        return new Size((int)size._width, (int)size._height);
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

    public override AseSize Size
    {
        // Returns a new copy, so changing the result does not resize this object.
        get { return new AseSize(_width, _height); }
        set { _width = value.Width; _height = value.Height; }
    }

    public override void SetSize(double width, double height)
    {
        _width = width;
        _height = height;
    }

    public override void ChangeSize(double width, double height)
    {
        // Adds the deltas; nothing stops a dimension from going negative.
        _width += width;
        _height += height;
    }

    public override void ChangeSize(AseSize value)
    {
        _width += value._width;
        _height += value._height;
    }
}
