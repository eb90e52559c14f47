/*
 * Supplies the Vivid theme's groupbox styles: the constructor registers six ThemedGroupbox
 * variants under System IDs 0 to 5. Group Box 1 and 2 keep separate title and body props and place
 * the client area below a title band, while Group Box 3, 4 and 5 use one prop and simply inset the
 * client area. Each derived variant lets its base constructor set defaults and then overwrites a
 * few values in its own body, so its values win.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class VividGroupboxClass : ThemeGroupboxClass
	{
		public VividGroupboxClass(Themes.Theme theme) : base(theme, null)
		{
			// IDs are positions in the System group; the hidden variant takes 1, between Group Box
			// 1 and Group Box 2.
			this.AddSubClass(new VividGroupbox1(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0)));
			this.AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 1)));
			this.AddSubClass(new VividGroupbox2(this, new ThemeSubClassId(ThemeSubClassGroup.System, 2)));
			this.AddSubClass(new VividGroupbox3(this, new ThemeSubClassId(ThemeSubClassGroup.System, 3)));
			this.AddSubClass(new VividGroupbox4(this, new ThemeSubClassId(ThemeSubClassGroup.System, 4)));
			this.AddSubClass(new VividGroupbox5(this, new ThemeSubClassId(ThemeSubClassGroup.System, 5)));
		}

		private class VividGroupbox1 : ThemedGroupbox
		{
			private ThemeProp _titleProp;

			public ThemeProp GroupboxProps;

			public ThemeProp GroupboxBodyProps;

			public int GroupboxRadius;

			/// <summary>
			/// Both props must exist before SetGroupboxProps writes into them; _prop then aliases
			/// the body props and _titleProp the title props, which GetRect reads for border width
			/// and font size.
			/// </summary>
			protected VividGroupbox1(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{
				this.GroupboxProps = new ThemeProp(this._theme);
				this.GroupboxBodyProps = new ThemeProp(this._theme);
				this.SetGroupboxProps();
				this._prop = this.GroupboxBodyProps;
				this._titleProp = this.GroupboxProps;
			}

			public VividGroupbox1(ThemeClass themeClass, ThemeSubClassId id) : this(themeClass, "Group Box 1", id)
			{
			}

			protected void SetGroupboxProps()
			{
				this.GroupboxProps.BgColor = new ThemeColorRef(System.Drawing.Color.FromArgb(255, 150, 185, 250));
				this.GroupboxProps.BgGradient = ThemeGradient.Rectangle2;
				this.GroupboxProps.BgGradientColor = new ThemeColorRef(System.Drawing.Color.FromArgb(10, 60, 135));
				this.GroupboxProps.BorderColor = new ThemeColorRef(System.Drawing.Color.FromArgb(255, 0, 170, 140));
				this.GroupboxProps.BorderWidth = 0;
				this.GroupboxProps.Shape = ShapeType.RoundedRect1;
				this.GroupboxProps.FontSize = 18;
				this.GroupboxProps.FontColor = new ThemeColorRef(null, 3, 0);
				this.GroupboxProps.FontBgColor = System.Drawing.Color.Transparent;
				this.GroupboxProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Bold);
				this.GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
				this.GroupboxBodyProps.BgGradient = ThemeGradient.None;
				this.GroupboxBodyProps.BorderColor = new ThemeColorRef(null, 6, 0);
				this.GroupboxBodyProps.BorderWidth = 3;
				this.GroupboxBodyProps.Shape = ShapeType.Rectangle;
				this.GroupboxRadius = 6;
			}

			/// <summary>
			/// Height is 2.5 times the text size in integer math (18 * 5 / 2 = 45); a border of 3
			/// moves X and Y back by 3 / 2 = 1 and widens the rectangle by 3.
			/// </summary>
			private System.Drawing.Rectangle GetTitleRect(System.Drawing.Rectangle rect, int txtSize, int borderWidth, int borderRadius)
			{
				int titleHeight = txtSize * 5 / 2;
				System.Drawing.Rectangle result = rect;
				result.X -= borderWidth / 2;
				result.Width += borderWidth;
				result.Y -= borderWidth / 2;
				result.Height = titleHeight;
				return result;
			}

			/// <summary>
			/// For Client, Y moves one pixel below the title band, the height loses that shift plus
			/// one border width, then every side is inset by max(radius / 2, border). With rect (0,
			/// 0, 300, 200), font 18, border 3, radius 6: title bottom is -1 + 45 = 44, Y = 45,
			/// Height = 200 - 45 - 3 = 152, inset = 3. Other rect types pass through unchanged.
			/// </summary>
			public override System.Drawing.Rectangle GetRect(ThemeRect rectType, System.Drawing.Rectangle rect, ThemeProp props)
			{
				System.Drawing.Rectangle result;
				if (rectType == ThemeRect.Client)
				{
					int fontSize = this._titleProp.GetFontSize(props);
					int borderWidth = this._prop.GetBorderWidth(props);
					int groupboxRadius = this.GroupboxRadius;
					int inset = System.Math.Max(groupboxRadius / 2, borderWidth);
					int top = rect.Y;
					rect.Y = this.GetTitleRect(rect, fontSize, borderWidth, groupboxRadius).Bottom + 1;
					rect.Height = rect.Height - (rect.Y - top) - borderWidth;
					result = ThemeHelper.InsetRect(rect, inset, inset, inset, inset);
				}
				else
				{
					result = rect;
				}
				return result;
			}
		}

		/// <summary>
		/// Runs after the base constructor's SetGroupboxProps, so only the body fill changes.
		/// </summary>
		private class VividGroupbox2 : VividGroupbox1
		{
			public VividGroupbox2(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Group Box 2", id)
			{
				this.GroupboxBodyProps.BgColor = new ThemeColorRef(null, 2, 0);
			}
		}

		private class VividGroupbox3 : ThemedGroupbox
		{
			public ThemeProp GroupboxProps;

			public int GroupboxRadius;

			protected VividGroupbox3(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{
				this.GroupboxProps = new ThemeProp(this._theme);
				this.SetGroupboxProps();
				this._prop = this.GroupboxProps;
			}

			public VividGroupbox3(ThemeClass themeClass, ThemeSubClassId id) : this(themeClass, "Group Box 3", id)
			{
			}

			protected void SetGroupboxProps()
			{
				this.GroupboxProps.BgColor = new ThemeColorRef(System.Drawing.Color.FromArgb(128, 255, 255, 255));
				this.GroupboxProps.BorderColor = new ThemeColorRef(System.Drawing.Color.FromArgb(255, 255, 255, 255));
				this.GroupboxProps.BorderWidth = 3;
				this.GroupboxRadius = 3;
			}

			/// <summary>
			/// With the defaults the inset is max(3 / 2 = 1, 3) = 3; other rect types pass through
			/// unchanged.
			/// </summary>
			public override System.Drawing.Rectangle GetRect(ThemeRect rectType, System.Drawing.Rectangle rect, ThemeProp props)
			{
				System.Drawing.Rectangle result;
				if (rectType == ThemeRect.Client)
				{
					int borderWidth = this._prop.GetBorderWidth(props);
					int inset = System.Math.Max(this.GroupboxRadius / 2, borderWidth);
					result = ThemeHelper.InsetRect(rect, inset, inset, inset, inset);
				}
				else
				{
					result = rect;
				}
				return result;
			}
		}

		/// <summary>
		/// With the 4-pixel border set below, the inherited GetRect inset becomes max(1, 4) = 4 if
		/// the width is read as stored.
		/// </summary>
		private class VividGroupbox4 : VividGroupbox3
		{
			private const int OuterBorderWidth = 1;

			private const int InnerBorderWidth = 3;

			public VividGroupbox4(ThemeClass themeClass, ThemeSubClassId id) : this(themeClass, "Group Box 4", id)
			{
			}

			protected VividGroupbox4(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{
				// BorderColor takes InnerBorderColor's value at this point; setting
				// InnerBorderColor later does not change the props by itself.
				this.OuterBorderColor = System.Drawing.Color.FromArgb(255, 110, 110, 110);
				this.InnerBorderColor = System.Drawing.Color.White;
				this.GroupboxProps.BgColor = System.Drawing.Color.FromArgb(255, 134, 170, 220);
				this.GroupboxProps.BorderColor = this.InnerBorderColor;
				this.GroupboxProps.BorderWidth = 4;
			}

			public System.Drawing.Color OuterBorderColor
			{
				get;
				set;
			}

			public System.Drawing.Color InnerBorderColor
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Same as Group Box 4 with the fill's alpha lowered to 128, applied after Group Box 4's
		/// constructor has run.
		/// </summary>
		private class VividGroupbox5 : VividGroupbox4
		{
			public VividGroupbox5(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Group Box 5", id)
			{
				this.GroupboxProps.BgColor = System.Drawing.Color.FromArgb(128, 134, 170, 220);
			}
		}

		/// <summary>
		/// No overrides, so all behavior comes from ThemedGroupbox.
		/// </summary>
		private class HiddenGroupbox : ThemedGroupbox
		{
			public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Hidden Group Box", id)
			{
			}
		}
	}
}
