/*
 * Registers six button looks with the theme's button class, each drawn by passing its preset
 * properties, the caller's props and the control state to ThemeHelper.DrawThemeShape. The six
 * share a white fill and a black border of width 2 and differ only in name and outline shape.
 * Their ids all use the Generic group and 100, with the last number running 0 to 5 in registration
 * order.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltButtonClass : ThemeButtonClass
	{
		public BmsDfltButtonClass(Theme theme)
			: base(theme)
		{
			_supportsStyleSet = true;

			// The last id argument is the only one that changes between the six registrations,
			// from 0 here to 5 for DfltButton6, so ids stay distinct only while these numbers
			// differ.
			AddSubClass(new DfltButton1(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 0)));
			AddSubClass(new DfltButton2(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 1)));
			AddSubClass(new DfltButton3(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 2)));
			AddSubClass(new DfltButton4(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 3)));
			AddSubClass(new DfltButton5(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 4)));
			AddSubClass(new DfltButton6(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 5)));
		}

		/// <summary>
		/// Shared base for the six looks, so each subclass only has to fill in _prop in its
		/// constructor and inherits the drawing below.
		/// </summary>
		private class DfltButton : ThemedButton
		{
			public DfltButton(ThemeClass themeClass, string name, ThemeSubClassId id)
				: base(themeClass, name, id)
			{
			}

			public override void Draw(ShapeDrawer drawer, System.Drawing.Rectangle rect, ThemeProp props, ControlState state)
			{
				// _prop holds the values set by the concrete subclass's constructor; props and
				// state come from the caller unchanged.
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		private class DfltButton1 : DfltButton
		{
			public DfltButton1(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Rectangle Button", id)
			{
				// Fill, border color and width repeat in all six constructors, so changing the
				// common look means editing each one.
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				// Shape is the only setting that distinguishes this look from the other five.
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class DfltButton2 : DfltButton
		{
			public DfltButton2(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Rounded Button 1", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		private class DfltButton3 : DfltButton
		{
			public DfltButton3(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Rounded Button 2", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect2;
			}
		}

		private class DfltButton4 : DfltButton
		{
			public DfltButton4(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Rounded Button 3", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect3;
			}
		}

		private class DfltButton5 : DfltButton
		{
			public DfltButton5(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Circle Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.Circle;
			}
		}

		private class DfltButton6 : DfltButton
		{
			public DfltButton6(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Capsule Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.Capsule;
			}
		}
	}
