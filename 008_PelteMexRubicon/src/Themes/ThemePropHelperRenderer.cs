/*
 * Turns a ThemePropHelper into a list of recorded drawing shapes. Each method creates a fresh
 * ShapeDrawer, hands the drawing to the helper's subclass (cast to ThemeSubClass) with the helper
 * itself as the property set, and returns whatever the drawer recorded. When the helper has no
 * subclass, nothing is drawn, except in DrawPart, which falls back to the class part and then a
 * placeholder. SetClientClipping follows the same rule, with a plain rectangle clip when there is
 * no subclass. Draw, DrawPart and SetClientClipping are extension methods, while DrawLine and
 * DrawText must be called as ordinary static methods.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Themes {
    public static class ThemePropHelperRenderer {
        /// <summary>
        /// A new drawer per call means shapes from separate calls never accumulate in one list.
        /// </summary>
        public static List<IDrawShape> Draw( this ThemePropHelper helper, Rectangle rect, ControlState state ) {
            ShapeDrawer drawer = new ShapeDrawer();
            if( helper.SubClassId.SubClass != null ) {
                ( (ThemeSubClass)helper.SubClassId.SubClass ).Draw( drawer, rect, helper, state );
            }
            return drawer.GetShapeData();
        }
        public static List<IDrawShape> DrawLine( ThemePropHelper helper, Point p1, Point p2, ControlState state ) {
            ShapeDrawer drawer = new ShapeDrawer();
            if( helper.SubClassId.SubClass != null ) {
                ( (ThemeSubClass)helper.SubClassId.SubClass ).DrawLine( drawer, p1, p2, helper, state );
            }
            return drawer.GetShapeData();
        }
        /// <summary>
        /// Lookup order: the subclass part, then the class part at the same index, then a
        /// placeholder shape. The first check is skipped when there is no subclass; partIdx must
        /// be valid.
        /// </summary>
        public static List<IDrawShape> DrawPart( this ThemePropHelper helper, int partIdx, Rectangle rect, ControlState state ) {
            ShapeDrawer drawer = new ShapeDrawer();
            if( helper.SubClassId.SubClass != null && helper.SubClassId.SubClass.Parts[partIdx] != null ) {
                ( (ThemeSubClass)helper.SubClassId.SubClass ).DrawPart( drawer, partIdx, rect, helper, state );
            } else if( helper.Theme.Classes[helper.SubClassId.ClassType].Parts[partIdx] != null ) {
                ( (ThemePart)helper.Theme.Classes[helper.SubClassId.ClassType].Parts[partIdx] ).Draw( drawer, rect, helper, state );
            } else {
                // Reached when neither the subclass nor the class has a part at partIdx, so the
                // caller still gets a visible placeholder instead of nothing.
                ThemeHelper.DrawUnknownShape( drawer, rect );
            }
            return drawer.GetShapeData();
        }
        public static List<IDrawShape> DrawText( ThemePropHelper helper, Rectangle rect, ControlState state, string text ) {
            // The helper doubles as the ThemeProp passed on to the subclass, so this overload is
            // the same call with no separate property set.
            return DrawText( helper, rect, helper, state, text );
        }
        public static List<IDrawShape> DrawText( ThemePropHelper helper, Rectangle rect, ThemeProp props, ControlState state, string text ) {
            ShapeDrawer drawer = new ShapeDrawer();
            if( helper.SubClassId.SubClass != null ) {
                ( (ThemeSubClass)helper.SubClassId.SubClass ).DrawText( drawer, rect, props, state, text );
            }
            return drawer.GetShapeData();
        }

        /// <summary>
        /// With no subclass, the clip is a rectangle offset by clipMargin but keeping the full
        /// clipSize. For example, clipSize 100x50 and margin 4 give (4, 4, 100, 50). The result is
        /// whatever the device context or subclass returns.
        /// </summary>
        public static bool SetClientClipping( this ThemePropHelper helper, AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin, ThemeClipContent clipContent ) {
            if( helper.SubClassId.SubClass == null ) {
                return dc.SetClientSpace( transform, new Rectangle( clipMargin, clipMargin, clipSize.Width, clipSize.Height ) );
            } else {
                return ( (ThemeSubClass)helper.SubClassId.SubClass ).SetClientClipping( dc, transform, clipSize, clipMargin, clipContent, helper );
            }
        }
    }
}
