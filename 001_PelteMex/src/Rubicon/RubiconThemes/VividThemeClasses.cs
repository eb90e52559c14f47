/*
 * Defines the vivid theme's window, button, edit, scroll bar, combo box and state control classes.
 * Each class registers its subclasses in its constructor through AddSubClass, keyed by a
 * ThemeSubClassId. Subclass constructors set their default _prop values directly. The state
 * control class builds its check and radio parts from property objects held by the owning theme,
 * which it casts to VividTheme, so those parts can only be built under a VividTheme.
 */
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class VividWindowClass : ThemeWindowClass
	{
		public VividWindowClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltWindow(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		private class DfltWindow : ThemedWindow
		{
			/// <summary>
			/// The part argument is ignored, so every part the window asks for is a new frame part.
			/// </summary>
			protected override ThemePart CreatePart(ThemedWindowPart part)
			{
				return new mainPart(this);
			}

			public DfltWindow(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Page", id)
			{
			}

			private class mainPart : ThemePart
			{
				public mainPart(ThemeSubClass subClass) : base(subClass, "Frame")
				{
					_prop.BgColor = new ThemeColorRef(null, 0, 0);
					_prop.BgGradient = ThemeGradient.None;
					_prop.BorderColor = new ThemeColorRef(null, null, 0);
					_prop.BorderWidth = 0;
					_prop.Shape = ShapeType.Rectangle;
				}
			}
		}
	}

	public class VividButtonClass : ThemeButtonClass
	{
		public VividButtonClass(Theme theme) : base(theme)
		{
			_supportsStyleSet = true;

			// All six buttons sit in the Generic group with 100 as the middle value, and the last
			// value 0 to 5 tells them apart. Two subclasses with the same index would share one
			// id.
			AddSubClass(new DfltButton1(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 0)));
			AddSubClass(new DfltButton2(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 1)));
			AddSubClass(new DfltButton3(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 2)));
			AddSubClass(new DfltButton4(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 3)));
			AddSubClass(new DfltButton5(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 4)));
			AddSubClass(new DfltButton6(this, new ThemeSubClassId(ThemeSubClassGroup.Generic, 100, 5)));
		}

		/// <summary>
		/// Adds nothing to ThemedButton; it only gives the six button variants a common base.
		/// </summary>
		private class DfltButton : ThemedButton
		{
			public DfltButton(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{

			}
		}

		private class DfltButton1 : DfltButton
		{
			/// <summary>
			/// The six variants share a white background and a black border two units wide; they
			/// differ only in their name and Shape.
			/// </summary>
			public DfltButton1(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Rectangle Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class DfltButton2 : DfltButton
		{
			public DfltButton2(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Rounded Button 1", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		private class DfltButton3 : DfltButton
		{
			public DfltButton3(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Rounded Button 2", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect2;
			}
		}

		private class DfltButton4 : DfltButton
		{
			public DfltButton4(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Rounded Button 3", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.RoundedRect3;
			}
		}

		private class DfltButton5 : DfltButton
		{
			public DfltButton5(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Circle Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.Circle;
			}
		}

		private class DfltButton6 : DfltButton
		{
			public DfltButton6(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Capsule Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 2;
				_prop.Shape = ShapeType.Capsule;
			}
		}
	}

	public class VividEditClass : ThemeEditClass
	{
		public VividEditClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// Derives straight from ThemeSubClass rather than a themed edit type. Only its colors,
		/// border width and font size of 16 are set.
		/// </summary>
		private class DfltEdit : ThemeSubClass
		{
			public DfltEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Text Box", id)
			{
				_prop.BgColor = new ThemeColorRef(null, 0, 0);
				_prop.BorderColor = new ThemeColorRef(null, 1, 0);
				_prop.BorderWidth = 1;
				_prop.FontSize = 16;
			}
		}
	}

	public class VividScrollBarClass : ThemeScrollBarClass
	{
		public VividScrollBarClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// No overrides, so all scroll bar behavior comes from ThemedScrollBar.
		/// </summary>
		private class DfltScrollBar : ThemedScrollBar
		{
			public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
			{

			}

		}
	}

	public class VividComboBoxClass : ThemeComboBoxClass
	{
		public VividComboBoxClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// No overrides, so all combo box behavior comes from ThemedComboBox.
		/// </summary>
		private class DfltComboBox : ThemedComboBox
		{
			public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Combo Box", id)
			{

			}
		}
	}

	public class VividStateControlClass : ThemeStateControlClass
	{
		public VividStateControlClass(Theme theme)
			: base(theme)
		{
			_supportsStyleSet = true;

			AddSubClass(new DfltStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// Maps the four check and radio parts to the vivid parts below; any other part value falls
		/// back to the base class.
		/// </summary>
		protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
		{
			switch (themeStateControlClassPart)
			{
				case ThemeStateControlClassPart.CheckFrame:
					return new DfltCheckFramePart(this);
				case ThemeStateControlClassPart.CheckCheck:
					return new DfltCheckCheckPart(this);
				case ThemeStateControlClassPart.RadioFrame:
					return new DfltRadioFramePart(this);
				case ThemeStateControlClassPart.RadioRadio:
					return new DfltRadioCheckPart(this);
				default:
					return base.CreatePart(themeStateControlClassPart);
			}
		}

		private class DfltStateControl : ThemedStateControl
		{
			public DfltStateControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Check Box", id)
			{

			}

			/// <summary>
			/// Only the Background part is supplied; every other part value returns null from this
			/// subclass.
			/// </summary>
			protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
			{
				switch (themeStateControlClassPart)
				{
					case ThemeStateControlClassPart.Background:
						return new BackgroundPart(this);
				}
				return null;
			}

			private class BackgroundPart : ThemePart
			{
				public BackgroundPart(ThemeSubClass subClass) : base(subClass, "BackgroundPart")
				{
					// Background and border are both transparent.
					_prop.BgColor = Color.Transparent;

					_prop.BorderColor = Color.Transparent;
				}
			}
		}

		private class DfltStatePart : ThemePart
		{
			/// <summary>
			/// Passes the ThemeClass, not a subclass, to ThemePart, so these parts belong to the
			/// class as a whole.
			/// </summary>
			public DfltStatePart(ThemeClass themeClass, string name) : base(themeClass, name)
			{
			}
		}

		private class DfltCheckFramePart : DfltStatePart
		{

			public DfltCheckFramePart(ThemeClass themeClass) : base(themeClass, "CheckFramePart")
			{
				// The cast throws InvalidCastException if the owning theme is not a VividTheme,
				// which makes constructing this part fail.
				_prop = ((VividTheme)_theme).CheckFrameProps;
			}

			public override int GetPartThickness()
			{
				// Reads the theme's CheckFrameProps on each call and adds 3 to the truncated
				// border width. A border width of 2 gives a thickness of 5.
				return (int)((VividTheme)_theme).CheckFrameProps.BorderWidth + 3;
			}
		}

		private class DfltCheckCheckPart : DfltStatePart
		{
			public DfltCheckCheckPart(ThemeClass themeClass) : base(themeClass, "CheckCheckPart")
			{
				this._prop = ((VividTheme)_theme).CheckCheckProps;
			}
		}

		private class DfltRadioFramePart : DfltStatePart
		{
			public DfltRadioFramePart(ThemeClass themeClass) : base(themeClass, "RadioFramePart")
			{
				this._prop = ((VividTheme)_theme).RadioFrameProps;
			}

			public override int GetPartThickness()
			{
				// Same scheme as the check frame but adds 5. A radio frame border width of 2 gives
				// 7.
				return (int)((VividTheme)_theme).RadioFrameProps.BorderWidth + 5;
			}
		}

		private class DfltRadioCheckPart : DfltStatePart
		{
			private const int BorderWidth = 1;

			public DfltRadioCheckPart(ThemeClass themeClass) : base(themeClass, "RadioCheckPart")
			{
				// No GetPartThickness override here, so the radio check's thickness comes from
				// ThemePart.
				_prop = ((VividTheme)_theme).RadioCheckProps;
			}
		}
	}
}
