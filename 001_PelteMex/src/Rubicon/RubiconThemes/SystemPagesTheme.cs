/*
 * Builds a theme on top of a parent theme for system pages, under a fixed GUID and with a single
 * style set named "System Pages". Most of that style set's colors come from SystemThemeColors. The
 * theme has fixed font settings and separate on and off properties for toggle sets. Its
 * constructor then replaces nine class slots with the system-pages classes. The theme reports
 * itself as user accessible only while the current user is a power user.
 */
using System;
using System.Drawing;
using System.Xml.Schema;
using System.Xml.Serialization;

using Common;
using Briteza.Tts;

using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using PelteMex.LWData;
namespace PelteMex.Rubicon.RubiconThemes
{
	public class SystemPagesTheme : Theme
	{
		/// <summary>
		/// The on and off appearances for toggle sets, plus their corner radius; SetToggleSetProps
		/// fills all three.
		/// </summary>
		public ThemeProp ToggleSetOnProps;
		public ThemeProp ToggleSetOffProps;
		public int ToggleSetRadius;

		public override string FriendlyName
		{
			get
			{
				return "System Pages Theme";
			}
		}

		public override bool UserAccessible
		{
			get
			{
				// Read on every access, so the result follows LWDataManager.IsPowerUser rather
				// than being fixed at construction.
				return LWDataManager.IsPowerUser;
			}
		}

		public SystemPagesTheme(Theme parentTheme) : base(parentTheme)
		{
			_uniqueID = new Guid("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14");

			// Color is a struct, so the SystemThemeColors values are copied at this point. Later
			// changes to those statics do not reach this style set.
			ThemeColor[] _defaultCurColors = new ThemeColor[]
			{
				new ThemeColor(AtlasThemeColor.Default.ToString(), SystemThemeColors.Control),
				new ThemeColor(AtlasThemeColor.DefaultText.ToString(), SystemThemeColors.ControlText),
				new ThemeColor(AtlasThemeColor.Background.ToString(), SystemThemeColors.Window),
				new ThemeColor(AtlasThemeColor.BackgroundText.ToString(), SystemThemeColors.WindowText),
				new ThemeColor(AtlasThemeColor.Active.ToString(), SystemThemeColors.GradientActiveCaption),
				new ThemeColor(AtlasThemeColor.Inactive.ToString(), SystemThemeColors.GradientInactiveCaption),
				new ThemeColor(AtlasThemeColor.AddAttention.ToString(), Color.Green),
				new ThemeColor(AtlasThemeColor.RemoveAttention.ToString(), Color.Blue),
				new ThemeColor(AtlasThemeColor.SubtleBorders.ToString(), SystemThemeColors.ControlLight),
				new ThemeColor(AtlasThemeColor.WindowBorders.ToString(), Color.FromArgb(255, 60, 60, 60))
			};

			ThemeStyleSet _defaultStyle = new ThemeStyleSet(this, "System Pages", _defaultCurColors);
			_styleSetList.Add(_defaultStyle);

			FinalizeSubClasses();
			CurStyleSet = 0; // default style

			// Both props must exist before SetToggleSetProps writes into them; calling it first
			// would dereference null fields.
			ToggleSetOnProps = new ThemeProp(this, null);
			ToggleSetOffProps = new ThemeProp(this, null);
			SetToggleSetProps();

			// Each slot is indexed by ThemeClassType and replaces whatever class the base theme
			// placed there.
			_classArray[(int)ThemeClassType.Window] = new SystemPagesWindowClass(this);
			_classArray[(int)ThemeClassType.Button] = new SystemPagesButtonClass(this);
			_classArray[(int)ThemeClassType.Edit] = new SystemPagesEditClass(this);
			_classArray[(int)ThemeClassType.Groupbox] = new SystemPagesGroupboxClass(this);
			_classArray[(int)ThemeClassType.Line] = new SystemPagesLineClass(this); ;
			_classArray[(int)ThemeClassType.TabControl] = new SystemPagesTabControlClass(this);
			_classArray[(int)ThemeClassType.StateControl] = new SystemPagesStateControlClass(this);
			_classArray[(int)ThemeClassType.ComboBox] = new SystemPagesComboBoxClass(this);
			_classArray[(int)ThemeClassType.ScrollBar] = new SystemPagesScrollBarClass(this);
		}

		public override string FontFamily
		{
			get
			{
				return "Gilroy";
			}
		}

		public override int FontSize
		{
			get
			{
				return 14;
			}
		}

		public override Color FontColor
		{
			get
			{
				return Color.FromArgb(255, 45, 45, 45);
			}
		}


		/// <summary>
		/// Virtual and called from the constructor, so an override in a derived theme runs before
		/// that derived constructor's body.
		/// </summary>
		protected virtual void SetToggleSetProps()
		{
			// The on state is a flat mid grey, while the off state runs a downward gradient from
			// near-white (253) to a lighter grey (231). Both states share the same 153-grey,
			// one-pixel border.
			ToggleSetOnProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 188, 188, 188));
			ToggleSetOnProps.BgGradient = ThemeGradient.None;
			ToggleSetOnProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
			ToggleSetOnProps.BorderWidth = 1;

			ToggleSetOffProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 253, 253, 253));
			ToggleSetOffProps.BgGradient = ThemeGradient.Down;
			ToggleSetOffProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 231, 231, 231));
			ToggleSetOffProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
			ToggleSetOffProps.BorderWidth = 1;

			ToggleSetRadius = 6;
		}
	}
}
