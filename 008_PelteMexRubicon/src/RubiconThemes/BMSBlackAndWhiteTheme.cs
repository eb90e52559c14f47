/*
 * Defines a theme derived from BmsDfltTheme with a mostly white and black palette. It works by
 * overriding the hooks the base class calls for identity, palette, per-control styles and style
 * presets. GetThemeColors supplies ten named colors. The Set...Props methods fill inherited style
 * objects for group boxes, tabs and check and radio controls, several of them by reading
 * Colors[row][column]. GetThemePropSetup then builds four named presets. Any method that indexes
 * Colors needs it populated before it is called; when each hook runs is decided by the base class.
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
    /// Adds no fields of its own; everything it changes is written into members inherited from
    /// BmsDfltTheme, so its look comes entirely from the overrides below.
    /// </summary>
    public class BmsBlackAndWhiteTheme : BmsDfltTheme
    {
        #region Theme properties, overrides

        /// <summary>
        /// Returns a constant literal, so every instance reports an equal Guid, and it differs from
        /// the one in BmsPrimaryTheme; new Guid(string) throws FormatException if this text is
        /// edited into an invalid form.
        /// </summary>
        protected override Guid GetThemeGuid()
        {
            return new Guid("EA6E5545-3C37-4339-9F68-D8BD7B632C40");
        }

        /// <summary>
        /// Constant display text, kept separate from the Guid above.
        /// </summary>
        public override string FriendlyName
        {
            get { return "Boardmaker Print Theme"; }
        }


        /// <summary>
        /// Only forwards parentTheme to BmsDfltTheme; nothing else is set up here.
        /// </summary>
        public BmsBlackAndWhiteTheme(Theme parentTheme) : base(parentTheme)
        {

        }

        #region Groupbox

        /// <summary>
        /// Writes three inherited targets: GroupboxProps, GroupboxBodyProps and GroupboxRadius. No
        /// assignment reads another one back, so their order inside the method does not matter.
        /// </summary>
        protected override void SetGroupboxProps()
        {
            // GroupboxProps uses the ThemeColorRef(null, a, b) form, which takes two integers
            // instead of a Color. GroupboxBodyProps below wraps Color values read from Colors
            // instead, so it throws an index error if Colors lacks those rows or columns.
            GroupboxProps.BgColor = new ThemeColorRef(null, 4, 4);
            GroupboxProps.BgGradient = ThemeGradient.None;
            GroupboxProps.BgGradientColor = new ThemeColorRef(null, 4, 4);
            GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
            GroupboxProps.BorderWidth = 2;
            GroupboxProps.Shape = ShapeType.Rectangle;
            GroupboxProps.FontSize = 14;
            // A literal Color.White rather than a palette entry, so changing GetThemeColors leaves
            // this text color as it is.
            GroupboxProps.FontColor = new ThemeColorRef(Color.White);
            GroupboxProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            GroupboxBodyProps.BgColor = new ThemeColorRef(Colors[0][0]);
            GroupboxBodyProps.BgGradient = ThemeGradient.None;
            GroupboxBodyProps.BgGradientColor = new ThemeColorRef(Colors[4][1]);
            // Colors[1][6] needs row 1 of Colors to hold at least seven entries, or this line
            // throws.
            GroupboxBodyProps.BorderColor = new ThemeColorRef(Colors[1][6]);
            GroupboxBodyProps.BorderWidth = 2;

            GroupboxRadius = 12;
        }
        #endregion

        #region Tab Group

        /// <summary>
        /// Follows the group box pattern for three tab styles (TabProps, TabSelectProps and
        /// TabBackgroundProps) plus TabRadius. Every color here comes from Colors[row][column], so
        /// each row and column used must exist when this runs; for example, Colors[0][7] needs
        /// eight entries in row 0.
        /// </summary>
        protected override void SetTabProps()
        {
            TabProps.BgColor = new ThemeColorRef(Colors[4][1]);
            TabProps.BgGradient = ThemeGradient.None;
            TabProps.BgGradientColor = new ThemeColorRef(Colors[4][0]);
            TabProps.BorderColor = new ThemeColorRef(Colors[0][7]);
            TabProps.BorderWidth = 2;
            TabProps.FontSize = 12;
            TabProps.FontColor = new ThemeColorRef(Colors[1][0]);
            TabProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            TabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            // The selected tab differs from TabProps only in fill (Colors[4][4] vs Colors[4][1]),
            // gradient color (Colors[5][0] vs Colors[4][0]) and border (Colors[1][0] vs
            // Colors[0][7]). Font size, color and style match.
            TabSelectProps.BgColor = new ThemeColorRef(Colors[4][4]);
            TabSelectProps.BgGradient = ThemeGradient.None;
            TabSelectProps.BgGradientColor = new ThemeColorRef(Colors[5][0]);
            TabSelectProps.BorderColor = new ThemeColorRef(Colors[1][0]);
            TabSelectProps.BorderWidth = 2;
            TabSelectProps.FontSize = 12;
            TabSelectProps.FontColor = new ThemeColorRef(Colors[1][0]);
            TabSelectProps.FontBgColor = new ThemeColorRef(Color.Transparent);
            TabSelectProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            TabBackgroundProps.BgColor = new ThemeColorRef(Colors[0][0]);
            TabBackgroundProps.BgGradient = ThemeGradient.None;
            TabBackgroundProps.BgGradientColor = new ThemeColorRef(Colors[4][1]);
            TabBackgroundProps.BorderColor = new ThemeColorRef(Colors[1][6]);
            TabBackgroundProps.BorderWidth = 2;

            TabRadius = 12;
        }
        #endregion

        #region Checkbox, Radio Button, other state controls
        /// <summary>
        /// Styles the check and radio frames and their marks only through the ThemeColorRef(null,
        /// a, b) form. The check and radio settings are identical, except that only the check frame
        /// gets a radius (CheckFrameRadius = 3).
        /// </summary>
        protected override void SetStateCtrlProps()
        {
            CheckFrameProps.BgColor = new ThemeColorRef(null, 0, 0);
            CheckFrameProps.BgGradient = ThemeGradient.None;
            CheckFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            CheckFrameProps.BorderColor = new ThemeColorRef(null, 1, 6);
            CheckFrameProps.BorderWidth = 2;

            CheckCheckProps.BgColor = new ThemeColorRef(null, 1, 0);
            CheckCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            CheckCheckProps.BorderWidth = 2;

            CheckFrameRadius = 3;

            RadioFrameProps.BgColor = new ThemeColorRef(null, 0, 0);
            RadioFrameProps.BgGradient = ThemeGradient.None;
            RadioFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            RadioFrameProps.BorderColor = new ThemeColorRef(null, 1, 6);
            RadioFrameProps.BorderWidth = 2;

            RadioCheckProps.BgColor = new ThemeColorRef(null, 1, 0);
            RadioCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            RadioCheckProps.BorderWidth = 2;

        }
        #endregion

        #endregion

        #region Theme Setup Info

        /// <summary>
        /// Builds a new array of ten colors on every call. Each color is named by an
        /// AtlasThemeColor value's ToString() and is opaque (alpha 255). Here both backgrounds are
        /// white, and Text1, Text2 and Accent1 are black; Accent2 to Accent6 carry other hues.
        /// </summary>
        protected override ThemeColor[] GetThemeColors()
        {
            return new[] {
                                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)),
                                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 255, 255, 255)),
                                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 0, 0, 0)),
                                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 53, 92, 219)),
                                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 203, 5, 5)),
                                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 116, 175, 41)),
                                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 255, 120, 29)),
                                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 124, 5, 255))
                            };
        }

        #region Theme Props

        /// <summary>
        /// Builds four presets in two passes. The loop gives every slot a new ThemePropSetup bound
        /// to this theme, plus a shared border style and font defaults. Each entry then gets its
        /// own name, fill, border and shape. Entries 0, 2 and 3 end up with identical settings
        /// apart from Name.
        /// </summary>
        protected override ThemePropSetup[] GetThemePropSetup()
        {
            var propSetup = new ThemePropSetup[4];
            for (var i = 0; i < propSetup.Length; i++)
            {
                propSetup[i] = new ThemePropSetup(this);
                // Every entry below sets Shape to RoundedRect1, so this Rectangle value is
                // replaced in all four.
                propSetup[i].Shape = ShapeType.Rectangle;
                propSetup[i].BorderStyle = ThemeLineStyle.Solid;
                propSetup[i].FontSize = 14;
                // No entry overrides FontColor afterwards, so all four presets keep Colors[1][0],
                // and the loop itself needs row 1 of Colors to exist.
                propSetup[i].FontColor = new ThemeColorRef(Colors[1][0]);
                propSetup[i].FontBgColor = new ThemeColorRef(Color.Transparent);
                propSetup[i].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
            }
            propSetup[0].Name = "Default";
            propSetup[0].BgColor = new ThemeColorRef(Colors[0][0]);
            propSetup[0].BgGradient = ThemeGradient.None;
            propSetup[0].BgGradientColor = new ThemeColorRef(Colors[0][0]);
            propSetup[0].BorderColor = new ThemeColorRef(null, 0, 0);
            propSetup[0].BorderWidth = 2;
            propSetup[0].Shape = ShapeType.RoundedRect1;

            // color fill flat
            propSetup[1].Name = "Colored Fill";
            // Colored Fill is the only entry whose fill uses the index form (null, 0, 1) and whose
            // border uses (null, 0, 7); the others fill from Colors[0][0] and border with (null,
            // 0, 0).
            propSetup[1].BgColor = new ThemeColorRef(null, 0, 1);
            propSetup[1].BgGradient = ThemeGradient.None;
            propSetup[1].BgGradientColor = new ThemeColorRef(Colors[0][0]);
            propSetup[1].BorderColor = new ThemeColorRef(null, 0, 7);
            propSetup[1].BorderWidth = 2;
            propSetup[1].Shape = ShapeType.RoundedRect1;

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

        #endregion
    }
}
