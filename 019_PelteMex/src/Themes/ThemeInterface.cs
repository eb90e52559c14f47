using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using Common.Base.DataTypes;
using PelteMex.Core;

namespace PelteMex.Themes
{
    /// <summary>
    /// Helper methods for theme related color, border and text calculations.
    /// </summary>
    public static class IThemeHelper
    {
        #region State Color calculation functions

        /// <summary>
        /// Calc the color for a control based on the specified state.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="state"></param>
        public static Color StateColor(this Color color, ControlState state)
        {
            // if no state given to use, then return background
            switch (state)
            {
                // The plain states, checked or not, return the colour unchanged, before the
                // transparency test below; disabled states fall to the grey branch at the end.
                case ControlState.Normal:
                case ControlState.CheckedNormal:
                    return color;
            }
            // if color is transparent, then return it, indicating we show the
            // overall background?
            if (color.A == 0)
                return color; // none

            // Pressed states move lightness by 0.1 toward the middle: L 0.5 becomes 0.4, while L
            // 0.05 becomes 0.15 because it cannot go darker.
            if (state == ControlState.Pressed || state == ControlState.CheckedPressed)
            {
                ColorHSL hslColor = new ColorHSL(color);
                // fill background with darker color if background is itself 
                // lighter, and vice versa
                if (hslColor.L > .1f)
                    hslColor.L -= .1f;
                else
                    hslColor.L += .1f;
                // The darkening and lightening branches keep lightness inside 0..1 for any input,
                // so ToColor receives a value in range.
                color = hslColor.ToColor();
            }
            else if (state == ControlState.Hot || state == ControlState.CheckedHot)
            {// a hovered control, checked or not, gets the color's light.
                ColorHSL hslColor = new ColorHSL(color);
                // fill background with lighter color unless background is already light
                if (hslColor.L < .9f)
                    hslColor.L += .1f;
                else
                    hslColor.L -= .1f;
                color = hslColor.ToColor();
            }
            else if (state == ControlState.Focus || state == ControlState.HoverFocus)
            {
                // Blends each channel four parts white to one part colour: R 0 gives (0+1020)/5 =
                // 204, and R 255 stays 255. Alpha is kept.
                int bias = 4;
                color = Color.FromArgb(color.A,
                    (color.R + bias * 255) / (bias + 1),
                    (color.G + bias * 255) / (bias + 1),
                    (color.B + bias * 255) / (bias + 1));
            }
            else
            {
                // Any other state turns the colour grey at its lightness: L 0.5 gives (int)127.5 =
                // 127 in each channel.
                ColorHSL hslColor = new ColorHSL(color);
                int val = (int)(hslColor.L * 255);
                color = Color.FromArgb(hslColor.A, val, val, val);
            }
            return color;
        }

        #endregion

        /// <summary>
        /// For a given rect, and border width, calc what the internal rect is.
        /// We make sure the maximum border width extends to the indicated rect.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="borderWidth"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void AdjustBorderRect(Rectangle rect, int borderWidth, out int x, out int y, out int width, out int height)
        {
            // Integer division, so width 3 gives an inset of 1 and width 1 gives 0.
            int halfBorderWidth = borderWidth / 2;
            int dblBorderWidth = borderWidth;
            // An even, non-zero width shrinks the size by one extra pixel: width 2 gives x+1 and
            // size-3, width 3 gives x+1 and size-3, width 0 leaves the rect as it is.
            if (borderWidth != 0 && borderWidth % 2 == 0)
                dblBorderWidth++;

            x = rect.X + halfBorderWidth;
            y = rect.Y + halfBorderWidth;
            width = rect.Width - dblBorderWidth;
            height = rect.Height - dblBorderWidth;
        }

        /// <summary>
        /// Calculate the text formatting by calling GetFontXXX methods
        /// and getting the formatting (style, size, color) for each 
        /// setting. If nothing is set, then we use the theme settings at 
        /// the root level.
        /// </summary>
        /// <param name="theme"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static TextFormatting GetTextFormatting(ITheme theme, ThemeProp prop, ThemeProp overrideProps)
        {
            // if no text props, just return the default text formatting
            // for the theme
            if (prop == null && overrideProps == null)
                return theme.DefaultTextFormatting;
            else if (prop == null && overrideProps != null)
            {
                // With only an override given, it becomes the base and the override is cleared, so
                // its values are not applied twice.
                prop = overrideProps;
                overrideProps = null;
            }

            // theme is only used when both props are null; prop is never null from here on.
            FontDescr font = new FontDescr(prop.GetFontFamily(overrideProps),
                prop.GetFontSize(overrideProps),
                prop.GetFontStyle(overrideProps));

            Color fgColor = prop.GetFontColor(overrideProps);
            Color bgColor = prop.GetFontBgColor(overrideProps);

            return new TextFormatting(font, fgColor, bgColor);
        }
    }

    /// <summary>
    /// Used to associated each class or class with unique ids that
    /// we can use to reference image collections and other items
    /// specific to a sub class.
    /// </summary>
    public struct ThemeSubClassId
    {
        public ThemeSubClassGroup Group;
        public int SubGroupId;
        public int SubClassId;

        public ThemeSubClassId(ThemeSubClassGroup group, int subGroupId, int subClassId)
        {
            Group = group;
            SubGroupId = subGroupId;
            SubClassId = subClassId;
        }

        /// <summary>
        /// A subclass in the group's first sub group.
        /// </summary>
        public ThemeSubClassId(ThemeSubClassGroup group, int subClassId = 0) : this(group, 0, subClassId)
        {
        }
    }

    /// <summary>
    /// A simple collection that allows one to walk through the list
    /// referenced populated in initialization.
    /// </summary>
    public class ThemeIndexCollection<T> : IThemeIndexCollection<T> where T : class
    {
        /// <summary>
        /// The list we reference
        /// </summary>
        protected List<T> _list;

        /// <summary>
        /// Called by derived classes that need to use the ctor to initialize the collection
        /// </summary>
        /// <param name="list"></param>
        public ThemeIndexCollection(List<T> list)
        {
            // Stores the caller's list, not a copy, so later changes to that list show through
            // Count and the indexer.
            _list = list; // keep reference
        }

        /// <summary>
        /// Return number of items in the collection
        /// </summary>
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Return the enumerator for the underlying list
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Get references to the item at the specified idx in the list of images.
        /// If the idx is out of range, then it will do its best to return a valid
        /// item.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public T this[int idx]
        {
            get
            {
                // An index out of range falls back to item 0, or to null when the list is empty;
                // it never throws.
                if (idx < 0 || idx >= _list.Count)
                {
                    if (_list.Count > 0)
                        idx = 0;
                    else
                        return null;
                }
                return _list[idx];
            }
        }
    }

    /// <summary>
    /// Used to save variation info for this theme color
    /// </summary>
    public class ThemeColorVariation
    {
        public int PercChange;
        public Color Color;
        public ThemeColorVariation(Color color, int percChange)
        {
            Color = color;
            PercChange = percChange;
        }
    }

    /// <summary>
    /// Represents a color seen in the theme.  It will determine shade & tint variations
    /// for this color.
    /// </summary>
    public class ThemeColor
    {
        /// <summary>
        /// With 7 variations a mid-lightness colour gets 4 lighter and 3 darker entries (dIdx = 7/2
        /// = 3).
        /// </summary>
        protected const int _dfltNumVariations = 7;

        /// <summary>
        /// Only the named constructor sets this. With the parameterless constructor it stays 0, so
        /// SetColor creates an empty array.
        /// </summary>
        protected int _numVariations;
        protected Color _color;
        protected ThemeColorVariation[] _variationArray;
        protected VariationCollection _variations;

        protected string _name;

        public string Name { get { return _name; } }
        /// <summary>
        /// Return the color defined for this object
        /// </summary>
        public Color Color { get { return _color; } }

        /// <summary>
        /// Return the color indicated at the specified index.  This is a convenience
        /// method on top of accessing the color directly from the variation collection.
        /// Idx val is relative to the color, so a value of zero results in the color
        /// defined for this object, a value of 1 results in the first variation, and so on.
        /// </summary>
        /// <param name="clrIdx"></param>
        public Color this[int clrIdx]
        {
            get
            {
                // +1 because 0 is the base color
                if (clrIdx == 0)  // return base color?
                    return _color;
                // Index 1 maps to _variationArray[0]. A negative index or one past the end returns
                // the base colour, not an exception.
                clrIdx--;

                if (clrIdx < 0 || clrIdx >= _variationArray.Length)
                    return _color;
                return _variationArray[clrIdx].Color;
            } 
        }

        /// <summary>
        /// Return all the variations for the defined color.
        /// </summary>
        public VariationCollection Variations { get { return _variations; } }

        /// <summary>
        /// Creates the collection used to access the variations of this color.
        /// </summary>
        public ThemeColor()
        {
            // Made before any colour is set; the collection reads the owner's array on each
            // access, so it sees later recalculations.
            _variations = new VariationCollection(this);
        }

        public ThemeColor(string name, Color color) : this()
        {
            _name = name;
            _numVariations = _dfltNumVariations;
            SetColor(color);
        }

        /// <summary>
        /// Save color and calculate variations based on it
        /// </summary>
        /// <param name="color"></param>
        protected void SetColor(Color color)
        {
            _color = color;

            // The array is created only once; after that its length stays fixed and each new
            // colour overwrites the entries in place.
            if (_variationArray == null)
                _variationArray = new ThemeColorVariation[_numVariations];

            CalcVariations();
        }

        /// <summary>
        /// Calc the variations for this color. The goal is to calc a collection of variations
        /// that look similar to flare variations.
        /// </summary>
        protected void CalcVariations()
        {
            // hslColor is reused and its L is overwritten for each variation; hue and saturation
            // stay the same.
            ColorHSL hslColor = new ColorHSL(_color);

            // This indicates how much darker/lighter this color will get, so if the value were 
            // .2, then a base color ofL=.3 would result in a +-20% change, so range of .1 to .5
            float minChange = .05f;
            // These ranges are fractions of the distance moved toward white for the lighter
            // entries, or toward black for the darker ones.
            float maxChange = .8f;
            float minChangeDark = .05f;
            float maxChangeDark = .5f;

            // If the value is almost completely dark, we change our max light
            float origL = hslColor.L;
            float newL;

            int dIdx, lIdx;
            int numVariations = _variationArray.Length;

            // colors with L < .1 only get lighter variations, up to 50%
            if (hslColor.L < .1f)
            {
                // For very dark colours every slot is lighter, with at most half of the distance
                // to white.
                lIdx = numVariations;
                dIdx = 0;
                maxChange = .5f;
            }
            else if (hslColor.L > .9f)
            {
                // For very light colours every slot is darker, using the 0.05 to 0.5 range.
                lIdx = 0;
                dIdx = numVariations;
            }
            else
            {
                // Mid colours split the slots, with the extra slot going to the lighter side. Both
                // ranges start at 0.2 here so the nearest entries differ from the base colour in a
                // visible way.
                dIdx = numVariations / 2;
                lIdx = (numVariations - dIdx);
                minChange = minChangeDark = .2f;
            }

            // First we calc the lighter variations
            float oldL = origL;
            // Lighter entries come first in the array, followed by the darker ones.
            int outIdx = 0;
            if (lIdx > 0)
            {
                float diff = maxChange - minChange;
                // Example for a mid colour: (0.8-0.2)/4 = 0.15, which is already a 0.05 step. A
                // remainder would lift it to the next 0.05 step, for example 0.12 becomes 0.15.
                // Float remainders can also round an exact value up one step.
                float incAmount = diff / lIdx;
                // change to percent if not so
                if (incAmount % .05f > 0)
                {
                    incAmount += .05f;
                    incAmount -= incAmount % .05f;
                }
                // Counts down so the lightest entry is stored first: steps 0.65, 0.5, 0.35, 0.2.
                // For L 0.5 the first gives 0.5+0.5*0.65 = 0.825, with PercChange 65.
                for (int idx = lIdx - 1; idx >= 0; idx--)  // walk in reverse direction
                {
                    float chgIdx = minChange + (incAmount * idx);
                    newL = (oldL + (1 - oldL) * chgIdx);
                    hslColor.L = newL;
                    _variationArray[outIdx++] = new ThemeColorVariation(hslColor.ToColor(),
                        (int)(chgIdx * 100));
                }
            }

            // Then the darker variations
            if (dIdx > 0)
            {
                float diff = maxChangeDark - minChangeDark;
                // With 3 darker slots the step is (0.5-0.2)/2 = 0.15, giving 0.2, 0.35, 0.5. With
                // dIdx 1 this divides by zero; in float that gives infinity, not an exception.
                float incAmount = diff / (dIdx - 1);
                // change to percent if not so
                if (incAmount % .05f > 0)
                {
                    incAmount += .05f;
                    incAmount -= incAmount % .05f;
                }
                for (int idx = 0; idx < dIdx; idx++)
                {
                    float chgIdx = minChangeDark + (incAmount * idx);
                    // Scales lightness toward black: L 0.5 with step 0.2 gives 0.4, stored as
                    // PercChange -20.
                    newL = (oldL * (1 - chgIdx));
                    hslColor.L = newL;
                    _variationArray[outIdx++] = new ThemeColorVariation(hslColor.ToColor(),
                        (int)(chgIdx * -100));
                }
            }
        }

        /// <summary>
        /// Used to get the variations for this theme color
        /// </summary>
        public class VariationCollection
        {
            private ThemeColor _owner;

            /// <summary>
            /// Our collection is created based on variations array, so that array
            /// should already be allocated
            /// </summary>
            /// <param name="owner"></param>
            internal VariationCollection(ThemeColor owner)
            {
                _owner = owner;
            }

            public ThemeColorVariation this[int variationIdx]
            {
                get
                {
                    // Indexes are clamped into the valid range rather than rejected; null is
                    // returned only when the array is empty.
                    if (variationIdx < 0)
                        variationIdx = 0;
                    if (variationIdx >= _owner._variationArray.Length)
                    {
                        if (_owner._variationArray.Length == 0)
                            return null;
                        variationIdx = _owner._variationArray.Length - 1;
                    }
                    return _owner._variationArray[variationIdx];
                }
            }
        }
    }

    /// <summary>
    /// This is a helper class that can hold a collection of common
    /// theme properties so we can reuse the same code in different
    /// places.
    /// </summary>
    public class ThemeProp : ICloneable
    {
        protected ITheme _theme;

        /// <summary>
        /// The parent supplies values for references not set on this object. UpdateCurVal must run
        /// again after the parent changes, as Attach does.
        /// </summary>
        protected ThemeProp _parent;

        protected ThemeEnumRef<ShapeType> _Shape;
        protected ThemeColorRef _BgColor;
        protected ThemeEnumRef<ThemeGradient> _BgGradient;
        protected ThemeColorRef _BgGradientColor;
        protected ThemeColorRef _BorderColor;
        protected ThemeIntRef _BorderWidth;
        protected ThemeEnumRef<ThemeLineStyle> _BorderStyle;
        protected ThemeColorRef _fontColor;
        protected ThemeColorRef _fontBgColor;
        protected ThemeIntRef _fontSize;
        protected ThemeStringRef _fontFamily;
        protected ThemeEnumRef<AtomFontStyle> _fontStyle;

        protected virtual void OnPropValChanged()
        { }

        private void PropValChanged()
        {
            // UpdateCurVal clears this flag while it re-assigns every property, so
            // OnPropValChanged runs once at the end and not twelve times.
            if (_updatePropVal)
                OnPropValChanged();
        }

        /// <summary>
        /// Return mandatory theme reference to all who need it.
        /// </summary>
        public ITheme Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        #region Font specific props (subset of generic props)

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeColorRef FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                // Colour references also need the theme to resolve into a current value; the other
                // kinds only need the parent's reference.
                _fontColor.UpdateCurVal(_theme, _parent?._fontColor);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeEnumRef<AtomFontStyle> FontStyle
        {
            get { return _fontStyle; }
            set
            {
                _fontStyle = value;
                _fontStyle.UpdateCurVal(_parent?._fontStyle);

                PropValChanged();
            }
        }

        public ThemeColorRef FontBgColor
        {
            get { return _fontBgColor; }
            set
            {
                _fontBgColor = value;
                _fontBgColor.UpdateCurVal(_theme, _parent?._fontBgColor);

                PropValChanged();
            }
        }

        public ThemeIntRef FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                _fontSize.UpdateCurVal(_parent?._fontSize);

                PropValChanged();
            }
        }

        public ThemeStringRef FontFamily
        {
            get { return _fontFamily; }
            set
            {
                _fontFamily = value;
                _fontFamily.UpdateCurVal(_parent?._fontFamily);

                PropValChanged();
            }
        }

        #endregion


        #region Single values

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeEnumRef<ShapeType> Shape
        {
            get { return _Shape; }
            set
            {
                _Shape = value;
                _Shape.UpdateCurVal(_parent?._Shape);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeColorRef BgColor
        {
            get { return _BgColor; }
            set
            {
                _BgColor = value;
                _BgColor.UpdateCurVal(_theme, _parent?._BgColor);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeEnumRef<ThemeGradient> BgGradient
        {
            get { return _BgGradient; }
            set
            {
                _BgGradient = value;
                _BgGradient.UpdateCurVal(_parent?._BgGradient);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeColorRef BgGradientColor
        {
            get { return _BgGradientColor; }
            set
            {
                _BgGradientColor = value;
                _BgGradientColor.UpdateCurVal(_theme, _parent?._BgGradientColor);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeColorRef BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                _BorderColor.UpdateCurVal(_theme, _parent?._BorderColor);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeIntRef BorderWidth
        {
            get { return _BorderWidth; }
            set
            {
                _BorderWidth = value;
                _BorderWidth.UpdateCurVal(_parent?._BorderWidth);

                PropValChanged();
            }
        }

        /// <summary>
        /// Return the current val to reference
        /// </summary>
        public ThemeEnumRef<ThemeLineStyle> BorderStyle
        {
            get { return _BorderStyle; }
            set
            {
                _BorderStyle = value;
                _BorderStyle.UpdateCurVal(_parent?._BorderStyle);

                PropValChanged();
            }
        }

        #endregion

        /// <summary>
        /// When false, property changes don't raise OnPropValChanged
        /// </summary>
        protected bool _updatePropVal = true;

        /// <summary>
        /// Ctor is private always and used for Clone() support
        /// </summary>
        private ThemeProp()
        {
        }

        /// <summary>
        /// theme must not be null, because the font defaults below are read from it. Each reference
        /// starts with no parent link and only its fallback value.
        /// </summary>
        public ThemeProp(ITheme theme, ThemeProp parent = null)
        {
            _theme = theme;
            _parent = parent;

            _Shape = new ThemeEnumRef<ShapeType>(null, ShapeType.Rectangle);
            _BgColor = new ThemeColorRef(null, null, 0, Color.White);
            _BgGradient = new ThemeEnumRef<ThemeGradient>(null, ThemeGradient.None);
            _BgGradientColor = new ThemeColorRef(null, null, 0, Color.White);
            _BorderColor = new ThemeColorRef(null, null, 0, Color.Black);
            _BorderWidth = new ThemeIntRef(null, 1);
            _BorderStyle = new ThemeEnumRef<ThemeLineStyle>(null, ThemeLineStyle.Solid);
            _fontColor = new ThemeColorRef(null, null, 0, _theme.FontColor);
            _fontBgColor = new ThemeColorRef(null, null, 0, _theme.FontBgColor);
            _fontSize = new ThemeIntRef(null, _theme.FontSize);
            _fontStyle = new ThemeEnumRef<AtomFontStyle>(null, _theme.FontStyle);
            _fontFamily = new ThemeStringRef(null, _theme.FontFamily);
        }

        /// <summary>
        /// Some caller doesn't know the parent, so we allow them to attach
        /// after the items are created.
        /// </summary>
        /// <param name="child"></param>
        public void Attach(ThemeProp child)
        {
            // Attaching null does nothing.
            if (child == null)
            { // allow null children for default theme instances
                return;
            }
            // The child resolves its values again straight away against the new parent. Its own
            // children are not updated.
            child._parent = this;
            child.UpdateCurVal();
        }

        /// <summary>
        /// Each property is assigned back to itself so its setter recomputes the current value
        /// against _theme and _parent.
        /// </summary>
        public void UpdateCurVal()
        {
            _updatePropVal = false;
            Shape = _Shape;
            BgColor = _BgColor;
            BgGradient = _BgGradient;
            BgGradientColor = _BgGradientColor;
            BorderColor = _BorderColor;
            BorderWidth = _BorderWidth;
            BorderStyle = _BorderStyle;
            FontColor = _fontColor;
            FontBgColor = _fontBgColor;
            FontFamily = _fontFamily;
            FontSize = _fontSize;
            FontStyle = _fontStyle;
            _updatePropVal = true;
            PropValChanged();
        }

        /// <summary>
        /// Makes all our data invalid
        /// </summary>
        public void Reset()
        {
            // Every value reference is reset here, including the font references.
            _Shape.Reset();
            _BgColor.Reset();
            _BgGradient.Reset();
            _BgGradientColor.Reset();
            _BorderColor.Reset();
            _BorderWidth.Reset();
            _BorderStyle.Reset();
            _fontColor.Reset();
            _fontBgColor.Reset();
            _fontFamily.Reset();
            _fontSize.Reset();
            _fontStyle.Reset();
        }

        #region ICloneable Members

        /// <summary>
        /// Create an exact copy of us
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The private constructor leaves theme, parent and every reference null, so the Copy
            // call below depends on how Copy behaves with a null target.
            ThemeProp newInst = new ThemeProp();
            newInst.Copy(this);
            return newInst;
        }

        #endregion

        /// <summary>
        /// Make our values a copy of the specified source.
        /// </summary>
        /// <param name="sourceProp"></param>
        public void Copy(ThemeProp sourceProp)
        {
            // Only the twelve value references are copied; theme and parent stay as they are.
            _Shape.Copy(sourceProp._Shape);
            _BgColor.Copy(sourceProp._BgColor);
            _BgGradient.Copy(sourceProp._BgGradient);
            _BgGradientColor.Copy(sourceProp._BgGradientColor);
            _BorderColor.Copy(sourceProp._BorderColor);
            _BorderWidth.Copy(sourceProp._BorderWidth);
            _BorderStyle.Copy(sourceProp._BorderStyle);
            _fontColor.Copy(sourceProp._fontColor);
            _fontBgColor.Copy(sourceProp._fontBgColor);
            _fontFamily.Copy(sourceProp._fontFamily);
            _fontSize.Copy(sourceProp._fontSize);
            _fontStyle.Copy(sourceProp._fontStyle);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.  The current color is Dereferenced and
        /// whatever color results is returned.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public Color GetFontColor(ThemeProp overrideProp)
        {
            // The override's colour is used only if it has an explicit colour or index. Otherwise
            // this object's colour is used, and black if neither is set.
            return overrideProp != null
                ? DerefColor(overrideProp.FontColor, FontColor, Color.Black)
                : DerefColor(null, FontColor, Color.Black);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.  The current color is Dereferenced and
        /// whatever color results is returned.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public Color GetFontBgColor(ThemeProp overrideProp)
        {
            return overrideProp != null
                ? DerefColor(overrideProp.FontBgColor, FontBgColor, Color.Transparent)
                : DerefColor(null, FontBgColor, Color.Transparent);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public AtomFontStyle GetFontStyle(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._fontStyle.SetVal != null)
                return overrideProp._fontStyle.CurVal;
            return _fontStyle.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public int GetFontSize(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._fontSize.SetVal != null)
                return overrideProp._fontSize.CurVal;
            return _fontSize.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public string GetFontFamily(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._fontFamily.SetVal != null)
                return overrideProp._fontFamily.CurVal;
            return _fontFamily.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public ShapeType GetShape(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._Shape.SetVal != null)
                return overrideProp._Shape.CurVal;
            return _Shape.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.  The current color is Dereferenced and
        /// whatever color results is returned.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public Color GetBgColor(ThemeProp overrideProp)
        {
            return overrideProp != null
                ? DerefColor(overrideProp.BgColor, BgColor, Color.White)
                : DerefColor(null, BgColor, Color.White);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public ThemeGradient GetBgGradient(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._BgGradient.SetVal != null)
                return overrideProp._BgGradient.CurVal;
            return _BgGradient.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.  The current color is Dereferenced and
        /// whatever color results is returned.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public Color GetBgGradientColor(ThemeProp overrideProp)
        {
            return overrideProp != null
                ? DerefColor(overrideProp.BgGradientColor, BgGradientColor, Color.White)
                : DerefColor(null, BgGradientColor, Color.White);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.  The current color is Dereferenced and
        /// whatever color results is returned.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public Color GetBorderColor(ThemeProp overrideProp)
        {
            return overrideProp != null
                ? DerefColor(overrideProp.BorderColor, BorderColor, Color.Black)
                : DerefColor(null, BorderColor, Color.Black);
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public int GetBorderWidth(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._BorderWidth.SetVal != null)
                return overrideProp._BorderWidth.CurVal;
            return _BorderWidth.CurVal;
        }

        /// <summary>
        /// Using the current set of properties, determine what value to return.  The
        /// override is used if the control specifies overrides, such as we have with
        /// themed text controls.
        /// </summary>
        /// <param name="overrideProp">the properties for this control (to allow overrides)</param>
        /// <returns></returns>
        public ThemeLineStyle GetBorderStyle(ThemeProp overrideProp)
        {
            // Test to see if the specified override has a set value
            if (overrideProp != null && overrideProp._BorderStyle.SetVal != null)
                return overrideProp._BorderStyle.CurVal;
            return _BorderStyle.CurVal;
        }

        /// <summary>
        /// Dereference the specified clrRef, and myClrRef using the theme.  If the current
        /// value results in a color, that is returned, otherwise we return the specified default
        /// value.
        /// </summary>
        /// <param name="clrRef">original color ref, which may be overridden by the next logic</param>
        /// <param name="myClrRef">current color ref owned by this object</param>
        /// <param name="dfltColor">default color to return if nothing set yields a color ref</param>
        /// <returns>the indicated color</returns>
        protected Color DerefColor(ThemeColorRef? clrRef, ThemeColorRef myClrRef, Color dfltColor)
        {
            // A reference counts as set when it holds a colour or a palette index; otherwise the
            // next source is tried.
            if (clrRef != null && (clrRef.Value.Color != null || clrRef.Value.ColorIdx != null))
                return clrRef.Value.CurVal;

            if (myClrRef.Color != null || myClrRef.ColorIdx != null)
                return myClrRef.CurVal;

            return dfltColor;
        }
    }
}
