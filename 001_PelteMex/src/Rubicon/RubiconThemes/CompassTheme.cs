/*
 * Builds a theme with one "Default" style set made from a ten-entry color table and four named
 * property setups. It then fills its own tab, group box and check/radio property fields and
 * creates one class object per control type. The constructor drives everything by calling virtual
 * builders in a fixed order, so a subclass can replace the colors, setups, props or class objects
 * by overriding them. A second class, FlatWindowClass, registers three window subclasses. The
 * third of these draws a framed page with a band and double rule across its top.
 */
using System;
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using System.Drawing;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Rubicon.RubiconThemes
{
   /// <summary>
   /// Theme whose extra public fields carry the tab, group box and state-control styling. They are
   /// set once in the constructor, and a subclass may change them by overriding the Set*Props
   /// methods.
   /// </summary>
   public class CompassTheme : Theme
   {
      #region Fields

      /// <summary>
      /// Tab styling comes in three parts: unselected tabs, the selected tab, and the area behind
      /// the tabs. TabRadius is kept alongside them as a plain int.
      /// </summary>
      public ThemeProp TabProps;
      public ThemeProp TabSelectProps;
      public ThemeProp TabBackgroundProps;
      public int TabRadius;

      /// <summary>
      /// GroupboxProps styles the group box header, GroupboxBodyProps styles its body, and
      /// GroupboxRadius is set with them in SetGroupboxProps.
      /// </summary>
      public ThemeProp GroupboxProps;
      public ThemeProp GroupboxBodyProps;
      public int GroupboxRadius;

      /// <summary>
      /// Frame and mark styling for check boxes and radio buttons. CheckFrameRadius is set with
      /// these, but only the check-box block assigns it.
      /// </summary>
      public ThemeProp CheckFrameProps;
      public ThemeProp CheckCheckProps;
      public ThemeProp RadioFrameProps;
      public ThemeProp RadioCheckProps;
      public int CheckFrameRadius;

      #endregion Fields

      #region CreateStyleSets

      /// <summary>
      /// Retrieve the unique ID
      /// </summary>
      protected virtual Guid GetThemeGuid()
      {
         // Each call parses the same constant string, so every call returns an equal Guid. A
         // subclass that wants its own identity must override this method, because the constructor
         // stores whatever it returns in _uniqueID.
         return new Guid("C9A69CE8-1E87-4329-BA33-49C1421CA13A");
      }

      #endregion

      #region Properties

      /// <summary>
      /// Friendly Name
      /// </summary>
      public override string FriendlyName
      {
         get { return "Compass Theme"; }
      }

      /// <summary>
      /// Default Font Family
      /// </summary>
      public override string FontFamily
      {
         get { return "Tahoma"; }
      }

      /// <summary>
      /// Default Font Size
      /// </summary>
      public override int FontSize
      {
         get { return 14; }
      }

      /// <summary>
      /// The value is read from LWDataManager.IsPowerUser on every access and never cached, so it
      /// follows that flag if the flag changes after construction.
      /// </summary>
      public override bool UserAccessible
      {
         get { return LWDataManager.IsPowerUser; }
      }

      #endregion

      #region Construction

      /// <summary>
      /// Order matters here. The style set is added before GetThemePropSetup and the Set*Props
      /// methods run, because those methods read Colors. Each ThemeProp field is created before its
      /// setter writes to it, and the class objects are built last, with every field already
      /// assigned. Virtual methods are called from this constructor, so a subclass override runs
      /// before the subclass's own constructor body.
      /// </summary>
      public CompassTheme(Theme parentTheme)
         : base(parentTheme)
      {
         // The identity is fetched through the virtual GetThemeGuid rather than written inline, so
         // an override can take effect here.
         _uniqueID = GetThemeGuid();

         // This theme has exactly one style set, so the CurStyleSet = 0 below selects this one.
         ThemeStyleSet style = new ThemeStyleSet(this, "Default", GetThemeColors());
         _styleSetList.Add(style);

         // GetThemePropSetup() is evaluated at this point, after the style set is already in
         // _styleSetList, so its reads of Colors happen with that set present.
         style.GeneratePropertySet(new int[] { 4, 5, 6, 7, 8, 9 }, GetThemePropSetup());

         FinalizeSubClasses();
         CurStyleSet = 0;

         TabProps = new ThemeProp(this);
         TabSelectProps = new ThemeProp(this);
         TabBackgroundProps = new ThemeProp(this);
         SetTabProps();

         GroupboxProps = new ThemeProp(this);
         GroupboxBodyProps = new ThemeProp(this);
         SetGroupboxProps();

         CheckFrameProps = new ThemeProp(this);
         CheckCheckProps = new ThemeProp(this);
         RadioFrameProps = new ThemeProp(this);
         RadioCheckProps = new ThemeProp(this);
         SetStateCtrlProps();

         // Each slot of _classArray is indexed by the integer value of its ThemeClassType, and the
         // slot is filled from AddThemeClass. A type that AddThemeClass does not handle would
         // leave a null in its slot.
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
      /// Maps a control type to its Compass class object. Each object receives this theme in its
      /// constructor.
      /// </summary>
      protected virtual ThemeClass AddThemeClass(ThemeClassType type)
      {
         switch (type)
         {
            case ThemeClassType.Window:
               return new CompassWindowClass(this);

            case ThemeClassType.Button:
               return new CompassButtonClass(this);

            case ThemeClassType.Edit:
               return new CompassEditClass(this);

            case ThemeClassType.Groupbox:
               return new CompassGroupboxClass(this);

            case ThemeClassType.Line:
               return new CompassLineClass(this);

            case ThemeClassType.TabControl:
               return new CompassTabControlClass(this);

            case ThemeClassType.StateControl:
               return new CompassStateControlClass(this);

            case ThemeClassType.ComboBox:
               return new CompassComboBoxClass(this);

            case ThemeClassType.ScrollBar:
               return new CompassScrollBarClass(this);
         }

         // Any ThemeClassType not listed in the switch falls through to here and yields null.
         return null;
      }

      /// <summary>
      /// Unselected tabs use a fixed ARGB gray. Their gradient color is set to the same gray, so
      /// the fill looks flat even if a gradient is applied. The selected tab and the tab background
      /// both take entry [0] of the LightYellow color, which ties them to the color table built in
      /// GetThemeColors.
      /// </summary>
      protected virtual void SetTabProps()
      {
         TabProps.BgColor = Color.FromArgb(255, 153, 153, 153);
         TabProps.BgGradient = ThemeGradient.None;
         TabProps.BgGradientColor = Color.FromArgb(255, 153, 153, 153);
         TabProps.BorderColor = Color.Transparent;
         TabProps.BorderWidth = 0;
         TabProps.FontSize = 12;
         TabProps.FontColor = Color.FromArgb(255, 85, 85, 85);
         TabProps.FontBgColor = Color.Transparent;
         TabProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Regular);


         // Colors is indexed first by the AtlasThemeColor value and then by a second index. [0] is
         // used here, as it is for the other LightYellow reads in this method.
         TabSelectProps.BgColor = Colors[(int)AtlasThemeColor.LightYellow][0];
         TabSelectProps.BgGradient = ThemeGradient.None;
         TabSelectProps.BgGradientColor = Colors[(int)AtlasThemeColor.LightYellow][0];
         TabSelectProps.BorderColor = Color.Transparent;
         TabSelectProps.BorderWidth = 0;
         TabSelectProps.FontSize = 12;
         TabSelectProps.FontColor = Color.FromArgb(255, 85, 85, 85);
         TabSelectProps.FontBgColor = Color.Transparent;
         TabSelectProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Regular);

         TabBackgroundProps.BgColor = Colors[(int)AtlasThemeColor.LightYellow][0];
         TabBackgroundProps.BorderColor = Color.Transparent;
         TabBackgroundProps.BorderWidth = 0;
         TabBackgroundProps.Shape = ShapeType.Rectangle;

         TabRadius = 6;
      }

      /// <summary>
      /// The header uses an UpRight gradient between two ThemeColorRef values, with a 2-pixel
      /// border and 14-point text. The body is a flat rectangle with a 2-pixel black border. The
      /// group box radius is 12, twice the tab radius of 6.
      /// </summary>
      protected virtual void SetGroupboxProps()
      {
         GroupboxProps.BgColor = new ThemeColorRef(null, 2, 1);
         GroupboxProps.BgGradient = ThemeGradient.UpRight;
         GroupboxProps.BgGradientColor = new ThemeColorRef(null, 2, 4);
         GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
         GroupboxProps.BorderWidth = 2;
         GroupboxProps.Shape = ShapeType.Rectangle;
         GroupboxProps.FontSize = 14;
         GroupboxProps.FontColor = new ThemeColorRef(null, 1, 0);
         GroupboxProps.FontBgColor = Color.Transparent;
         GroupboxProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Regular);

         GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
         GroupboxBodyProps.BgGradient = ThemeGradient.None;
         GroupboxBodyProps.BorderColor = Color.Black;
         GroupboxBodyProps.BorderWidth = 2;
         GroupboxBodyProps.Shape = ShapeType.Rectangle;

         GroupboxRadius = 12;
      }

      /// <summary>
      /// Check boxes get a white rectangular frame with a 1-pixel border and a green checkmark
      /// shape. Radio buttons get a white circular frame and a circular dot. CheckCheckProps sets
      /// only Shape, BgColor and BorderColor, so its other values stay at whatever a new ThemeProp
      /// holds.
      /// </summary>
      protected virtual void SetStateCtrlProps()
      {
         CheckFrameProps.Shape = ShapeType.Rectangle;
         CheckFrameProps.BgGradient = ThemeGradient.None;
         CheckFrameProps.BgColor = Color.White;
         CheckFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
         CheckFrameProps.BorderWidth = 1;

         CheckCheckProps.Shape = ShapeType.Checkmark;
         CheckCheckProps.BgColor = Color.Green;
         CheckCheckProps.BorderColor = Color.Green;
         CheckFrameRadius = 3;

         RadioFrameProps.Shape = ShapeType.Circle;
         RadioFrameProps.BgGradient = ThemeGradient.None;
         RadioFrameProps.BgColor = Color.White;
         RadioFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
         RadioFrameProps.BorderWidth = 1;

         RadioCheckProps.Shape = ShapeType.Circle;
         RadioCheckProps.BorderColor = Color.FromArgb(255, 21, 95, 147);
         RadioCheckProps.BgColor = Color.FromArgb(255, 112, 190, 218);
         // The radio dot is filled with a CircleOut gradient that runs from the lighter ARGB blue
         // in BgColor to the darker one set as BgGradientColor. The darker blue also matches the
         // dot's border color.
         RadioCheckProps.BgGradient = ThemeGradient.CircleOut;
         RadioCheckProps.BgGradientColor = Color.FromArgb(255, 21, 95, 147);
         RadioCheckProps.BorderWidth = 1;
      }

      /// <summary>
      /// Each color is stored at the index of its AtlasThemeColor value and named by that value's
      /// ToString(), so the order of the assignments below does not matter.
      /// </summary>
      protected virtual PelteMex.Themes.ThemeColor[] GetThemeColors()
      {
         // The array is sized 10, which matches the ten colors assigned. Any slot whose index no
         // assigned enum value takes would stay null.
         PelteMex.Themes.ThemeColor[] colors = new PelteMex.Themes.ThemeColor[10];

         colors[(int)AtlasThemeColor.Gray] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.Gray.ToString(), Color.FromArgb(255, 204, 204, 204));
         colors[(int)AtlasThemeColor.Black] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.Black.ToString(), Color.FromArgb(255, 0, 0, 0));
         colors[(int)AtlasThemeColor.LightYellow] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.LightYellow.ToString(), Color.FromArgb(255, 255, 255, 204));
         colors[(int)AtlasThemeColor.White] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.White.ToString(), Color.FromArgb(255, 255, 255, 255));
         colors[(int)AtlasThemeColor.PromptOrange] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.PromptOrange.ToString(), Color.FromArgb(255, 255, 204, 102));
         colors[(int)AtlasThemeColor.LightBlue] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.LightBlue.ToString(), Color.FromArgb(255, 0, 150, 219));
         colors[(int)AtlasThemeColor.DarkBlue] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.DarkBlue.ToString(), Color.FromArgb(255, 72, 88, 139));
         colors[(int)AtlasThemeColor.LightGreen] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.LightGreen.ToString(), Color.FromArgb(255, 86, 190, 94));
         colors[(int)AtlasThemeColor.DarkRed] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.DarkRed.ToString(), Color.FromArgb(255, 178, 45, 45));
         colors[(int)AtlasThemeColor.Yellow] = new PelteMex.Themes.ThemeColor(AtlasThemeColor.Yellow.ToString(), Color.FromArgb(255, 255, 255, 51));
         
         return colors;
      }

      /// <summary>
      /// Builds four named setups, "Default", "Colored Fill", "White Face" and "Round", and passes
      /// them to GeneratePropertySet in the constructor. The loop first gives each setup shared
      /// defaults: rectangle shape, solid border, 14-point regular font, transparent text
      /// background, and Black [0] text color. The per-setup blocks then override only what
      /// differs.
      /// </summary>
      protected virtual ThemePropSetup[] GetThemePropSetup()
      {
         ThemePropSetup[] props = new ThemePropSetup[4];

         // Each entry is created and given the shared defaults before any per-index block touches
         // it. Without this loop, those blocks would run on null array slots.
         for (int x = 0; x < props.Length; x++)
         {
            props[x] = new ThemePropSetup(this);
            props[x].Shape = ShapeType.Rectangle;
            props[x].BorderStyle = ThemeLineStyle.Solid;
            props[x].FontSize = 14;
            props[x].FontColor = Colors[(int)AtlasThemeColor.Black][0];
            props[x].FontBgColor = Color.Transparent;
            props[x].FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>(null, Common.Base.DataTypes.AtomFontStyle.Regular);
         }

         // Because of this line, "Default" is drawn as RoundedRect1 with a 1-pixel black border,
         // not as the rectangle set by the loop.
         props[0].Name = "Default";
         props[0].BgColor = new ThemeColorRef(null, 0, 1);
         props[0].BgGradient = ThemeGradient.None;
         props[0].BgGradientColor = new ThemeColorRef(null, 0, 3);
         props[0].BorderColor = Color.Black;
         props[0].BorderWidth = 1;
         props[0].Shape = ShapeType.RoundedRect1;

         props[1].Name = "Colored Fill";
         props[1].BgColor = new ThemeColorRef(null, 0, 0);
         props[1].BgGradient = ThemeGradient.None;
         props[1].BgGradientColor = new ThemeColorRef(null, 0, 4);
         props[1].BorderColor = new ThemeColorRef(null, 0, 7);
         props[1].BorderWidth = 1;
         props[1].Shape = ShapeType.Rectangle;
         props[1].FontColor = Colors[3][5];

         props[2].Name = "White Face";
         props[2].BgColor = Color.White;
         props[2].BgGradient = ThemeGradient.None;
         props[2].BgGradientColor = Colors[0][0];
         props[2].BorderColor = new ThemeColorRef(null, 0, 0);
         props[2].BorderWidth = 2;
         props[2].Shape = ShapeType.RoundedRect1;
         props[2].FontColor = Color.Black;

         props[3].Name = "Round";
         props[3].BgColor = Color.White;
         props[3].BgGradient = ThemeGradient.None;
         props[3].BgGradientColor = Colors[0][0];
         props[3].BorderColor = new ThemeColorRef(null, 0, 0);
         props[3].BorderWidth = 2;
         props[3].Shape = ShapeType.Circle;
         props[2].FontColor = Color.Black;

         return props;
      }
      #endregion
   }

   /// <summary>
   /// Window theme class that registers three window subclasses. All three use group System with
   /// ids 0,0 to 0,2 in the third position.
   /// </summary>
   public class FlatWindowClass : ThemeWindowClass
   {
      public FlatWindowClass(Theme theme)
         : base(theme, null)
      {
         // The third argument of each ThemeSubClassId is the only thing that tells the three
         // window subclasses apart here.
         AddSubClass(new DfltWindow(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
         AddSubClass(new Window1(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 1)));
         AddSubClass(new Window2(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 2)));
      }

      #region DfltWindow

      /// <summary>
      /// Base window subclass. Its public constructor names it "Default Page", while Window1 and
      /// Window2 pass their own names through the protected constructor.
      /// </summary>
      class DfltWindow : ThemedWindow
      {
         /// <summary>
         /// Every part request returns the same frame part, whatever ThemedWindowPart value is
         /// passed in.
         /// </summary>
         protected override ThemePart CreatePart(ThemedWindowPart part) 
         {
            return new mainPart(this);
         }
         public DfltWindow(ThemeClass themeClass, ThemeSubClassId id) :
            this(themeClass, "Default Page", id)
         {
         }
         protected DfltWindow(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
         {
         }

         #region mainPart
         class mainPart : ThemePart
         {
            public mainPart(ThemeSubClass subClass ) : base(subClass, "Frame")
            {
               // The frame uses a zero-width border and a flat fill, so only the background color
               // shows.
               _prop.BgColor = new ThemeColorRef(null, 0, 0);
               _prop.BgGradient = ThemeGradient.None;
               _prop.BorderColor = new ThemeColorRef(null, null, 0);
               _prop.BorderWidth = 0;
               _prop.Shape = ShapeType.Rectangle;

            }
         }
         #endregion mainPart
      }
      #endregion DfltWindow

      #region Window1
      /// <summary>
      /// Reuses DfltWindow's constructor chain under the name "Navigation Page". Its only
      /// difference from DfltWindow is a frame whose background comes from a different
      /// ThemeColorRef.
      /// </summary>
      class Window1 : DfltWindow
      {
         protected override ThemePart CreatePart(ThemedWindowPart part)
         {
            return new mainPart1(this);
         }
         public Window1(ThemeClass themeClass, ThemeSubClassId id)
            : base(themeClass, "Navigation Page", id)
         {
         }

         public override void DrawPart(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
         {
            base.DrawPart(drawer, partIdx, rect, props, state);

         }

         #region mainPart
         class mainPart1 : ThemePart
         {
            public mainPart1(ThemeSubClass subClass)
               : base(subClass, "Frame")
            {
               _prop.BgColor = new ThemeColorRef(null, 2, 0);
               _prop.BgGradient = ThemeGradient.None;
               _prop.BorderColor = new ThemeColorRef(null, null, 0);
               _prop.BorderWidth = 0;
               _prop.Shape = ShapeType.Rectangle;
            }
         }
         #endregion mainPart
      }
      #endregion Window1

      #region Window2
      /// <summary>
      /// "Modal Page" window. Its frame is overridden to paint an extra header band.
      /// </summary>
      class Window2 : DfltWindow
      {
         protected override ThemePart CreatePart(ThemedWindowPart part)
         {
            return new mainPart2(this);
         }
         public Window2(ThemeClass themeClass, ThemeSubClassId id)
            : base(themeClass, "Modal Page", id)
         {
         }

         public override void DrawPreview(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
         {
            // The preview always draws the first part in the Normal state. The props and state
            // passed to this method are not forwarded.
            _parts[0].Draw(drawer, rect, ControlState.Normal);
         }

         #region mainPart
         class mainPart2 : ThemePart
         {
            public mainPart2(ThemeSubClass subClass)
               : base(subClass, "Frame")
            {
               _prop.BgColor = new ThemeColorRef(null, 0, 0);
               _prop.BgGradient = ThemeGradient.None;
               _prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
               _prop.BorderWidth = 1;
               _prop.Shape = ShapeType.Rectangle;
            }

            /// <summary>
            /// First the base drawing runs. Then the frame is painted again from _prop, resolved
            /// against the given props, with StateColor(state) choosing the fill and border colors.
            /// Finally a band and two rules are drawn across the top.
            /// </summary>
            public override void Draw(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
            {
               base.Draw(drawer, rect, props, state);

               Rectangle r = rect;

               // Brush and pen are both built from _prop getters that take props, so colors passed
               // in through props take part in the result as the getters allow.
               PelteMex.Rubicon.Drawing.Shapes.Brush brush = ThemeHelper.CreateBrush(r, _prop.GetBgGradient(props), _prop.GetBgColor(props).StateColor(state), _prop.GetBgGradientColor(props));
               int borderSize = _prop.GetBorderWidth(props);
               PelteMex.Rubicon.Drawing.Shapes.Pen pen = new PelteMex.Rubicon.Drawing.Shapes.Pen(_prop.GetBorderColor(props).StateColor(state), borderSize, ThemeLineStyle.Solid);

               ThemeHelper.DrawShape(drawer, r, brush, pen);

               // The band height is the smaller of 75 and a quarter of the height, using integer
               // division. For example, a height of 200 gives 200/4 = 50, so infoSize is 50. A
               // height of 400 gives 100, which is capped at 75.
               int infoSize = 75;

               if (r.Height / 4 < infoSize)
                  infoSize = r.Height / 4;

               Color infoColor = Color.FromArgb(255, 255, 0);
               Color infoLineColor = Color.Black;

               // The band is 2 pixels shorter than infoSize. With infoSize 50, it covers rows Y to
               // Y+47, with a height of 48.
               Rectangle infoBorder = new Rectangle(r.X, r.Y, r.Width, infoSize-2);

               ThemeHelper.DrawShape(drawer, infoBorder, infoColor, Color.Black, 1);

               // The rules start at Y+infoSize-2, right under the band. With infoSize 50, they sit
               // at Y+48 and, after the one-pixel shift below, Y+49, each spanning r.X to r.Right.
               Point infoStart = new Point(r.X, r.Y + infoSize-2);
               Point infoEnd = new Point(r.Right, r.Y + infoSize-2);
               drawer.DrawLine(infoStart, infoEnd, new PelteMex.Rubicon.Drawing.Shapes.Pen(infoLineColor, 1.0f, ThemeLineStyle.Solid));
               // The second line is the first moved down one pixel, which makes a 2-pixel black
               // rule from two 1-pixel pens.
               drawer.DrawLine(new Point(infoStart.X, infoStart.Y + 1), new Point(infoEnd.X, infoEnd.Y + 1), new PelteMex.Rubicon.Drawing.Shapes.Pen(infoLineColor, 1.0f, ThemeLineStyle.Solid));
            }
         }
         #endregion mainPart
      }
      #endregion Window2
   }
}
