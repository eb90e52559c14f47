/*
 * Builds a theme in a fixed order. It first sets a constant identifier and one style set of ten
 * colors. It then gives that set four button setups, finalizes the subclasses and selects style
 * set 0. Only after that does it create the nine per-control theme classes and place them in
 * _classArray by ThemeClassType. Each control class receives this theme, so its subclasses are
 * created against a theme whose style set is already chosen.
 */
using System.Drawing;

using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasTheme : Theme
	{
		/// <summary>
		/// Returns a fixed display name that does not depend on the parent theme or the style set.
		/// </summary>
		public override string FriendlyName
		{
			get { return "Boardmaker Standard Theme"; }
		}

		public AtlasTheme(Theme parentTheme)
			: base(parentTheme)
		{
			// A constant GUID, so every instance of this theme reports the same identifier.
			_uniqueID = new System.Guid("E2E4C59A-BA29-4789-8BE9-CDADD7EF7414");

			// The zero-based array positions run from Background at 0 to Accent6 at 9. The
			// position list given to GeneratePropertySet below depends on this order.
			ThemeColor[] defaultColors = new ThemeColor[]
			{
				new ThemeColor( AtlasThemeColor.Background.ToString(),         Color.FromArgb( 255, 255, 255, 255 ) ), // White
				new ThemeColor( AtlasThemeColor.Text.ToString(),               Color.FromArgb( 255, 000, 000, 000 ) ), // Black
				new ThemeColor( AtlasThemeColor.BackgroundSecondary.ToString(),Color.FromArgb( 255, 238, 236, 225 ) ), // Grey Brown 1
				new ThemeColor( AtlasThemeColor.TextAccent.ToString(),         Color.FromArgb( 255, 031, 073, 125 ) ), // Blue Text 2
				new ThemeColor( AtlasThemeColor.Accent1.ToString(),            Color.FromArgb( 255, 079, 129, 189 ) ), // Blue Accent 1
				new ThemeColor( AtlasThemeColor.Accent2.ToString(),            Color.FromArgb( 255, 192, 080, 077 ) ), // Red Accent 2
				new ThemeColor( AtlasThemeColor.Accent3.ToString(),            Color.FromArgb( 255, 155, 187, 089 ) ), // Green Accent 3
				new ThemeColor( AtlasThemeColor.Accent4.ToString(),            Color.FromArgb( 255, 128, 100, 162 ) ), // Purple Accent 4
				new ThemeColor( AtlasThemeColor.Accent5.ToString(),            Color.FromArgb( 255, 075, 172, 198 ) ), // Aqua Accent 5
				new ThemeColor( AtlasThemeColor.Accent6.ToString(),            Color.FromArgb( 255, 247, 150, 070 ) ), // Orange Accent 6
			};

			ThemeStyleSet defaultStyleSet = new ThemeStyleSet(this, "Xpress Default", defaultColors);
			_styleSetList.Add(defaultStyleSet);

			// Each entry starts with a Rectangle shape and a solid border. The named setups then
			// override it. Setups 0 and 2 switch to RoundedRect1 and setup 3 to Circle, so only
			// "Colored Fill" stays a rectangle.
			ThemePropSetup[] defaultButtonSetups = new ThemePropSetup[4];
			for (int i = 0; i < defaultButtonSetups.Length; i++)
			{
				defaultButtonSetups[i] = new ThemePropSetup(this, null);
				defaultButtonSetups[i].Shape = ShapeType.Rectangle;
				defaultButtonSetups[i].BorderStyle = ThemeLineStyle.Solid;
			}
			defaultButtonSetups[0].Name = "Standard Button";
			// BgGradient is None here, so the white gradient color is set but paired with no
			// gradient.
			defaultButtonSetups[0].BgColor = new ThemeColorRef(Color.White, null, 0);
			defaultButtonSetups[0].BgGradient = ThemeGradient.None;
			defaultButtonSetups[0].BgGradientColor = new ThemeColorRef(Color.White, null, 0);
			defaultButtonSetups[0].BorderColor = new ThemeColorRef(null, 4, 0);
			defaultButtonSetups[0].BorderWidth = 2;
			defaultButtonSetups[0].Shape = ShapeType.RoundedRect1;
			defaultButtonSetups[1].Name = "Colored Fill";
			defaultButtonSetups[1].BgColor = new ThemeColorRef(null, 0, 0);
			defaultButtonSetups[1].BgGradient = ThemeGradient.None;
			defaultButtonSetups[1].BgGradientColor = new ThemeColorRef(Color.White, null, 0);
			defaultButtonSetups[1].BorderColor = new ThemeColorRef(null, 0, 5);
			defaultButtonSetups[1].BorderWidth = 1;
			defaultButtonSetups[2].Name = "Gradient Fill 1";
			defaultButtonSetups[2].BgColor = new ThemeColorRef(null, 0, 0);
			// The two gradient setups differ in gradient type and in the second color. Setup 2
			// uses ThemeColorRef(null, 0, 5) under AmberWater, and setup 3 uses white under
			// FirstRun.
			defaultButtonSetups[2].BgGradient = ThemeGradient.AmberWater;
			defaultButtonSetups[2].BgGradientColor = new ThemeColorRef(null, 0, 5);
			defaultButtonSetups[2].BorderColor = new ThemeColorRef(Color.White, null, 0);
			defaultButtonSetups[2].BorderWidth = 3;
			defaultButtonSetups[2].Shape = ShapeType.RoundedRect1;
			defaultButtonSetups[3].Name = "Gradient Fill 2";
			defaultButtonSetups[3].BgColor = new ThemeColorRef(null, 0, 0);
			defaultButtonSetups[3].BgGradient = ThemeGradient.FirstRun;
			defaultButtonSetups[3].BgGradientColor = new ThemeColorRef(Color.White, null, 0);
			defaultButtonSetups[3].BorderColor = new ThemeColorRef(null, 0, 2);
			defaultButtonSetups[3].BorderWidth = 2;
			defaultButtonSetups[3].Shape = ShapeType.Circle;
			// Positions 4 to 9 are Accent1 through Accent6 in defaultColors. The style set
			// receives these six color positions together with the four button setups.
			defaultStyleSet.GeneratePropertySet(new int[] { 4,5,6,7,8,9 }, defaultButtonSetups);

			FinalizeSubClasses();
			// Selects entry 0 of _styleSetList as the current set.
			CurStyleSet = 0;

			// Slots for ThemeClassType values not assigned here keep whatever the base constructor
			// left in _classArray.
			_classArray[(int)ThemeClassType.Window] = new AtlasWindowClass( this );
			_classArray[(int)ThemeClassType.Button] = new AtlasButtonClass( this );
			_classArray[(int)ThemeClassType.Edit] = new AtlasEditClass( this );
			_classArray[(int)ThemeClassType.Groupbox] = new AtlasGroupboxClass( this );
			_classArray[(int)ThemeClassType.Line] = new AtlasLineClass( this );
			_classArray[(int)ThemeClassType.TabControl] = new AtlasTabControlClass( this );
			_classArray[(int)ThemeClassType.StateControl] = new AtlasStateControlClass( this );
			_classArray[(int)ThemeClassType.ComboBox] = new AtlasComboBoxClass( this );
			_classArray[(int)ThemeClassType.ScrollBar] = new AtlasScrollBarClass( this );
		}
	}
}
