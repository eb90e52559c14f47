using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes;

public class SystemPagesButtonClass : ThemeButtonClass
{
    internal enum ButtonSubClassId
    {
        //PLEASE DO NOT EDIT THESE ENUMS! ADD NEW TO THE END OF THE LIST

        Plain = 0,
        Primary,
        Positive,
        Negative,
        PlainToolbar,
        PrimaryToolbar,
        PositiveToolbar,
        NegativeToolbar,
        Overview,
        Optional,
        OptionalToolbar,
        ToolbarContainerMain,
        ToolbarContainerEdit,
        Toolbar,
        ToolbarDark,
    };

    public SystemPagesButtonClass(Theme theme) : base(theme, null)
    {
        AddSubClass(new ButtonPlain(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Plain), false));
        AddSubClass(new ButtonPrimary(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Primary), false));
        AddSubClass(new ButtonPositive(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Positive), false));
        AddSubClass(new ButtonNegative(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Negative), false));

        AddSubClass(new ButtonPlain(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.PlainToolbar), true));
        AddSubClass(new ButtonPrimary(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.PrimaryToolbar), true));
        AddSubClass(new ButtonPositive(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.PositiveToolbar), true));
        AddSubClass(new ButtonNegative(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.NegativeToolbar), true));
        AddSubClass(new ButtonOverview(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Overview)));
        AddSubClass(new ButtonOptional(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Optional), false));
        AddSubClass(new ButtonOptional(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.OptionalToolbar), true));

        AddSubClass(new ButtonToolbarContainerMain(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.ToolbarContainerMain)));
        AddSubClass(new ButtonToolbarContainerEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.ToolbarContainerEdit)));
        AddSubClass(new ButtonToolbar(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.Toolbar)));
        AddSubClass(new ButtonToolbarDark(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ButtonSubClassId.ToolbarDark)));
    }

    class BaseButton : ThemedButton
    {
        public BaseButton(ThemeClass themeClass, string name, ThemeSubClassId id, bool toolbar) : base(themeClass, name, id)
        {
            _prop.FontColor = new ThemeColorRef(Color.Black);
            _prop.BgColor = new ThemeColorRef(Color.White);
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.Gray);
            if (toolbar)
            {
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.RoundedRect1;
            }
            else
            {
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.RoundedRect1;
            }
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }
    }

    class ButtonPlain : BaseButton
    {
        public ButtonPlain(ThemeClass themeClass, ThemeSubClassId id, bool toolbar) : base(themeClass, "Default Button", id, toolbar)
        {
            _prop.FontColor = new ThemeColorRef(Color.Black, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.White);
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
            _prop.Shape = ShapeType.Circle;
        }
    }

    class ButtonPrimary : BaseButton
    {
        public ButtonPrimary(ThemeClass themeClass, ThemeSubClassId id, bool toolbar) : base(themeClass, "Primary Button", id, toolbar)
        {
            _prop.FontColor = new ThemeColorRef(Color.White, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102)); // same as bg
            _prop.Shape = ShapeType.RoundedRect1;
        }
    }

    class ButtonPositive : BaseButton
    {
        public ButtonPositive(ThemeClass themeClass, ThemeSubClassId id, bool toolbar) : base(themeClass, "Positive Button", id, toolbar)
        {
            _prop.FontColor = new ThemeColorRef(Color.White, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102)); // same as bg
            _prop.Shape = ShapeType.RoundedRect1;
        }
    }

    class ButtonNegative : BaseButton
    {
        public ButtonNegative(ThemeClass themeClass, ThemeSubClassId id, bool toolbar) : base(themeClass, "Negative Button", id, toolbar)
        {
            _prop.FontColor = new ThemeColorRef(Color.Black, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.White);
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
            _prop.Shape = ShapeType.RoundedRect1;
        }
    }

    class ButtonOverview : ThemedButton
    {
        public ButtonOverview(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Overview Button", id)
        {
            _prop.FontColor = new ThemeColorRef(Color.FromArgb(255, 45, 45, 45), 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 241, 241, 241));
            _prop.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 236, 236, 236));
            _prop.BgGradient = ThemeGradient.VERTICAL_THIRD_LOW;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
            _prop.BorderWidth = 1;
            _prop.Shape = ShapeType.Circle;
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
        {
            if (rectType == ThemeRect.Client)
                return base.GetRect(rectType, rect, props);
            else
                return rect;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }
    }

    // Optional button color (e.g. back, cancel)
    class ButtonOptional : BaseButton
    {
        public ButtonOptional(ThemeClass themeClass, ThemeSubClassId id, bool toolbar) : base(themeClass, "Optional Button (e.g. Back, Cancel)", id, toolbar)
        {
            _prop.FontColor = new ThemeColorRef(Color.FromArgb(138, 138, 138));
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(50, 50, 50));
            _prop.BgGradientColor = new ThemeColorRef(Color.FromArgb(19, 19, 19));
            _prop.BgGradient = ThemeGradient.VERTICAL_THIRD_LOW;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(19, 19, 19));
        }
    }

    // Toolbar Styling
    class ButtonToolbarContainerMain : ThemedButton
    {
        public ButtonToolbarContainerMain(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toolbar Container - main", id)
        {
            _prop.FontColor = new ThemeColorRef(Color.Transparent, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64));
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
            _prop.BorderWidth = 0;
            _prop.Shape = ShapeType.Rectangle;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }
    }

    class ButtonToolbarContainerEdit : ThemedButton
    {
        public ButtonToolbarContainerEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toolbar Container - edit", id)
        {
            _prop.FontColor = new ThemeColorRef(Color.Transparent, 0, 0);
            _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 35, 46, 57));
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
            _prop.BorderWidth = 0;
            _prop.Shape = ShapeType.Rectangle;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }
    }

    class BaseButtonToolbar : ThemedButton
    {
        protected ThemeProp _hotProp;
        protected ThemeProp _downProp;

        public BaseButtonToolbar(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
        {
            _prop.FontColor = new ThemeColorRef(Color.White, 0, 0);
            _prop.FontSize = 9;
            _prop.BgColor = new ThemeColorRef(Color.Transparent);
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.Transparent);
            _prop.BorderWidth = 1;
            _prop.Shape = ShapeType.Rectangle;

            _hotProp = new ThemeProp(_theme, null);
            _hotProp.FontColor = new ThemeColorRef(Color.White, 0, 0);
            _hotProp.FontSize = 9;
            _hotProp.BgColor = new ThemeColorRef(Color.Black);
            _hotProp.BgGradient = ThemeGradient.None;
            _hotProp.BorderColor = new ThemeColorRef(Color.White);
            _hotProp.BorderWidth = 1;
            _hotProp.Shape = ShapeType.Rectangle;

            _downProp = new ThemeProp(_theme, null);
            _downProp.FontColor = new ThemeColorRef(Color.White, 0, 0);
            _downProp.FontSize = 9;
            _downProp.BgColor = new ThemeColorRef(Color.Black);
            _downProp.BgGradient = ThemeGradient.None;
            _downProp.BorderColor = new ThemeColorRef(Color.Transparent);
            _downProp.BorderWidth = 1;
            _downProp.Shape = ShapeType.Rectangle;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            if (state == ControlState.Pressed)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _downProp, props, state);
            }
            else if (state == ControlState.Hot)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _hotProp, props, state);
            }
            else
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }
        }
    }

    class ButtonToolbar : BaseButtonToolbar
    {
        public ButtonToolbar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toolbar Button", id) { }
        public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeProp gray = new ThemeProp(_theme, null);
            gray.BgColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64));
            base.DrawPreview(drawer, rect, gray, state);
        }
    }

    class ButtonToolbarDark : BaseButtonToolbar
    {
        public ButtonToolbarDark(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toolbar Button - dark", id) 
        {
            _prop.BgColor = new ThemeColorRef(Color.Black);
            _hotProp.BgColor = new ThemeColorRef(Color.Black);
        }
    }
}
