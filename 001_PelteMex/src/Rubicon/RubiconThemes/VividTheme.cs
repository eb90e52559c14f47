/*
 * Builds the Vivid theme: the constructor assigns a fixed GUID, creates a "Default" style set from
 * a ten-color palette and four property setups, finalizes subclasses, fills the tab and
 * check/radio props, and then fills _classArray with one theme class per control type through
 * AddThemeClass. GetThemeGuid, GetThemeColors, GetThemePropSetup, SetTabProps, SetStateCtrlProps
 * and AddThemeClass are protected virtual, so a derived theme can replace any of these pieces.
 */
using System;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class VividTheme : PelteMex.Rubicon.Themes.Theme
	{
		/// <summary>
		/// The constructor stores the result in _uniqueID; Guid.Parse throws FormatException on
		/// malformed text.
		/// </summary>
		protected virtual Guid GetThemeGuid()
		{
			return Guid.Parse("F6236E89-AF54-4094-B953-7259CEE043CE");
		}

		public override string FriendlyName
		{
			get
			{
				return "Vivid Theme";
			}
		}

		public override string FontFamily
		{
			get
			{
				return "Tahoma";
			}
		}

		public override int FontSize
		{
			get
			{
				return 14;
			}
		}

		public VividTheme(PelteMex.Rubicon.Themes.Theme parentTheme) : base(parentTheme)
		{
			this._uniqueID = this.GetThemeGuid();
			// The palette from GetThemeColors goes into the new style set, which is added to
			// _styleSetList before its property set is generated.
			PelteMex.Rubicon.Themes.ThemeStyleSet themeStyleSet = new PelteMex.Rubicon.Themes.ThemeStyleSet(this, "Default", this.GetThemeColors());
			this._styleSetList.Add(themeStyleSet);
			int[] propSetIndex = new int[]
			{
				4,
				5,
				6,
				7,
				8,
				9
			};
			themeStyleSet.GeneratePropertySet(propSetIndex, this.GetThemePropSetup());
			this.FinalizeSubClasses();
			this.CurStyleSet = 0;
			// FancyTabProps must be created before SetTabProps writes into it, or that call hits a
			// null reference; the same holds for the four check and radio props before
			// SetStateCtrlProps.
			this.FancyTabProps = new ThemeProp(this);
			this.SetTabProps();
			this.CheckFrameProps = new ThemeProp(this);
			this.CheckCheckProps = new ThemeProp(this);
			this.RadioFrameProps = new ThemeProp(this);
			this.RadioCheckProps = new ThemeProp(this);
			this.SetStateCtrlProps();
			// Each slot is indexed by the ThemeClassType value cast to int; AddThemeClass returns
			// null for types it does not handle.
			this._classArray[(int)ThemeClassType.Window] = this.AddThemeClass(ThemeClassType.Window);
			this._classArray[(int)ThemeClassType.Button] = this.AddThemeClass(ThemeClassType.Button);
			this._classArray[(int)ThemeClassType.Edit] = this.AddThemeClass(ThemeClassType.Edit);
			this._classArray[(int)ThemeClassType.Groupbox] = this.AddThemeClass(ThemeClassType.Groupbox);
			this._classArray[(int)ThemeClassType.Line] = this.AddThemeClass(ThemeClassType.Line);
			this._classArray[(int)ThemeClassType.TabControl] = this.AddThemeClass(ThemeClassType.TabControl);
			this._classArray[(int)ThemeClassType.StateControl] = this.AddThemeClass(ThemeClassType.StateControl);
			this._classArray[(int)ThemeClassType.ComboBox] = this.AddThemeClass(ThemeClassType.ComboBox);
			this._classArray[(int)ThemeClassType.ScrollBar] = this.AddThemeClass(ThemeClassType.ScrollBar);
		}

		/// <summary>
		/// Maps each of nine control types to its Vivid class built with this theme, and any other
		/// type to null; an override can replace one type and call the base method for the rest.
		/// </summary>
		protected virtual PelteMex.Rubicon.Themes.ThemeClass AddThemeClass(ThemeClassType type)
		{
			PelteMex.Rubicon.Themes.ThemeClass result;
			if (type == ThemeClassType.Window)
			{
				result = new VividWindowClass(this);
			}
			else
			{
				if (type == ThemeClassType.Button)
				{
					result = new VividButtonClass(this);
				}
				else
				{
					if (type == ThemeClassType.Edit)
					{
						result = new VividEditClass(this);
					}
					else
					{
						if (type == ThemeClassType.Groupbox)
						{
							result = new VividGroupboxClass(this);
						}
						else
						{
							if (type == ThemeClassType.Line)
							{
								result = new VividLineClass(this);
							}
							else
							{
								if (type == ThemeClassType.TabControl)
								{
									result = new VividTabControlClass(this);
								}
								else
								{
									if (type == ThemeClassType.StateControl)
									{
										result = new VividStateControlClass(this);
									}
									else
									{
										if (type == ThemeClassType.ComboBox)
										{
											result = new VividComboBoxClass(this);
										}
										else
										{
											if (type == ThemeClassType.ScrollBar)
											{
												result = new VividScrollBarClass(this);
											}
											else
											{
												result = null;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// FancyTabProps.BorderWidth gets a copy of FancyBorderWidth (14) here, so changing that
		/// field later leaves the tab border unchanged until SetTabProps runs again.
		/// </summary>
		protected virtual void SetTabProps()
		{
			this.TabRadius = 10;
			this.FancyBorderWidth = 14;
			this.FancyTabProps.BgColor = this.Colors[4][0];
			this.FancyTabProps.BgGradient = ThemeGradient.Rectangle2;
			this.FancyTabProps.BgGradientColor = this.Colors[4][4];
			this.FancyTabProps.BorderColor = this.Colors[0][6];
			this.FancyTabProps.BorderWidth = this.FancyBorderWidth;
			this.FancyTabProps.FontSize = 12;
			this.FancyTabProps.FontColor = this.Colors[0][0];
			this.FancyTabProps.FontBgColor = Color.Transparent;
			this.FancyTabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
		}

		/// <summary>
		/// Check and radio props share colors and border width 2; they differ in frame gradient
		/// (DownRight versus EllipseDown), and only the check frame gets a corner radius, 3.
		/// </summary>
		protected virtual void SetStateCtrlProps()
		{
			this.CheckFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
			this.CheckFrameProps.BgGradient = ThemeGradient.DownRight;
			this.CheckFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
			this.CheckFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
			this.CheckFrameProps.BorderWidth = 2;
			this.CheckCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
			this.CheckCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
			this.CheckCheckProps.BorderWidth = 2;
			this.CheckFrameRadius = 3;
			this.RadioFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
			this.RadioFrameProps.BgGradient = ThemeGradient.EllipseDown;
			this.RadioFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
			this.RadioFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
			this.RadioFrameProps.BorderWidth = 2;
			this.RadioCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
			this.RadioCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
			this.RadioCheckProps.BorderWidth = 2;
		}

		/// <summary>
		/// Ten entries, each named by its AtlasThemeColor member via ToString and given an opaque
		/// ARGB value (alpha 255).
		/// </summary>
		protected virtual ThemeColor[] GetThemeColors()
		{
			return new ThemeColor[]
			{
				new ThemeColor(AtlasThemeColor.White.ToString(), Color.FromArgb(255, 255, 255, 255)),
				new ThemeColor(AtlasThemeColor.Black.ToString(), Color.FromArgb(255, 0, 0, 0)),
				new ThemeColor(AtlasThemeColor.WhiteBlueTone.ToString(), Color.FromArgb(255, 230, 235, 245)),
				new ThemeColor(AtlasThemeColor.WhitishYellow1.ToString(), Color.FromArgb(255, 255, 255, 255)),
				new ThemeColor(AtlasThemeColor.Brown.ToString(), Color.FromArgb(255, 110, 45, 5)),
				new ThemeColor(AtlasThemeColor.Green.ToString(), Color.FromArgb(255, 0, 170, 35)),
				new ThemeColor(AtlasThemeColor.Blue.ToString(), Color.FromArgb(255, 0, 80, 140)),
				new ThemeColor(AtlasThemeColor.Orange.ToString(), Color.FromArgb(255, 225, 125, 0)),
				new ThemeColor(AtlasThemeColor.SoftLavender.ToString(), Color.FromArgb(255, 140, 170, 255)),
				new ThemeColor(AtlasThemeColor.DarkScarlet.ToString(), Color.FromArgb(255, 60, 30, 0))
			};
		}

		/// <summary>
		/// The loop gives all four setups shared defaults, so the per-index assignments must stay
		/// after it or the defaults would overwrite them. Every setup then sets its own Shape, so
		/// the loop's RoundedRect1 survives in none: setups 0 to 2 become Rectangle and setup 3
		/// RoundedRect2. Only setup 1 replaces the font color; border style, font size, font
		/// background and style stay as the loop set them.
		/// </summary>
		protected virtual PelteMex.Rubicon.Themes.ThemePropSetup[] GetThemePropSetup()
		{
			PelteMex.Rubicon.Themes.ThemePropSetup[] propSetups = new PelteMex.Rubicon.Themes.ThemePropSetup[]
			{
				new PelteMex.Rubicon.Themes.ThemePropSetup(this),
				new PelteMex.Rubicon.Themes.ThemePropSetup(this),
				new PelteMex.Rubicon.Themes.ThemePropSetup(this),
				new PelteMex.Rubicon.Themes.ThemePropSetup(this)
			};
			for (int i = 0; i < propSetups.Length; i++)
			{
				propSetups[i].Shape = ShapeType.RoundedRect1;
				propSetups[i].BorderStyle = ThemeLineStyle.Solid;
				propSetups[i].FontSize = 14;
				propSetups[i].FontColor = this.Colors[1][0];
				propSetups[i].FontBgColor = Color.Transparent;
				propSetups[i].FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
			}
			propSetups[0].Name = "Gradient Fill";
			propSetups[0].BgColor = this.Colors[0][0];
			propSetups[0].BgGradient = ThemeGradient.Rectangle2;
			propSetups[0].BgGradientColor = new ThemeColorRef(null, 0, 1);
			propSetups[0].BorderColor = new ThemeColorRef(null, 0, 0);
			propSetups[0].BorderWidth = 3;
			propSetups[0].Shape = ShapeType.Rectangle;
			propSetups[1].Name = "Colored Fill";
			propSetups[1].BgColor = new ThemeColorRef(null, 0, 0);
			propSetups[1].BgGradient = ThemeGradient.Rectangle2;
			propSetups[1].BgGradientColor = new ThemeColorRef(null, 0, 4);
			propSetups[1].BorderColor = new ThemeColorRef(null, 0, 7);
			propSetups[1].BorderWidth = 1;
			propSetups[1].Shape = ShapeType.Rectangle;
			propSetups[1].FontColor = this.Colors[0][0];
			propSetups[2].Name = "White Face";
			propSetups[2].BgColor = this.Colors[0][0];
			propSetups[2].BgGradient = ThemeGradient.None;
			propSetups[2].BgGradientColor = this.Colors[0][0];
			propSetups[2].BorderColor = new ThemeColorRef(null, 0, 0);
			propSetups[2].BorderWidth = 3;
			propSetups[2].Shape = ShapeType.Rectangle;
			propSetups[3].Name = "Round";
			propSetups[3].BgColor = this.Colors[0][0];
			propSetups[3].BgGradient = ThemeGradient.None;
			propSetups[3].BgGradientColor = this.Colors[0][0];
			propSetups[3].BorderColor = new ThemeColorRef(null, 0, 0);
			propSetups[3].BorderWidth = 3;
			propSetups[3].Shape = ShapeType.RoundedRect2;
			return propSetups;
		}

		public ThemeProp FancyTabProps;

		public int TabRadius;

		/// <summary>
		/// Source of FancyTabProps.BorderWidth, copied once in SetTabProps.
		/// </summary>
		public int FancyBorderWidth;

		public ThemeProp CheckFrameProps;

		public ThemeProp CheckCheckProps;

		public ThemeProp RadioFrameProps;

		public ThemeProp RadioCheckProps;

		public int CheckFrameRadius;
	}
}
