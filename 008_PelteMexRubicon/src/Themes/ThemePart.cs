/*
 * Defines the abstract base for one named, drawable piece of a theme. It can be built from a
 * subclass or straight from a class, and it walks upward to find the owning class and theme. It
 * creates a property set bound to that theme, which AttachProp and UpdateProp later fill. Every
 * Draw and DrawText overload funnels into one virtual method that subclasses can replace. The base
 * Draw passes its own properties and the caller's override properties to
 * ThemeHelper.DrawThemeShape, and the size queries report 0 unless overridden.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes {
    public abstract class ThemePart : IThemePart {
        protected Theme _theme;
        protected ThemeClass _class;
        protected ThemeSubClass _subClass;
        protected string _name;
        protected ThemeProp _prop;

        public string Name { get { return _name; } }
        public IThemeSubClass SubClass { get { return _subClass; } }

        private ThemePart() { }
        public ThemePart( ThemeSubClass subClass, string name ) {
            _subClass = subClass;
            // A null subclass leaves both the class and the theme null, so the property set below
            // is created with a null theme rather than throwing.
            _class = _subClass != null ? _subClass.Class : null;
            _theme = _class != null ? _class.Theme : null;

            _name = name;
            _prop = new ThemeProp( _theme );
        }
        public ThemePart( ThemeClass themeClass, string name ) {
            _subClass = null;
            _class = themeClass;
            _theme = _class != null ? _class.Theme : null;

            _name = name;
            _prop = new ThemeProp( _theme );
        }

        internal void AttachProp( ThemeProp prop ) {
            _prop.Attach( prop );
        }
        internal void UpdateCurVal() {
            _prop.UpdateCurVal();
        }
        internal void UpdateProp( ThemeProp prop ) {
            if( prop != null ) {
                // A null prop is ignored. Otherwise the values are copied in first, so the
                // current-value refresh that follows works from the copied data.
                _prop.Copy( prop );
                UpdateCurVal();
            }
        }

        /// <summary>
        /// These convenience overloads pass no override properties and state 0, which is the
        /// default ControlState value.
        /// </summary>
        public void Draw( ShapeDrawer drawer, Rectangle rect ) { Draw( drawer, rect, null, 0 ); }
        public void Draw( ShapeDrawer drawer, Rectangle rect, ControlState state ) { Draw( drawer, rect, null, state ); }
        public virtual void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state ) {
            ThemeHelper.DrawThemeShape( drawer, rect, _prop, props, state );
        }
        public void DrawText( ShapeDrawer drawer, Rectangle rect, string text, int scale ) { DrawText( drawer, rect, null, 0, text ); }
        public void DrawText( ShapeDrawer drawer, Rectangle rect, ControlState state, string text, int scale ) { DrawText( drawer, rect, null, state, text ); }
        public virtual void DrawText( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text ) {
            ThemeHelper.DrawDefaultText( drawer, rect, text );
        }

        /// <summary>
        /// Any dimension other than the three handled here yields 0.
        /// </summary>
        public int GetDimension( ThemePartDimension dim ) {
            switch( dim ) {
                case ThemePartDimension.Width:      return GetPartWidth();
                case ThemePartDimension.Height:     return GetPartHeight();
                case ThemePartDimension.Thickness:  return GetPartThickness();
            }
            return 0;
        }

        /// <summary>
        /// A part reports zero width, height and thickness unless a derived part overrides these.
        /// </summary>
        public virtual int GetPartWidth() {
            return 0;
        }
        public virtual int GetPartHeight() {
            return 0;
        }
        public virtual int GetPartThickness() {
            return 0;
        }
    }
}
