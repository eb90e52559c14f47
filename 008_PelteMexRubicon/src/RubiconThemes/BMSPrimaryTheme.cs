/*
 * Defines a theme derived from BmsDfltTheme with a colored palette, its own font family and size,
 * gradient fills on most control styles and a custom edit-box class. It follows the same hook
 * pattern as BmsBlackAndWhiteTheme. GetThemeColors supplies ten named colors, the Set...Props
 * methods write inherited style objects, and GetThemePropSetup returns four presets. AddThemeClass
 * intercepts the Edit type to return BmsPrimaryEditClass, whose constructor registers one DfltEdit
 * subclass; every other type falls through to the base class. Methods that index Colors need it
 * populated before they run.
 */
using System;
using System.Drawing;
using Common.Base;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Keeps no state of its own. It differs from BmsBlackAndWhiteTheme in palette values, gradient
    /// directions, font overrides and the extra Edit class.
    /// </summary>
    public class BmsPrimaryTheme : BmsDfltTheme
    {
        #region Theme properties, overrides

        /// <summary>
        /// Constant literal distinct from BmsBlackAndWhiteTheme's, so the two themes never report
        /// the same Guid. new Guid(string) throws FormatException if this text is edited into an
        /// invalid form.
        /// </summary>
        protected override Guid GetThemeGuid()
        {
            return new Guid("1C649FB5-82D4-42c4-B128-166C855F7065");
        }

        public override string FriendlyName
        {
            get { return "Boardmaker Primary Color Theme"; }
        }

        /// <summary>
        /// These expression-bodied overrides return constants, so every read gives the same family
        /// and size. The theme-wide 14 is set apart from the FontSize values assigned to individual
        /// styles below: 14 for group boxes, 12 for tabs and 16 for the edit box.
        /// </summary>
        public override string FontFamily => "Comic Sans MS";

        public override int FontSize => 14;

        /// <summary>
        /// Only forwards parentTheme to BmsDfltTheme; no extra setup happens here.
        /// </summary>
        public BmsPrimaryTheme(Theme parentTheme) : base(parentTheme)
        {

        }

        #region Groupbox

        /// <summary>
        /// Unlike the flat group box of BmsBlackAndWhiteTheme, both the GroupboxProps and
        /// GroupboxBodyProps styles set ThemeGradient.Up. Their BgGradientColor values, (null, 4,
        /// 6) and Colors[4][1], are therefore paired with a gradient direction rather than None.
        /// </summary>
        protected override void SetGroupboxProps()
        {
            GroupboxProps.BgColor = new ThemeColorRef(null, 4, 0);
            GroupboxProps.BgGradient = ThemeGradient.Up;
            GroupboxProps.BgGradientColor = new ThemeColorRef(null, 4, 6);
            GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
            GroupboxProps.BorderWidth = 2;
            GroupboxProps.Shape = ShapeType.Rectangle;
            GroupboxProps.FontSize = 14;
            GroupboxProps.FontColor = new ThemeColorRef(Color.White);
            GroupboxProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            GroupboxBodyProps.BgColor = new ThemeColorRef(Colors[0][0]);
            GroupboxBodyProps.BgGradient = ThemeGradient.Up;
            GroupboxBodyProps.BgGradientColor = new ThemeColorRef(Colors[4][1]);
            GroupboxBodyProps.BorderColor = new ThemeColorRef(Colors[1][6]);
            GroupboxBodyProps.BorderWidth = 2;

            GroupboxRadius = 12;
        }
        #endregion

        #region Tab Group

        protected override void SetTabProps()
        {
            // Tab text uses Colors[0][0] for both normal and selected tabs, where
            // BmsBlackAndWhiteTheme uses Colors[1][0].
            TabProps.BgColor = new ThemeColorRef(Colors[4][4]);
            TabProps.BgGradient = ThemeGradient.Up;
            TabProps.BgGradientColor = new ThemeColorRef(Colors[4][0]);
            TabProps.BorderColor = new ThemeColorRef(Colors[0][7]);
            TabProps.BorderWidth = 2;
            TabProps.FontSize = 12;
            TabProps.FontColor = new ThemeColorRef(Colors[0][0]);
            TabProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            TabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            // The selected tab fills from row 5 (Colors[5][4] with gradient Colors[5][0]) while
            // normal tabs use row 4. Colors must therefore hold at least six rows, with at least
            // five entries in row 5.
            TabSelectProps.BgColor = new ThemeColorRef(Colors[5][4]);
            TabSelectProps.BgGradient = ThemeGradient.Up;
            TabSelectProps.BgGradientColor = new ThemeColorRef(Colors[5][0]);
            TabSelectProps.BorderColor = new ThemeColorRef(Colors[1][0]);
            TabSelectProps.BorderWidth = 2;
            TabSelectProps.FontSize = 12;
            TabSelectProps.FontColor = new ThemeColorRef(Colors[0][0]);
            TabSelectProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            TabSelectProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            TabBackgroundProps.BgColor = new ThemeColorRef(Colors[0][0]);
            TabBackgroundProps.BgGradient = ThemeGradient.Up;
            TabBackgroundProps.BgGradientColor = new ThemeColorRef(Colors[4][1]);
            TabBackgroundProps.BorderColor = new ThemeColorRef(Colors[1][6]);
            TabBackgroundProps.BorderWidth = 2;

            TabRadius = 12;
        }
        #endregion

        #region Checkbox, Radio Button, other state controls
        /// <summary>
        /// Check and radio frames share a fill of (null, 4, 3), a gradient color of (null, 4, 0)
        /// and a border. They differ in direction: the check frame uses Up and the radio frame uses
        /// NorthWestSouthEastReflect. Only the check frame gets a radius.
        /// </summary>
        protected override void SetStateCtrlProps()
        {
            CheckFrameProps.BgColor = new ThemeColorRef(null, 4, 3);
            CheckFrameProps.BgGradient = ThemeGradient.Up;
            CheckFrameProps.BgGradientColor = new ThemeColorRef(null, 4, 0);
            CheckFrameProps.BorderColor = new ThemeColorRef(null, 1, 6);
            CheckFrameProps.BorderWidth = 2;

            // The marks take fill (null, 5, 0) and border (null, 1, 0); the radio mark below
            // repeats the same pair.
            CheckCheckProps.BgColor = new ThemeColorRef(null, 5, 0);
            CheckCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            CheckCheckProps.BorderWidth = 2;

            CheckFrameRadius = 3;

            RadioFrameProps.BgColor = new ThemeColorRef(null, 4, 3);
            RadioFrameProps.BgGradient = ThemeGradient.NorthWestSouthEastReflect;
            RadioFrameProps.BgGradientColor = new ThemeColorRef(null, 4, 0);
            RadioFrameProps.BorderColor = new ThemeColorRef(null, 1, 6);
            RadioFrameProps.BorderWidth = 2;

            RadioCheckProps.BgColor = new ThemeColorRef(null, 5, 0);
            RadioCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            RadioCheckProps.BorderWidth = 2;

        }
        #endregion

        #region Add Classes

        /// <summary>
        /// Edit yields a new BmsPrimaryEditClass bound to this theme on each call. Every other
        /// value, including ones not listed, is delegated to BmsDfltTheme.
        /// </summary>
        protected override ThemeClass AddThemeClass(ThemeClassType type)
        {
            switch (type)
            {
                case ThemeClassType.Edit:
                    return new BmsPrimaryEditClass(this);
                default:
                    return base.AddThemeClass(type);
            }
        }

        #endregion

        #endregion

        #region Theme Setup Info

        /// <summary>
        /// Ten opaque colors (alpha 255) in the same name order as BmsBlackAndWhiteTheme:
        /// Background1, Text1, Background2, Text2, then Accent1 to Accent6. Background1 is white
        /// and Text1 is black in both themes; the remaining RGB values differ.
        /// </summary>
        protected override ThemeColor[] GetThemeColors()
        {
            return new[] {
                                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)),
                                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 230, 221, 201)),
                                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 77, 37, 29)),
                                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 58, 121, 187)),
                                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 255, 183, 20)),
                                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 200, 0, 0)),
                                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 138, 197, 61)),
                                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 255, 118, 26)),
                                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 123, 0, 255))
                            };
        }

        #region Theme Props

        /// <summary>
        /// Same two-pass build as BmsBlackAndWhiteTheme, except that entries 0 and 1 also set
        /// FontColor. Default reassigns the Colors[1][0] the loop already gave it, and Colored Fill
        /// switches to Colors[0][0]. Entries 2 and 3 keep the loop's value.
        /// </summary>
        protected override ThemePropSetup[] GetThemePropSetup()
        {
            var propSetup = new ThemePropSetup[4];
            for (var i = 0; i < propSetup.Length; i++)
            {
                propSetup[i] = new ThemePropSetup(this);
                propSetup[i].Shape = ShapeType.Rectangle;
                propSetup[i].BorderStyle = ThemeLineStyle.Solid;
                propSetup[i].FontSize = 14;
                propSetup[i].FontColor = new ThemeColorRef(Colors[1][0]);
                propSetup[i].FontBgColor = new ThemeColorRef(Color.Transparent);
                propSetup[i].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
            }
            propSetup[0].Name = "Default";
            // Default uses the index form for its fill, gradient color and border: (null, 0, 1),
            // (null, 0, 1) and (null, 0, 6). White Face and Round below fill from Colors[0][0] and
            // match each other apart from Name.
            propSetup[0].BgColor = new ThemeColorRef(null, 0, 1);
            propSetup[0].BgGradient = ThemeGradient.None;
            propSetup[0].BgGradientColor = new ThemeColorRef(null, 0, 1);
            propSetup[0].BorderColor = new ThemeColorRef(null, 0, 6);
            propSetup[0].BorderWidth = 2;
            propSetup[0].Shape = ShapeType.RoundedRect1;
            propSetup[0].FontColor =  new ThemeColorRef(Colors[1][0]);

            // color fill flat
            propSetup[1].Name = "Colored Fill";
            // Colored Fill pairs fill (null, 0, 0) with gradient color (null, 0, 4) under
            // BgGradient None, and border (null, 0, 7).
            propSetup[1].BgColor = new ThemeColorRef(null, 0, 0);
            propSetup[1].BgGradient = ThemeGradient.None;
            propSetup[1].BgGradientColor = new ThemeColorRef(null, 0, 4);
            propSetup[1].BorderColor = new ThemeColorRef(null, 0, 7);
            propSetup[1].BorderWidth = 2;
            propSetup[1].Shape = ShapeType.RoundedRect1;
            propSetup[1].FontColor = new ThemeColorRef(Colors[0][0]);

            propSetup[2].Name = "White Face";
            propSetup[2].BgColor = new ThemeColorRef(Colors[0][0]);
            propSetup[2].BgGradient = ThemeGradient.None;
            propSetup[2].BgGradientColor = new ThemeColorRef(Colors[0][0]);
            propSetup[2].BorderColor = new ThemeColorRef(null, 0, 0);
            propSetup[2].BorderWidth = 2;
            propSetup[2].Shape = ShapeType.RoundedRect1;

            // rounded corners
            propSetup[3].Name = "Round";
            propSetup[3].BgColor = new ThemeColorRef(Colors[0][0]);
            propSetup[3].BgGradient = ThemeGradient.None;
            propSetup[3].BgGradientColor = new ThemeColorRef(Colors[0][0]);
            propSetup[3].BorderColor = new ThemeColorRef(null, 0, 0);
            propSetup[3].BorderWidth = 2;
            propSetup[3].Shape = ShapeType.RoundedRect1;

            return propSetup;
        }

        #endregion

        #region Theme Classes

        #region Edit class

        /// <summary>
        /// Its constructor passes the theme to ThemeEditClass, then adds one subclass: a DfltEdit
        /// with id (System, 0, 0) that receives this class as its owner.
        /// </summary>
        public class BmsPrimaryEditClass : ThemeEditClass
        {
            public BmsPrimaryEditClass(Theme theme)
                : base(theme)
            {
                AddSubClass(new DfltEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
            }

            /// <summary>
            /// The base constructor receives the owning class, the display name and the id. The
            /// lines after it adjust _prop, which is inherited and not declared here.
            /// </summary>
            class DfltEdit : ThemeSubClass
            {
                public DfltEdit(ThemeClass themeClass, ThemeSubClassId id)
                    : base(themeClass, "Default Text Box", id)
                {
                    // Only fill, border color, border width, shape and font size are set. Other
                    // _prop values stay as the base constructor left them.
                    _prop.BgColor = new ThemeColorRef(null, 0, 0);
                    _prop.BorderColor = new ThemeColorRef(null, 1, 0);
                    _prop.BorderWidth = 2;
                    _prop.Shape = ShapeType.RoundedRect1;
                    _prop.FontSize = 16;
                }
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
