/*
 * Describes a font by face name, point size and style flags, and converts to and from a
 * semicolon-separated name;size;style text form. Each property setter calls ClearFont before
 * storing a changed value, while the constructors and InitValues write the fields directly.
 * Equality and hashing use all three fields.
 */
using Common.Base.DataTypes;
using PelteMex.Core;
using System;
using System.Globalization;

namespace PelteMex.Atom;

public class FontDescr : IEquatable<FontDescr>
{
    private string _name;
    private float _ptSize;
    private AtomFontStyle _style;

    public string Name
    {
        get => _name;
        set
        {
            // The comparison ignores case under the current culture, so assigning "arial" over
            // "Arial" leaves the stored name as it was.
            if (!string.Equals(_name, value, StringComparison.CurrentCultureIgnoreCase))
            {
                ClearFont();
                _name = value;
            }
        }
    }
    public float PtSize
    {
        get => _ptSize;
        set
        {
            if (_ptSize != value)
            {
                ClearFont();
                _ptSize = value;
            }
        }
    }

    public AtomFontStyle Style
    {
        get => _style;
        set
        {
            if (_style != value)
            {
                ClearFont();
                _style = value;
            }
        }
    }

    public FontDescr()
    {
        //Do not set values because of the font descriptor is a member of Style and Style.DefaultStyle is a static field.
    }
    /// <summary>
    /// Fields are written directly here, bypassing the property setters and their ClearFont calls.
    /// </summary>
    public FontDescr(string face, float sz, AtomFontStyle fontStyle) => InitValues(face, sz, fontStyle);

    private void InitValues(string face, float sz, AtomFontStyle fontStyle)
    {
        _name = face;
        _ptSize = sz;
        _style = fontStyle;
    }

    ~FontDescr() => ClearFont();

    private void ClearFont()
    {
    }

    public void ResetFont()
    {
    }

    /// <summary>
    /// Size is written with the invariant culture, so SafelyParse, which parses with the invariant
    /// culture too, reads it back whatever the machine's decimal separator.
    /// </summary>
    public override string ToString() => _name + ";" + _ptSize.ToString(CultureInfo.InvariantCulture) + ";" + _style;

    /// <summary>
    /// Tolerates missing or bad parts. "Arial" gives Arial at size 10, Regular. "Arial;1.5" also
    /// falls back to size 10, because sizes below 2 are rejected, as is any size that fails to
    /// parse.
    /// </summary>
    public static FontDescr SafelyParse(string value, string defaultFont = "Veranda")
    {
        var s = value.Split(';');
        var fontName = s.Length > 0 ? s[0] : defaultFont;
        if (s.Length < 2 || !float.TryParse(s[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var fontSize) || fontSize < 2)
            fontSize = 10;

        AtomFontStyle fontStyle;
        if (s.Length < 3)
            fontStyle = AtomFontStyle.Regular;
        else
        {
            fontStyle = AtomFontStyle.Regular;
            var styles = s[2].Split(',');
            foreach (var style in styles)
            {
                var styleTrimmed = style.Trim();
                // Each trimmed style name is converted with Regular passed as the fallback value
                // and ORed into the result, so several comma-separated names combine.
                fontStyle |= (AtomFontStyle)TextConverter.Enum(typeof(AtomFontStyle), styleTrimmed, AtomFontStyle.Regular);
            }
        }

        return new FontDescr(fontName, fontSize, fontStyle);
    }

    public bool GetStyleAttribute(AtomFontStyle qStyle)
    {
        // A Regular style answers false for every queried flag.
        if (_style == AtomFontStyle.Regular)
            return false;

        return (_style & qStyle) == qStyle;
    }

    /// <summary>
    /// Writes through the Style property, so ClearFont runs only when the value actually changes.
    /// When clearing, Bold alone becomes Regular and Bold|Italic becomes Italic. When setting on a
    /// Regular style, the flag replaces Regular.
    /// </summary>
    public void SetStyleAttribute(AtomFontStyle attr, bool isOn)
    {
        var style = Style;

        if (isOn)
        {
            if (style == AtomFontStyle.Regular)
                style = attr;
            else
                style |= attr;
        }
        else
        {
            if (style == attr)
                style = AtomFontStyle.Regular;
            else
                style &= ~attr;
        }

        Style = style;
    }

    public bool Equals(FontDescr other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Names compare case-sensitively here, unlike the case-insensitive check in the Name
        // setter.
        return string.Equals(_name, other._name) && _ptSize.Equals(other._ptSize) && _style == other._style;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // The exact-type check means an instance of a derived class never equals a plain
        // FontDescr.
        return obj.GetType() == GetType() && Equals((FontDescr)obj);
    }

    public override int GetHashCode()
    {
        // Mixes the same three fields that Equals compares, so equal descriptors produce equal
        // hashes.
        var hashCode = _name != null ? _name.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ _ptSize.GetHashCode();
        hashCode = (hashCode * 397) ^ (int)_style;
        return hashCode;
    }
}
