/*
 * Keeps an optional symbol reference for each AtomImageType slot, plus a wrap mode, and picks and
 * sizes one of them for a control's current state. Load and Save write the slots to XML and read
 * them back: one wrap element, then one element for each filled slot, named "symRef" followed by
 * the slot's enum name. GetSymbolRefForState maps the state to a slot through GetStateIndex and
 * re-renders that slot's bitmap only when its valid flag is cleared or the integer scale has
 * changed. SetSymbolRef and the ImageWrap setter clear valid flags, so the next request rebuilds
 * the bitmap. AtomStyle is a plain holder of style settings with no logic.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using System.Linq;
using PelteMex.LWData;
using PelteMex.Core;
using ProjectSys;
using System.Drawing;

namespace PelteMex.Atom
{
  public class AtomStyle
  {
    public SmartSymLayout? SymLayout;
    public FontDescr Font;
    public Color? TextColor;
    public Color? TextBackgroundColor;
    public HorizontalJust? HorzJust;
    public VerticalJust? VertJust;
    public PelteMex.Themes.ThemeClassType? ThemeClass;
    public PelteMex.Themes.ThemeSubClassId? ThemeSubClassId;
    public PelteMex.Themes.ThemeProp ThemeProp;
  }

  public sealed class AtomImage : IDisposable
  {
    public const string XmlNode_Root = "atomimg";

    private const string XmlNode_Wrap = "wrap";
    private const string XmlAttr_Version = "version";
    private const string Xml_Version = "1.1";

    /// <summary>
    /// Parallel arrays indexed by AtomImageType and sized by _Max. A false entry in _isValid means
    /// that slot's bitmap must be re-rendered before it is returned.
    /// </summary>
    private readonly SymbolReference[] _symRef;
    private readonly bool[] _isValid;
    private AtomImageWrap _wrap = AtomImageWrap.Stretch;
    /// <summary>
    /// One scale pair is shared by all slots, so any scale change forces a re-render of whichever
    /// slot is requested next.
    /// </summary>
    private int _curScaleX = 1;
    private int _curScaleY = 1;

    public AtomImage()
    {
      _symRef = new SymbolReference[(int)AtomImageType._Max];
      _isValid = new bool[(int)AtomImageType._Max];
    }

    public AtomImage(string symId, MpsMediaCacheManager mediaMngr) : this()
    {
      SetSymbol(symId, AtomImageType.Normal, mediaMngr);
    }

    public AtomImage(XPathNavigator node, MpsMediaCacheManager mediaMngr) : this()
    {
      Load(node, mediaMngr);
    }

    public void SetSymbol(string symId, AtomImageType type, MpsMediaCacheManager mediaMngr)
    {
      SetSymbolRef(type, new SymbolReference(symId, 0, mediaMngr));
    }

    public string GetSymbolId(AtomImageType type)
    {
      if (type >= AtomImageType._Max)
        return null;

      if (_symRef[(int)type] == null)
        return null;

      return _symRef[(int)type].Identifier;
    }

    public AtomImageWrap ImageWrap
    {
      get { return _wrap; }
      // Every slot is invalidated because the wrap mode decides whether bitmaps are sized to the
      // target rectangle or to the symbol's native size.
      set { _wrap = value; for (int i = 0; i < (int)AtomImageType._Max; i++) _isValid[i] = false; }
    }

    /// <summary>
    /// References are cloned and set through SetSymbolRef, so the clone's valid flags stay false
    /// and it renders its own bitmaps on first use; its scale starts again at 1x1.
    /// </summary>
    public AtomImage Clone()
    {
      AtomImage clone = new AtomImage();

      clone._wrap = _wrap;

      for (int i = 0; i < (int)AtomImageType._Max; i++)
        clone.SetSymbolRef((AtomImageType)i, _symRef[i] != null ? _symRef[i].Clone() : null);

      return clone;
    }

    /// <summary>
    /// All slots are cleared first, so any slot absent from the XML ends up null. Element names are
    /// matched case-insensitively against "symRef" plus the enum name, and unmatched elements are
    /// skipped.
    /// </summary>
    public bool Load(XPathNavigator node, MpsMediaCacheManager mediaMngr)
    {
      for (int i = 0; i < (int)AtomImageType._Max; i++)
        _symRef[i] = null;

      string version = node.GetAttribute(XmlAttr_Version, string.Empty);

      XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);

      while (children.MoveNext())
      {
        XPathNavigator child = children.Current;

        string name = child.Name;
        string val = child.GetAttribute("value", string.Empty);

        if (string.Equals(name, XmlNode_Wrap, StringComparison.OrdinalIgnoreCase))
        {
          // Actual is passed to TextConverter.Enum as the fallback value for the wrap mode.
          _wrap = (AtomImageWrap)TextConverter.Enum(typeof(AtomImageWrap), val, AtomImageWrap.Actual);
          continue;
        }

        for (int i = 0; i < (int)AtomImageType._Max; i++)
        {
          if (string.Equals(name, string.Format("{0}{1}", "symRef", ((AtomImageType)i).ToString()), StringComparison.OrdinalIgnoreCase))
          {
            _symRef[i] = new SymbolReference(children.Current, mediaMngr);
            break;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// A null or empty nodeName falls back to the root element name. Empty slots are not written,
    /// which matches Load resetting them to null.
    /// </summary>
    public void Save(XmlWriter writer, string nodeName)
    {
      writer.WriteStartElement(!string.IsNullOrEmpty(nodeName) ? nodeName : XmlNode_Root);
      writer.WriteAttributeString(XmlAttr_Version, Xml_Version);

      Atom.WriteXmlValue(writer, XmlNode_Wrap, _wrap.ToString());

      for (int i = 0; i < (int)AtomImageType._Max; i++)
      {
        if (_symRef[i] != null)
          _symRef[i].Save(writer, string.Format("{0}{1}", "symRef", ((AtomImageType)i).ToString()));
      }

      writer.WriteEndElement();
    }

    public bool HasStateImage(Core.ControlState state)
    {
      return GetStateIndex(state) >= 0;
    }

    public SymbolReference GetSymbolRef(AtomImageType type)
    {
      if (type >= AtomImageType._Max)
        return null;

      return _symRef[(int)type];
    }

    /// <summary>
    /// Pressed or Hot, alone or combined with Scanning, selects that slot, and every other state
    /// selects Normal. If the chosen slot is empty it falls back to Normal, and -1 means Normal is
    /// empty too. For example, Hot with only Normal set returns the Normal index.
    /// </summary>
    private int GetStateIndex(Core.ControlState state)
    {
      int symRefIdx = 0;

      switch (state)
      {
        case Core.ControlState.Pressed:
        case Core.ControlState.Pressed | Core.ControlState.Scanning:
          {
            symRefIdx = (int)AtomImageType.Pressed;
            break;
          }
        case Core.ControlState.Hot:
        case Core.ControlState.Hot | Core.ControlState.Scanning:
          {
            symRefIdx = (int)AtomImageType.Hot;
            break;
          }
      }

      if (_symRef[symRefIdx] == null)
      {
        if (symRefIdx != (int)AtomImageType.Normal)
        {
          symRefIdx = (int)AtomImageType.Normal;
          if (_symRef[symRefIdx] == null)
            return -1;
        }
        else
          return -1;
      }

      return symRefIdx;
    }

    public SymbolReference GetSymbolRefForState(Rectangle rect, float scaleX, float scaleY, Core.ControlState state, out bool imageChanged)
    {
      imageChanged = false;

      int symRefIdx = GetStateIndex(state);
      if (symRefIdx < 0)
        return null;

      // Only Stretch converts the float scale into integer multipliers; other wrap modes render at
      // 1x1.
      int sx = 1, sy = 1;
      if (ImageWrap == AtomImageWrap.Stretch)
      {
        // only do optimal scaling if this atom image wraps its background
        Atom.GetOptimalImageScale(scaleX, scaleY, out sx, out sy, true);
      }

      if (!_isValid[symRefIdx] || sx != _curScaleX || sy != _curScaleY)
      {
        // Stretch renders to the target rectangle, and other wrap modes render at the symbol's
        // native size; both are multiplied by the integer scale. For example, native 32x32 with
        // sx=2 and sy=2 gives 64x64.
        int repW = rect.Width, repH = rect.Height;

        if (ImageWrap != AtomImageWrap.Stretch)
        {
          repW = _symRef[symRefIdx].NativeWidth;
          repH = _symRef[symRefIdx].NativeHeight;
        }

        _symRef[symRefIdx].InitBitmap(repW * sx, repH * sy, ImgSizeFlags.MaintainAspect, null);
        _isValid[symRefIdx] = true;

        _curScaleX = sx;
        _curScaleY = sy;

        imageChanged = true;
      }

      return _symRef[symRefIdx];
    }

    /// <summary>
    /// Returns false only when type is out of range. Assigning the reference the slot already holds
    /// leaves the valid flag alone, so no re-render follows.
    /// </summary>
    public bool SetSymbolRef(AtomImageType type, SymbolReference symRef)
    {
      if (type >= AtomImageType._Max)
        return false;

      if (symRef != _symRef[(int)type])
      {
        _symRef[(int)type] = symRef;
        _isValid[(int)type] = false;
      }

      return true;
    }

    /// <summary>
    /// Registers the identifier of each filled slot with the context's media manager under refPath.
    /// </summary>
    public void IncrementReferences(MpsContext context, string refPath)
    {
      for (int i = 0; i < (int)AtomImageType._Max; i++)
      {
        if (_symRef[i] != null)
        {
          context.MediaManager.AddReference(GetSymbolId((AtomImageType)i), refPath);
        }
      }
    }

    public void Dispose()
    {
      foreach (var sym in _symRef.Where(s => s != null))
      {
        sym.Dispose();
      }
    }
  }
}
