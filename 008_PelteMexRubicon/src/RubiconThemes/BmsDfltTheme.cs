/*
 * Builds a control theme. The constructor records the theme's Guid and creates one style set named
 * "Default" from the ten-color palette of GetThemeColors. It generates property sets for six
 * control class types from the four setups of GetThemePropSetup. It then fills the public tab,
 * groupbox and check/radio properties and registers nine per-control theme classes. Every building
 * step is a virtual method, so a derived theme changes colors, setups, properties or control
 * classes by overriding it, and each override runs inside this constructor in the order it lays
 * down.
 */
using System;
using System.Drawing;

using PelteMex.Themes;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltTheme : Theme
    {
        /// <summary>
        /// These public ThemeProp fields stay null until the constructor creates them after
        /// FinalizeSubClasses, so an override of GetThemeColors or GetThemePropSetup must not touch
        /// them.
        /// </summary>
        public ThemeProp TabProps;
        public ThemeProp TabSelectProps;
        public ThemeProp TabBackgroundProps;
        public int TabRadius;

        public ThemeProp GroupboxProps;
        public ThemeProp GroupboxBodyProps;
        public int GroupboxRadius;

        public ThemeProp CheckFrameProps;
        public ThemeProp CheckCheckProps;
        public ThemeProp RadioFrameProps;
        public ThemeProp RadioCheckProps;
        public int CheckFrameRadius;

        /// <summary>Palette entries of GetThemeColors that subclasses read: Background1 and Text1.</summary>
        protected const int BackgroundColorSel1 = 0;
        protected const int TextColorSel = 1;

        /// <summary>
        /// Called from this constructor. Under C# rules an override runs before the derived class's
        /// constructor body, so it must not depend on state that body sets.
        /// </summary>
        protected virtual Guid GetThemeGuid() { return new Guid("1C8AD31B-CC6A-43b8-9F02-285B2CDDBFB5"); }

        public override string FriendlyName
        {
            get { return "Boardmaker Standard Theme"; }
        }

        public override string FontFamily
        {
            get { return "Tahoma"; }
        }

        public override int FontSize
        {
            get { return 14; }
        }

        public BmsDfltTheme(Theme parentTheme)
            : base(parentTheme)
        {
            _uniqueID = GetThemeGuid();
            // The palette is read once, here. The style set built from it is added to the list
            // before GetThemePropSetup, which reads Colors, is evaluated as an argument below.
            ThemeStyleSet styleSet0 = new ThemeStyleSet(this, "Default", GetThemeColors());
            _styleSetList.Add(styleSet0);

            // Only these six types get property sets. Window, Button, StateControl and ScrollBar
            // are given classes below without one here, and ListVew gets a set but is not put into
            // _classArray by this constructor.
            styleSet0.GeneratePropertySet(new[] {
				(int)ThemeClassType.ListVew,
				(int)ThemeClassType.TabControl,
				(int)ThemeClassType.Edit,
				(int)ThemeClassType.Groupbox,
				(int)ThemeClassType.Line,
				(int)ThemeClassType.ComboBox 	},
                GetThemePropSetup());

            // FinalizeSubClasses runs only after the style set and its property sets exist, and
            // CurStyleSet = 0 then picks the first entry of the style-set list.
            FinalizeSubClasses();
            CurStyleSet = 0;

            // Each ThemeProp must exist before its setter is called, because SetTabProps,
            // SetGroupboxProps and SetStateCtrlProps only assign members and never create the
            // objects.
            TabProps = new ThemeProp(this, null);
            TabSelectProps = new ThemeProp(this, null);
            TabBackgroundProps = new ThemeProp(this, null);
            SetTabProps();

            GroupboxProps = new ThemeProp(this, null);
            GroupboxBodyProps = new ThemeProp(this, null);
            SetGroupboxProps();

            CheckFrameProps = new ThemeProp(this, null);
            CheckCheckProps = new ThemeProp(this, null);
            RadioFrameProps = new ThemeProp(this, null);
            RadioCheckProps = new ThemeProp(this, null);
            SetStateCtrlProps();

            // Each slot is indexed by the enum value. If an override of AddThemeClass returns null
            // for one of these types, that slot is left null.
            _classArray[(int)ThemeClassType.Window] = AddThemeClass(ThemeClassType.Window);
            _classArray[(int)ThemeClassType.Button] = AddThemeClass(ThemeClassType.Button);
            _classArray[(int)ThemeClassType.Edit] = AddThemeClass(ThemeClassType.Edit);
            _classArray[(int)ThemeClassType.Groupbox] = AddThemeClass(ThemeClassType.Groupbox);
            _classArray[(int)ThemeClassType.Line] = AddThemeClass(ThemeClassType.Line);
            _classArray[(int)ThemeClassType.TabControl] = AddThemeClass(ThemeClassType.TabControl);
            _classArray[(int)ThemeClassType.StateControl] = AddThemeClass(ThemeClassType.StateControl);
            _classArray[(int)ThemeClassType.ComboBox] = AddThemeClass(ThemeClassType.ComboBox);
            _classArray[(int)ThemeClassType.ScrollBar] = AddThemeClass(ThemeClassType.ScrollBar);
        }

        /// <summary>
        /// Maps each of the nine types the constructor asks for to its BmsDflt class, passing this
        /// theme. Any other type returns null. An override can swap the class for one type and call
        /// base for the rest.
        /// </summary>
        protected virtual ThemeClass AddThemeClass(ThemeClassType type)
        {
            if (type == ThemeClassType.Window)
            {
                return new BmsDfltWindowClass(this);
            }
            if (type == ThemeClassType.Button)
            {
                return new BmsDfltButtonClass(this);
            }
            if (type == ThemeClassType.Edit)
            {
                return new BmsDfltEditClass(this);
            }
            if (type == ThemeClassType.Groupbox)
            {
                return new BmsDfltGroupboxClass(this);
            }
            if (type == ThemeClassType.Line)
            {
                return new BmsDfltLineClass(this);
            }
            if (type == ThemeClassType.TabControl)
            {
                return new BmsDfltTabControlClass(this);
            }
            if (type == ThemeClassType.StateControl)
            {
                return new BmsDfltStateControlClass(this);
            }
            if (type == ThemeClassType.ComboBox)
            {
                return new BmsDfltComboBoxClass(this);
            }
            if (type == ThemeClassType.ScrollBar)
            {
                return new BmsDfltScrollBarClass(this);
            }
            return null;
        }

        /// <summary>
        /// Tab values mix fixed numbers with palette entries read as Colors[i][j]. A derived theme
        /// with a different palette changes these colors, but not the widths, font sizes or
        /// TabRadius.
        /// </summary>
        protected virtual void SetTabProps()
        {
            TabProps.BgColor = Colors[4][0];
            TabProps.BgGradient = ThemeGradient.Up;
            TabProps.BgGradientColor = Colors[4][4];
            TabProps.BorderColor = Colors[0][6];
            TabProps.BorderWidth = 2;
            TabProps.FontSize = 12;
            TabProps.FontColor = Colors[0][0];
            TabProps.FontBgColor = Color.Transparent;
            TabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            TabSelectProps.BgColor = Colors[5][0];
            TabSelectProps.BgGradient = ThemeGradient.Up;
            TabSelectProps.BgGradientColor = Colors[5][4];
            TabSelectProps.BorderColor = Colors[1][0];
            TabSelectProps.BorderWidth = 2;
            TabSelectProps.FontSize = 12;
            TabSelectProps.FontColor = Colors[0][0];
            TabSelectProps.FontBgColor = Color.Transparent;
            TabSelectProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            // TabBackgroundProps gets only fill and border values, with no gradient or font
            // settings.
            TabBackgroundProps.BgColor = Colors[0][0];
            TabBackgroundProps.BorderColor = Colors[0][6];
            TabBackgroundProps.BorderWidth = 2;

            TabRadius = 12;
        }

        protected virtual void SetGroupboxProps()
        {
			// Groupbox and state-control colors are ThemeColorRef(null, i, j) values rather than
			// Colors[i][j]. The first index here reaches 9, the last entry of the ten-entry
			// palette.
			GroupboxProps.BgColor = new ThemeColorRef(null, 9, 0);
            GroupboxProps.BgGradient = ThemeGradient.Up;
            GroupboxProps.BgGradientColor = new ThemeColorRef(null, 9, 5);
            GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
            GroupboxProps.BorderWidth = 2;
            GroupboxProps.Shape = ShapeType.Rectangle;
            GroupboxProps.FontSize = 14;
            // This FontColor is a fixed Color.White, not a palette reference, so it stays white
            // whatever palette a derived theme returns.
            GroupboxProps.FontColor = Color.White;
            GroupboxProps.FontBgColor = Color.Transparent;
            GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

            // The body has no gradient, unlike GroupboxProps above, so it is filled with a single
            // color.
            GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
            GroupboxBodyProps.BgGradient = ThemeGradient.None;
            GroupboxBodyProps.BorderColor = new ThemeColorRef(null, 0, 4);
            GroupboxBodyProps.BorderWidth = 2;
            GroupboxBodyProps.Shape = ShapeType.Rectangle;

            GroupboxRadius = 12;
        }

        /// <summary>
        /// The check and radio frames use the same colors and border width, and differ only in
        /// gradient direction: UpRight versus DownRight. Only the check frame gets a corner radius,
        /// CheckFrameRadius = 3.
        /// </summary>
        protected virtual void SetStateCtrlProps()
        {
            CheckFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
            CheckFrameProps.BgGradient = ThemeGradient.UpRight;
            CheckFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            CheckFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
            CheckFrameProps.BorderWidth = 2;
            CheckCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
            CheckCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            CheckCheckProps.BorderWidth = 2;
            CheckFrameRadius = 3;

            RadioFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
            RadioFrameProps.BgGradient = ThemeGradient.DownRight;
            RadioFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            RadioFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
            RadioFrameProps.BorderWidth = 2;
            RadioCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
            RadioCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            RadioCheckProps.BorderWidth = 2;
        }

        /// <summary>
        /// The order of entries matters. Entry 0 is Background1 and entry 1 is Text1, the positions
        /// that BackgroundColorSel1 and TextColorSel name, so an override must keep them there.
        /// Each entry is named by its AtlasThemeColor value as a string, and every color has alpha
        /// 255, so it is fully opaque.
        /// </summary>
        protected virtual ThemeColor[] GetThemeColors()
        {
            return new[] {
                new ThemeColor( AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255) ),
                new ThemeColor( AtlasThemeColor.Text1.ToString(), Color.FromArgb(255,    0,  0,  0) ),
                new ThemeColor( AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 230, 221, 201 ) ),
                new ThemeColor( AtlasThemeColor.Text2.ToString(), Color.FromArgb(255,  77,  37, 29) ),
                new ThemeColor( AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255,  58, 144, 166 ) ),
                new ThemeColor( AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 240, 174,  26 ) ),
                new ThemeColor( AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 193,  44,  49 ) ),
                new ThemeColor( AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 131, 170,  56 ) ),
                new ThemeColor( AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 148,  66,  15 ) ),
                new ThemeColor( AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255,  72,  88, 139 ) )
            };
        }

        /// <summary>
        /// Always returns exactly four setups. The array has a fixed length of 4, and each setup is
        /// filled in place.
        /// </summary>
        protected virtual ThemePropSetup[] GetThemePropSetup()
        {
			ThemePropSetup[] setups = new ThemePropSetup[4] { new ThemePropSetup(this, null), new ThemePropSetup(this, null), new ThemePropSetup(this, null), new ThemePropSetup(this, null) };

            // The shared defaults go first so that each numbered block below overrides only what
            // differs. For example, setups[0] gets Rectangle here and RoundedRect1 afterwards, and
            // the later value wins.
            foreach (var setup in setups)
            {
                setup.Shape = ShapeType.Rectangle;
                setup.BorderStyle = ThemeLineStyle.Solid;

                setup.FontSize = 14;
                // Every setup's font color starts as Colors[1][0], the Text1 position of the
                // palette.
                setup.FontColor = Colors[1][0];
                setup.FontBgColor = Color.Transparent;
                setup.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
            }

            {
                setups[0].Name = "Default";
                // The fill goes from ThemeColorRef(null, 0, 1) toward Colors[0][0] along
                // DownRight, and the border width is 1 rather than the 2 used by setups[2] and
                // setups[3].
                setups[0].BgColor = new ThemeColorRef(null, 0, 1);
                setups[0].BgGradient = ThemeGradient.DownRight;
                setups[0].BgGradientColor = Colors[0][0];
                setups[0].BorderColor = Colors[0][6];
                setups[0].BorderWidth = 1;
                setups[0].Shape = ShapeType.RoundedRect1;
            }

            {
                setups[1].Name = "Colored Fill";
                setups[1].BgColor = new ThemeColorRef(null, 0, 0);
                setups[1].BgGradient = ThemeGradient.Up;
                setups[1].BgGradientColor = new ThemeColorRef(null, 0, 4);
                setups[1].BorderColor = new ThemeColorRef(null, 0, 7);
                setups[1].BorderWidth = 1;
                setups[1].Shape = ShapeType.Rectangle;
                // This is the only setup that replaces the shared font color, switching it from
                // Colors[1][0] to Colors[0][0].
                setups[1].FontColor = Colors[0][0];
            }

            {
                setups[2].Name = "White Face";
                // BgGradient is None, yet BgGradientColor is still set to the same color as
                // BgColor, so turning on a gradient later would show no color change.
                setups[2].BgColor = Colors[0][0];
                setups[2].BgGradient = ThemeGradient.None;
                setups[2].BgGradientColor = Colors[0][0];
                setups[2].BorderColor = new ThemeColorRef(null, 0, 0);
                setups[2].BorderWidth = 2;
                setups[2].Shape = ShapeType.RoundedRect1;
            }

            {
                setups[3].Name = "Round";
                setups[3].BgColor = Colors[0][0];
                setups[3].BgGradient = ThemeGradient.None;
                setups[3].BgGradientColor = Colors[0][0];
                setups[3].BorderColor = new ThemeColorRef(null, 0, 0);
                setups[3].BorderWidth = 2;
                // Apart from the name, every value matches setups[2] except Shape, which is Circle
                // instead of RoundedRect1.
                setups[3].Shape = ShapeType.Circle;
            }

            return setups;
        }
    }
}
