/*
 * Models a straight bar inside an owner Atom, placed by a center coordinate (Location) and a
 * Thickness along one axis and stretched across the owner's client area on the other. Top/Bottom
 * and Left/Right both measure along that one axis, so the same properties serve either
 * Orientation. Contains tests a point against the rectangle from ToRect, and Load and Save write
 * and read the orientation, thickness and location values as child elements, each carrying a value
 * attribute.
 */
using System;
using PelteMex.Core;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
  /// <summary>
  /// A class that manages a divider in a MessageWindow or other Atom.
  /// </summary>
  public class Divider
  {
    /// <summary>
    /// Save writes this element name, but Load does not check it and expects the navigator to
    /// already be on the divider element.
    /// </summary>
    public static string XmlNode_Object = "divider";

    /// <summary>
    /// This is added on every side in Contains; e.g. a vertical divider of Thickness 2 at Location
    /// 100 covers X 99 to 101, and a hit counts from 96 to 104.
    /// </summary>
    private const int NUDGE_WIDTH = 3;

    private Atom _owner;
    public int Thickness;
    public int Location;
    public Orientation Orientation;

    private string XmlNode_Version = "version";
    private string XmlNode_Orientation = "orientation";
    private string XmlNode_Thickness = "thickness";
    private string XmlNode_Location = "location";

    string XmlVersion = "1.0";

    public Divider(Atom owner)
    {
      _owner = owner;
      // Until Load or a caller sets them, the divider sits at -1 with zero thickness.
      Location = -1;
      Thickness = 0;
    }

    public bool Contains(System.Drawing.Point p)
    {
      return System.Drawing.Rectangle.Inflate(ToRect, NUDGE_WIDTH, NUDGE_WIDTH).Contains(p);
    }

    public int Top
    {
      // Integer division drops a pixel for odd thickness; for example, Thickness 5 at Location 100
      // gives Top 98 and Bottom 102.
      get { return Location - Thickness / 2; }
      set { Location = value + Thickness / 2; }
    }

    public int Bottom
    {
      get { return Location + Thickness / 2; }
      set { Location = value - Thickness / 2; }
    }

    public int Left
    {
      // These are aliases, because Location is the X for a vertical divider and the Y for a
      // horizontal one.
      get { return Top; }
      set { Top = value; }
    }

    public int Right
    {
      get { return Bottom; }
      set { Bottom = value; }
    }

    /// <summary>
    /// Convert the divider coordinates to a rectangle that reflects the
    /// current size/physical placement of the divider.
    /// </summary>
    public System.Drawing.Rectangle ToRect
    {
      get
      {
        Rectangle r = Rectangle.Empty;
        Rectangle clientRect = _owner.ClientRect;
        int halfThickness = Thickness / 2;
        // A vertical divider takes its X from Location and the owner's full client height; e.g.
        // Thickness 4 at Location 50 gives X 48 and Width 4.
        if (Orientation == Orientation.Vertical)
        {
          r.X = Location - halfThickness;
          r.Y = clientRect.Y;
          r.Width = Thickness;
          r.Height = clientRect.Height;
        }
        else
        {
          r.X = clientRect.X;
          r.Y = Location - halfThickness;
          r.Width = clientRect.Width;
          r.Height = Thickness;
        }
        return r;
      }
    }

    public void Invalidate()
    {
    }

    #region Loading and Save
    
    /// <summary>
    /// Load this divider from the given XML node.
    /// </summary>
    public void Load(XPathNavigator node)
    {
      // Child names are matched case-insensitively, so unknown elements are skipped and missing
      // ones leave the current field values in place.
      XPathNodeIterator nodeList = node.SelectChildren(XPathNodeType.Element);
      while (nodeList.MoveNext())
      {
        XPathNavigator current = nodeList.Current;
        string name = current.Name;
        string strValue = current.GetAttribute("value", string.Empty);
        if (name.Equals(XmlNode_Orientation, StringComparison.OrdinalIgnoreCase))
        {
          this.Orientation = (Orientation)(TextConverter.Enum(typeof(Orientation), strValue, Orientation.Vertical));
        }
        else if (name.Equals(XmlNode_Thickness, StringComparison.OrdinalIgnoreCase))
        {
          Thickness = TextConverter.Int(strValue, 0);
        }
        else if (name.Equals(XmlNode_Location, StringComparison.OrdinalIgnoreCase))
        {
          this.Location = TextConverter.Int(strValue, 0);
        }
      }
    }

    /// <summary>
    /// Write this divider to the given Xml Save writer.
    /// </summary>
    public void Save(XmlWriter writer)
    {
      writer.WriteStartElement(XmlNode_Object);
      // Load never reads this version attribute.
      writer.WriteAttributeString(XmlNode_Version, XmlVersion);
      Atom.WriteXmlValue(writer, XmlNode_Orientation, this.Orientation.ToString());
      Atom.WriteXmlValue(writer, XmlNode_Thickness, this.Thickness.ToString());
      Atom.WriteXmlValue(writer, XmlNode_Location, this.Location.ToString());
      writer.WriteEndElement();
    }

    #endregion
  }
}
