/*
 * Defines the flat theme: a fixed GUID, a ten-color palette, four named property setups, default
 * drawing properties for tabs, group boxes and check/radio controls, and the factory that creates
 * its nine control classes. The constructor runs in a fixed order. It sets the identity first. It
 * then builds the "Default" style set from GetThemeColors and GetThemePropSetup. Next it fills the
 * shared ThemeProp fields with their Set* defaults. The control classes come last, because their
 * subclasses read those ThemeProp fields through a cast of their theme while they are being
 * constructed. Every Get*, Set* and Add* step is virtual, so a derived theme can replace any of
 * them.
 */
using System;
using System.Drawing;
using System.Resources;

using Common.Base.DataTypes;

using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	/// <summary>
	/// Its virtual hooks are called from the constructor. An override in a derived theme therefore
	/// runs before that derived class's own constructor body, and must not depend on fields that
	/// body sets.
	/// </summary>
	public class FlatTheme : global::PelteMex.Rubicon.Themes.Theme
	{
		/// <summary>
		/// Called first in the constructor to set _uniqueID. A derived theme that does not override
		/// this has the same GUID as FlatTheme.
		/// </summary>
		protected virtual Guid GetThemeGuid() => new Guid("FA8ED766-6BE5-4478-9AE7-C16470A569B0");

		#region Theme properties

		/// <summary>
		/// TabProps draws unselected tabs and TabSelectProps draws focused tabs. The two background
		/// props draw the strip behind the tabs, either with or without a fill. FlatTabControlClass
		/// clones them each time it draws.
		/// </summary>
		public ThemeProp TabProps;
		public ThemeProp TabSelectProps;
		public ThemeProp TabBackgroundProps;
		public ThemeProp TabNoBackgroundProps;

		/// <summary>
		/// Top-corner radius for tabs, also halved for the tab client inset. It is 0 here, so that
		/// inset falls back to TabProps.BorderWidth.
		/// </summary>
		public int TabRadius;

		/// <summary>
		/// GroupboxProps styles the title strip, and GroupboxBodyProps styles the frame drawn below
		/// and partly under it.
		/// </summary>
		public ThemeProp GroupboxProps;
		public ThemeProp GroupboxBodyProps;

		public int GroupboxRadius;

		public ThemeProp CheckFrameProps;
		public ThemeProp CheckCheckProps;
		public ThemeProp RadioFrameProps;
		public ThemeProp RadioCheckProps;
		public int CheckFrameRadius;

		#endregion Theme properties

		#region Theme member properties

		public override string FriendlyName => "Flat Theme";

		public override string FontFamily => "Verdana";

		/// <summary>
		/// Matches the 14 given to every FontSize set in this class.
		/// </summary>
		public override int FontSize => 14;

		/// <summary>
		/// Evaluated on every read, so it follows the current IsPowerUser value rather than the
		/// value at construction.
		/// </summary>
		public override bool UserAccessible => LWData.LWDataManager.IsPowerUser;

		#endregion Theme member properties

		public FlatTheme(Theme parentTheme) : base(parentTheme)
		{
			this._uniqueID = this.GetThemeGuid();

			ThemeStyleSet set = new ThemeStyleSet(this, "Default", this.GetThemeColors());

			_styleSetList.Add(set);

			// GetThemePropSetup is evaluated here, after the set is already in _styleSetList, and
			// it reads this.Colors for some of its colors.
			set.GeneratePropertySet(new int[] { 4, 5, 6, 7, 8, 9 }, this.GetThemePropSetup());
			this.FinalizeSubClasses();
			this.CurStyleSet = 0;

			// Each ThemeProp must exist before its Set* call, because those methods assign into it
			// and would throw a NullReferenceException on a null field.
			TabProps = new ThemeProp(this, null);
			TabSelectProps = new ThemeProp(this, null);
			TabBackgroundProps = new ThemeProp(this, null);
			TabNoBackgroundProps = new ThemeProp(this, null);
			this.SetTabProps();

			GroupboxProps = new ThemeProp(this, null);
			GroupboxBodyProps = new ThemeProp(this, null);
			this.SetGroupboxProps();

			CheckFrameProps = new ThemeProp(this, null);
			CheckCheckProps = new ThemeProp(this, null);
			RadioFrameProps = new ThemeProp(this, null);
			RadioCheckProps = new ThemeProp(this, null);
			this.SetStateCtrlProps();

			// The classes are created only after every ThemeProp field is filled, because the tab
			// and group box subclass constructors read them. Each of these nine types has a branch
			// in AddThemeClass, so none of these slots receives null.
			_classArray[(int)ThemeClassType.Window] = this.AddThemeClass(ThemeClassType.Window);
			_classArray[(int)ThemeClassType.Button] = this.AddThemeClass(ThemeClassType.Button);
			_classArray[(int)ThemeClassType.Edit] = this.AddThemeClass(ThemeClassType.Edit);
			_classArray[(int)ThemeClassType.Groupbox] = this.AddThemeClass(ThemeClassType.Groupbox);
			_classArray[(int)ThemeClassType.Line] = this.AddThemeClass(ThemeClassType.Line);
			_classArray[(int)ThemeClassType.TabControl] = this.AddThemeClass(ThemeClassType.TabControl);
			_classArray[(int)ThemeClassType.StateControl] = this.AddThemeClass(ThemeClassType.StateControl);
			_classArray[(int)ThemeClassType.ComboBox] = this.AddThemeClass(ThemeClassType.ComboBox);
			_classArray[(int)ThemeClassType.ScrollBar] = this.AddThemeClass(ThemeClassType.ScrollBar);
		}

		//class creation
		protected virtual ThemeClass AddThemeClass(ThemeClassType type)
		{
			// Maps each of the nine handled ThemeClassType values to its Flat* class and returns
			// null for any other value. The constructor requests only these nine.
			if (type == ThemeClassType.Window)
				return new FlatWindowClass(this);
			else if (type == ThemeClassType.Button)
				return new FlatButtonClass(this);
			else if (type == ThemeClassType.Edit)
				return new FlatEditClass(this);
			else if (type == ThemeClassType.Groupbox)
				return new FlatGroupboxClass(this);
			else if (type == ThemeClassType.Line)
				return new FlatLineClass(this);
			else if (type == ThemeClassType.TabControl)
				return new FlatTabControlClass(this);
			else if (type == ThemeClassType.StateControl)
				return new FlatStateControlClass(this);
			else if (type == ThemeClassType.ComboBox)
				return new FlatComboBoxClass(this);
			else if (type == ThemeClassType.ScrollBar)
				return new FlatScrollBarClass(this);
			else
				return null;
		}

		//Defaults
		/// <summary> Sets the themeprops for the tabs and the tab background </summary>
		protected virtual void SetTabProps()
		{
			// Unselected tabs have a solid fill with the same ARGB as the palette's kColor_Orange
			// entry, border width 0, and black regular text at size 14.
			TabProps.BgColor = Color.FromArgb(0xFF, 0xFF, 0xCC, 0x33);
			TabProps.BgGradient = ThemeGradient.None;
			TabProps.BgGradientColor = Color.FromArgb(0xFF, 0xFF, 0xCC, 0x33);
			TabProps.BorderColor = Color.Transparent;
			TabProps.BorderWidth = 0;
			TabProps.FontSize = 14;
			TabProps.FontColor = Color.Black;
			TabProps.FontBgColor = Color.Transparent;
			TabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			// Focused tabs share TabBackgroundProps' fill color. MiddlePart still replaces BgColor
			// on its clone with the subclass color.
			TabSelectProps.BgColor = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xCC);
			TabSelectProps.BgGradient = ThemeGradient.None;
			TabSelectProps.BgGradientColor = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xCC);
			TabSelectProps.BorderColor = Color.Transparent;
			TabSelectProps.BorderWidth = 0;
			TabSelectProps.FontSize = 14;
			TabSelectProps.FontColor = Color.Black;
			TabSelectProps.FontBgColor = Color.Transparent;
			TabSelectProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			TabBackgroundProps.BgColor = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xCC);
			TabBackgroundProps.BorderColor = Color.Transparent;
			TabBackgroundProps.BorderWidth = 0;
			TabBackgroundProps.Shape = ShapeType.Rectangle;

			// Used when a tab control has no highlighted strip: the fill is transparent and there
			// is no border.
			TabNoBackgroundProps.BgColor = Color.Transparent;
			TabNoBackgroundProps.BorderColor = Color.Transparent;
			TabNoBackgroundProps.BorderWidth = 0;
			TabNoBackgroundProps.Shape = ShapeType.Rectangle;

			TabRadius = 0;
		}

		protected virtual void SetGroupboxProps()
		{
			// Title strip. By default DfltGroupbox.GetRect takes its border width of 2 as the
			// client inset, because GroupboxRadius is 0.
			GroupboxProps.BgColor = new ThemeColorRef(null, 2, 1);
			GroupboxProps.BgGradient = ThemeGradient.None;
			GroupboxProps.BgGradientColor = new ThemeColorRef(null, 2, 4);
			GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
			GroupboxProps.BorderWidth = 2;
			GroupboxProps.Shape = ShapeType.Rectangle;

			GroupboxProps.FontSize = 14;
			GroupboxProps.FontColor = new ThemeColorRef(null, 1, 0);
			GroupboxProps.FontBgColor = Color.Transparent;
			GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			// Body frame. Its BorderWidth of 2 is how far DfltGroupbox moves the body up under the
			// title strip.
			GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
			GroupboxBodyProps.BgGradient = ThemeGradient.None;
			GroupboxBodyProps.BorderColor = Color.Black;
			GroupboxBodyProps.BorderWidth = 2;
			GroupboxBodyProps.Shape = ShapeType.Rectangle;

			// At 0 the title text gets no horizontal inset in DrawText, and the client inset uses
			// the title border width.
			GroupboxRadius = 0;
		}

		/// <summary> Sets the themeprops for drawing check and radio buttons </summary>
		protected virtual void SetStateCtrlProps()
		{
			// The check frame is a white rectangle with border width 0. The check mark below is a
			// green Checkmark shape, and its gradient is left at the ThemeProp default.
			CheckFrameProps.Shape = ShapeType.Rectangle;
			CheckFrameProps.BgGradient = ThemeGradient.None;
			CheckFrameProps.BgColor = Color.White;
			CheckFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
			CheckFrameProps.BorderWidth = 0;
			
			CheckCheckProps.Shape = ShapeType.Checkmark;
			CheckCheckProps.BgColor = Color.Green;
			CheckCheckProps.BorderColor = Color.Green;

			CheckFrameRadius = 0;

			// The radio frame is a white circle with a 1-wide border. The inner dot's fill has the
			// same ARGB as the palette's kColor_Blue entry.
			RadioFrameProps.Shape = ShapeType.Circle;
			RadioFrameProps.BgGradient = ThemeGradient.None;
			RadioFrameProps.BgColor = Color.White;
			RadioFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
			RadioFrameProps.BorderWidth = 1;

			RadioCheckProps.Shape = ShapeType.Circle;
			RadioCheckProps.BorderColor = Color.FromArgb(0xFF, 0x15, 0x5F, 0x93);
			RadioCheckProps.BgColor = Color.FromArgb(0xFF, 0x33, 0x99, 0xFF);
			RadioCheckProps.BgGradient = ThemeGradient.None;
			RadioCheckProps.BgGradientColor = Color.FromArgb(0xFF, 0x33, 0x99, 0xFF);
		}

		/// <summary>
		/// Each entry is named by its AtlasThemeColor member through enum ToString(), so renaming
		/// an enum member renames the palette entry.
		/// </summary>
		protected virtual ThemeColor[] GetThemeColors()
		{
			return new[] {
				new ThemeColor(AtlasThemeColor.kColor_3DDark.ToString(), Color.FromArgb(0xFF, 0x33, 0x33, 0x33)),
				new ThemeColor(AtlasThemeColor.kColor_3DMiddle.ToString(), Color.FromArgb(0xFF, 0x00, 0x00, 0x00)),
				new ThemeColor(AtlasThemeColor.kColor_3DShadow.ToString(), Color.FromArgb(0xFF, 0x99, 0x99, 0x99)),
				new ThemeColor(AtlasThemeColor.kColor_White.ToString(), Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF)),
				new ThemeColor(AtlasThemeColor.kColor_Red.ToString(), Color.FromArgb(0xFF, 0xDD, 0x1A, 0x1F)),
				new ThemeColor(AtlasThemeColor.kColor_Orange.ToString(), Color.FromArgb(0xFF, 0xFF, 0xCC, 0x33)),
				new ThemeColor(AtlasThemeColor.kColor_Yellow.ToString(), Color.FromArgb(0xFF, 0xF7, 0xFF, 0x23)),
				new ThemeColor(AtlasThemeColor.kColor_Green.ToString(), Color.FromArgb(0xFF, 0x1D, 0xB4, 0x15)),
				new ThemeColor(AtlasThemeColor.kColor_Blue.ToString(), Color.FromArgb(0xFF, 0x33, 0x99, 0xFF)),
				new ThemeColor(AtlasThemeColor.kColor_Pink.ToString(), Color.FromArgb(0xFF, 0xFF, 0x23, 0x93))
			};
		}

		/// <summary>
		/// Four setups at fixed indexes 0 to 3: Default, Colored Fill, White Face and Round. Each
		/// one sets the same twelve properties, so none of them inherits a leftover default. Round
		/// is White Face with a RoundedRect1 shape and a different font color.
		/// </summary>
		protected virtual ThemePropSetup[] GetThemePropSetup()
		{
			ThemePropSetup[] retval = new[]{
				new ThemePropSetup(this, null), 
				new ThemePropSetup(this, null), 
				new ThemePropSetup(this, null), 
				new ThemePropSetup(this, null)
			};

			//Setup Default
			int setupIndex = 0;
			retval[setupIndex].Name = "Default";
			retval[setupIndex].BgColor = new ThemeColorRef(null, 0, 1);
			retval[setupIndex].BgGradient = ThemeGradient.None;
			retval[setupIndex].BgGradientColor = new ThemeColorRef(null, 0, 3);
			retval[setupIndex].BorderColor = Color.Black;
			retval[setupIndex].BorderWidth = 0;
			retval[setupIndex].Shape = ShapeType.Rectangle;
			retval[setupIndex].BorderStyle = ThemeLineStyle.Solid;
			retval[setupIndex].FontSize = 14;						
			retval[setupIndex].FontColor = this.Colors[1][0];
			retval[setupIndex].FontBgColor = Color.Transparent;
			retval[setupIndex].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			//Setup Colored Fills
			setupIndex = 1;
			retval[setupIndex].Name = "Colored Fill";
			retval[setupIndex].BgColor = new ThemeColorRef(null, 0, 0);
			retval[setupIndex].BgGradient = ThemeGradient.None;
			retval[setupIndex].BgGradientColor = new ThemeColorRef(null, 0, 4);
			retval[setupIndex].BorderColor = new ThemeColorRef(null, 0, 7);
			retval[setupIndex].BorderWidth = 0;
			retval[setupIndex].Shape = ShapeType.Rectangle;
			retval[setupIndex].BorderStyle = ThemeLineStyle.Solid;			
			retval[setupIndex].FontSize = 14;
			retval[setupIndex].FontColor = this.Colors[3][5];
			retval[setupIndex].FontBgColor = Color.Transparent;
			retval[setupIndex].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			//Setup White Face
			setupIndex = 2;
			retval[setupIndex].Name = "White Face";
			retval[setupIndex].BgColor = Color.White;
			retval[setupIndex].BgGradient = ThemeGradient.None;
			retval[setupIndex].BgGradientColor = this.Colors[0][0];
			retval[setupIndex].BorderColor = new ThemeColorRef(null, 0, 0);
			retval[setupIndex].BorderWidth = 2;
			retval[setupIndex].Shape = ShapeType.Rectangle;
			retval[setupIndex].BorderStyle = ThemeLineStyle.Solid;			
			retval[setupIndex].FontSize = 14;
			retval[setupIndex].FontColor = Color.Black;
			retval[setupIndex].FontBgColor = Color.Transparent;
			retval[setupIndex].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			//Setup Round
			setupIndex = 3;
			retval[setupIndex].Name = "Round";
			retval[setupIndex].BgColor = Color.White;
			retval[setupIndex].BgGradient = ThemeGradient.None;
			retval[setupIndex].BgGradientColor = this.Colors[0][0];
			retval[setupIndex].BorderColor = new ThemeColorRef(null, 0, 0);
			retval[setupIndex].BorderWidth = 2;
			// The only setup with a rounded shape; the other three use Rectangle.
			retval[setupIndex].Shape = ShapeType.RoundedRect1;
			retval[setupIndex].BorderStyle = ThemeLineStyle.Solid;			
			retval[setupIndex].FontSize = 14;
			retval[setupIndex].FontColor = this.Colors[1][0];
			retval[setupIndex].FontBgColor = Color.Transparent;
			retval[setupIndex].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

			return retval;
		}
	}
}
