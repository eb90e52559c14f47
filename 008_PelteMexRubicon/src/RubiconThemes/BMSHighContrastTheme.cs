/*
 * Defines a theme derived from the default BMS theme. It supplies a fixed identifier, a display
 * name, ten opaque named colors and four style setups. Each override hands data to the base class.
 * The style setups read colors from the Colors table inherited from the base, through the
 * selectors TextColorSel and BackgroundColorSel1. That table must therefore be filled before
 * GetThemePropSetup runs.
 */
using System.Drawing;
using PelteMex.Themes;
using ThemePropSetup = PelteMex.Rubicon.Themes.ThemePropSetup;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Only identity, name, colors and style setups are overridden; all other behavior comes from
    /// BmsDfltTheme.
    /// </summary>
    public class BmsHighcontrastTheme : BmsDfltTheme
    {
        /// <summary>Gets theme guid</summary>
        protected override Guid GetThemeGuid() { return new Guid("D8D62D82-63B6-4518-9785-4D3A1C267081"); }

        /// <summary>Gets the friendly name for this theme, used when displaying themes that can be applied</summary>
        public override string FriendlyName => "Boardmaker High Contrast Theme";

        /// <summary>BmsHighcontrastTheme Constructor</summary>
        /// <param name="parentTheme">theme based upon</param>
        public BmsHighcontrastTheme(Themes.Theme parentTheme) : base(parentTheme) { }

        /// <summary>Gets the entire set of theme colors.</summary>
        protected override ThemeColor[] GetThemeColors()
        {
            // Each entry is keyed by the name of an AtlasThemeColor member through ToString, so
            // renaming a member changes its key. Every color has alpha 255, so all ten are fully
            // opaque.
            return new ThemeColor[]
            {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)), //White
                new ThemeColor(AtlasThemeColor.Text1.ToString(),       Color.FromArgb(255, 000, 000, 000)), //Black
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 230, 221, 201)), //Beige
                new ThemeColor(AtlasThemeColor.Text2.ToString(),       Color.FromArgb(255, 077, 037, 029)), //Brown
                new ThemeColor(AtlasThemeColor.Accent1.ToString(),     Color.FromArgb(255, 058, 144, 166)), //Teal Normal
                new ThemeColor(AtlasThemeColor.Accent2.ToString(),     Color.FromArgb(255, 240, 174, 026)), //Yellow Normal
                new ThemeColor(AtlasThemeColor.Accent3.ToString(),     Color.FromArgb(255, 193, 044, 049)), //Red Normal
                new ThemeColor(AtlasThemeColor.Accent4.ToString(),     Color.FromArgb(255, 131, 170, 056)), //Green Normal
                new ThemeColor(AtlasThemeColor.Accent5.ToString(),     Color.FromArgb(255, 148, 066, 015)), //Orange Normal
                new ThemeColor(AtlasThemeColor.Accent6.ToString(),     Color.FromArgb(255, 072, 088, 139)), //Blue Normal
            };
        }

        /// <summary>Gets the setup information used for theme initialization</summary>
        protected override ThemePropSetup[] GetThemePropSetup()
        {
            // The array length drives the loop below and must cover the indices 0 to 3 set after
            // it. New array slots are null until the loop fills them, so the loop has to run
            // before any indexed assignment.
            ThemePropSetup[] themePropSetup = new ThemePropSetup[4];

            for (int i = 0; i < themePropSetup.Length; i++)
            {
                // Every setup starts with the same defaults: rectangle shape, solid border, font
                // size 14, the text color, a transparent font background and regular style.
                themePropSetup[i] = new ThemePropSetup(this);
                themePropSetup[i]!.Shape = ShapeType.Rectangle;
                themePropSetup[i]!.BorderStyle = ThemeLineStyle.Solid;
                themePropSetup[i]!.FontSize = 14;
                themePropSetup[i]!.FontColor = Colors[TextColorSel][0];
                themePropSetup[i]!.FontBgColor = Color.Transparent;
                themePropSetup[i]!.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Regular);
            }

            // Default replaces the loop's Rectangle shape with RoundedRect1 and uses a downward
            // gradient.
            themePropSetup[0]!.Name = "Default";
            themePropSetup[0]!.BgColor = new ThemeColorRef(null, 0, 1);
            themePropSetup[0]!.BgGradient = ThemeGradient.Down;
            themePropSetup[0]!.BgGradientColor = Colors[BackgroundColorSel1][0];
            themePropSetup[0]!.BorderColor = Colors[BackgroundColorSel1][6];
            themePropSetup[0]!.BorderWidth = 1;
            themePropSetup[0]!.Shape = ShapeType.RoundedRect1;

            // Colored Fill is the only setup that also overrides FontColor, using a background
            // color in place of the text color.
            themePropSetup[1]!.Name = "Colored Fill";
            themePropSetup[1]!.BgColor = new ThemeColorRef(null, 0);
            themePropSetup[1]!.BgGradient = ThemeGradient.DownLeft;
            themePropSetup[1]!.BgGradientColor = new ThemeColorRef(null, 0, 4);
            themePropSetup[1]!.BorderColor = new ThemeColorRef(null, 0, 7);
            themePropSetup[1]!.BorderWidth = 1;
            themePropSetup[1]!.Shape = ShapeType.Capsule;
            themePropSetup[1]!.FontColor = Colors[BackgroundColorSel1][0];

            // White Face and Round use the same fill, no gradient and a border width of 2; they
            // differ only in name and shape.
            themePropSetup[2]!.Name = "White Face";
            themePropSetup[2]!.BgColor = Colors[BackgroundColorSel1][0];
            themePropSetup[2]!.BgGradient = ThemeGradient.None;
            themePropSetup[2]!.BgGradientColor = Colors[BackgroundColorSel1][0];
            themePropSetup[2]!.BorderColor = new ThemeColorRef(null, 0);
            themePropSetup[2]!.BorderWidth = 2;
            themePropSetup[2]!.Shape = ShapeType.RoundedRect1;

            themePropSetup[3]!.Name = "Round";
            themePropSetup[3]!.BgColor = Colors[BackgroundColorSel1][0];
            themePropSetup[3]!.BgGradient = ThemeGradient.None;
            themePropSetup[3]!.BgGradientColor = Colors[BackgroundColorSel1][0];
            themePropSetup[3]!.BorderColor = new ThemeColorRef(null, 0);
            themePropSetup[3]!.BorderWidth = 2;
            themePropSetup[3]!.Shape = ShapeType.Circle;

            return themePropSetup;
        }
    }
}
