/*
 * Defines the catalogue of shapes that themes draw parts with, along with the geometry each shape
 * uses for drawing, for its inner and outer rectangles and for clipping. ThemeShapeLoader walks
 * every ShapeType value and asks ThemeShape.Factory for a fresh instance. The base ThemeShape
 * draws a plain rectangle after resolving brush and pen from the properties. ThemeRoundedRectShape
 * draws around a fixed corner radius. ThemePathShape builds its outline from a table of steps in a
 * 0 to 1 unit square, scaled to the border-adjusted rectangle on each call. The concrete classes
 * supply only a display name, a radius or step table, and the side insets for their client
 * rectangle.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes {

    /// <summary>
    /// Pairs a name with an array of shape types, keeping the array reference as given.
    /// </summary>
    public class ShapeGroup {
        public string Name;
        public ShapeType[] Shapes;

        public ShapeGroup( string name, ShapeType[] shapes ) {
            Name = name;
            Shapes = shapes;
        }
    }

    /// <summary>
    /// What a path step does to the figure: Start opens a new figure before the element is
    /// added, Close closes the figure after it, None just adds the element.
    /// </summary>
    public enum ShapeCmd {
        None,
        Start,
        Close,
    }

    /// <summary>
    /// The element a path step adds.
    /// </summary>
    public enum ShapeElement {
        Line,
        Arc,
        Ellipse,
    }

    /// <summary>
    /// One step of a unit-square path. For a Line, X and Y are the start point and Width and Height
    /// are the end point, as CreatePath passes them to AddLine. For an Arc or Ellipse, the four
    /// values are the bounding box, and StartAng and SweepAng apply only to arcs.
    /// </summary>
    public struct ThemeShapeData {
        public ShapeCmd Cmd;
        public ShapeElement Element;
        public float X, Y;
        public float Width, Height;
        public float StartAng, SweepAng;

        public ThemeShapeData( ShapeCmd cmd, ShapeElement element, float x, float y, float width, float height, float startAng, float sweepAng ) {
            Cmd = cmd;
            Element = element;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            StartAng = startAng;
            SweepAng = sweepAng;
        }
    }

    public class ThemeShapeLoader {
        /// <summary>
        /// Appends to the list without clearing it, one entry per enum value in enum order. A value
        /// that Factory does not handle is added as a null entry.
        /// </summary>
        public static void LoadShapes( List<ThemeShape> list ) {
            foreach( ShapeType type in Enum.GetValues( typeof( ShapeType ) ) ) {
                list.Add( ThemeShape.Factory( type ) );
            }
        }
    }

    public class ThemeShape {
        /// <summary>
        /// Every call returns a new instance. Any ShapeType without a case here gives null.
        /// </summary>
        public static ThemeShape Factory( ShapeType type ) {
            switch( type ) {
            case ShapeType.Rectangle:                  return new RectangleShapeObj();
            case ShapeType.RoundedRect1:               return new RoundedRect1ShapeObj();
            case ShapeType.RoundedRect2:               return new RoundedRect2ShapeObj();
            case ShapeType.RoundedRect3:               return new RoundedRect3ShapeObj();
            case ShapeType.RoundedRect4:               return new RoundedRect4ShapeObj();
            case ShapeType.Folder:                     return new FolderShapeObj();
            case ShapeType.Triangle:                   return new TriangleShapeObj();
            case ShapeType.Hexagon:                    return new HexagonShapeObj();
            case ShapeType.Octagon:                    return new OctagonShapeObj();
            case ShapeType.Explosion:                  return new Explosion1ShapeObj();
            case ShapeType.SpeechBubble:               return new SpeechBubbleShapeObj();
            case ShapeType.Cloud:                      return new CloudShapeObj();
            case ShapeType.LeftArrow:                  return new LeftArrowShapeObj();
            case ShapeType.RightArrow:                 return new RightArrowShapeObj();
            case ShapeType.UpArrow:                    return new UpArrowShapeObj();
            case ShapeType.DownArrow:                  return new DownArrowShapeObj();
            case ShapeType.Circle:                     return new CircleShapeObj();
            case ShapeType.Capsule:                    return new CapsuleShapeObj();
            case ShapeType.RectangleChiseledEdge:      return new RectangleChiseledEdgeObj();
            case ShapeType.Checkmark:                  return new CheckmarkShapeObj();
            case ShapeType.Frame1:                     return new Frame1ShapeObj();
            case ShapeType.Frame2:                     return new Frame2ShapeObj();
            case ShapeType.Frame3:                     return new Frame3ShapeObj();
            case ShapeType.Folder2:                    return new FolderShape2Obj();
            case ShapeType.Heart:                      return new HeartShapeObj();
            }
            return null;
        }

        public virtual string Name { get { return "Unknown"; } }

        public ThemeShape() { }
        /// <summary>
        /// The plain rectangle shape: the rectangle is converted to a DrawingPath and filled and
        /// stroked as is.
        /// </summary>
        public virtual void Draw( ShapeDrawer drawer, Rectangle rect, PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush, PelteMex.Rubicon.Drawing.Shapes.Pen borderPenInfo ) {
            ThemeHelper.DrawShape( drawer, (DrawingPath)rect, bgBrush, borderPenInfo );
        }
        /// <summary>
        /// Brush and pen are resolved here from the base and override properties for the given
        /// state, so a subclass that overrides only the brush-and-pen Draw still gets that
        /// resolution.
        /// </summary>
        public virtual void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state ) {
            PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush;
            PelteMex.Rubicon.Drawing.Shapes.Pen borderPenInfo;

            ThemeHelper.GetBrushAndPen( rect, props, overrideProps, state, out bgBrush, out borderPenInfo );
            Draw( drawer, rect, bgBrush, borderPenInfo );
        }
        /// <summary>
        /// The preview is the normal drawing unless a shape overrides it; rounded rectangles and
        /// the capsule adjust the geometry first.
        /// </summary>
        public virtual void DrawPreview( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state ) {
            Draw( drawer, rect, props, overrideProps, state );
        }

        /// <summary>
        /// Fit first shrinks the clip to the shape's client rectangle, then every mode removes the
        /// margin. The transform gets a prepended translate to the clip's top-left. Tracing Fill
        /// with clipSize 100x60 and margin 3: the rectangle becomes (3, 3, 94, 54), the transform
        /// is offset by 3,3 and the clip size passed on is 94x54.
        /// </summary>
        public virtual bool SetClientClipping( AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps ) {
            Rectangle rect = new Rectangle( 0, 0, clipSize.Width, clipSize.Height );
            if( clipContent == ThemeClipContent.Fit ) {
                rect = GetRect( ThemeRect.Client, rect, props.GetBorderWidth( overrideProps ) );
            }
            // A negative inflate shrinks both sides, so width and height each lose twice the
            // margin.
            rect.Inflate( -clipMargin, -clipMargin );
            clipSize = rect.Size;
            transform.Translate( rect.X, rect.Y, AtomMatrixOrder.Prepend );
            return ThemeHelper.DoSetClientClipping( dc, transform, clipSize, props, overrideProps );
        }

        /// <summary>
        /// Client moves inward by the border width and Window moves outward by it; any other rect
        /// type returns the rectangle unchanged.
        /// </summary>
        public virtual Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            if( rectType == ThemeRect.Client ) {
                return ThemeHelper.InsetRect( rect, borderWidth );
            } else if( rectType == ThemeRect.Window ) {
                return ThemeHelper.InsetRect( rect, -borderWidth );
            }
            return rect;
        }
        /// <summary>
        /// Each side's inset is the border width plus a fraction of the full width or height,
        /// truncated to int. For example, a 200x100 rectangle with border 2 and 0.15 on every side
        /// gives left and right 32 and top and bottom 17. Client insets by those amounts, Window
        /// pushes out by them, and any other type returns the rectangle unchanged.
        /// </summary>
        protected Rectangle ScaledRect( ThemeRect rectType, Rectangle rect, int borderWidth, float leftPerc, float rightPerc, float topPerc, float bottomPerc ) {
            float left      = borderWidth + rect.Width * leftPerc;
            float right     = borderWidth + rect.Width * rightPerc;
            float top       = borderWidth + rect.Height * topPerc;
            float bottom    = borderWidth + rect.Height * bottomPerc;

            if( rectType == ThemeRect.Client ) {
                return ThemeHelper.InsetRect( rect, (int)left, (int)right, (int)top, (int)bottom );
            } else if( rectType == ThemeRect.Window ) {
                return ThemeHelper.InsetRect( rect, (int)-left, (int)-right, (int)-top, (int)-bottom );
            }
            return rect;
        }
    }

    public class ThemeRoundedRectShape : ThemeShape {
        /// <summary>
        /// Corner radius fixed by the constructor; DrawPreview halves it only for the duration of
        /// that call.
        /// </summary>
        private int _radius;

        public ThemeRoundedRectShape( int radius ) {
            _radius = radius;
        }

        public override void Draw( ShapeDrawer drawer, Rectangle rect, PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush, PelteMex.Rubicon.Drawing.Shapes.Pen borderPenInfo ) {
            // Without a pen, the outline is built with zero border width.
            int borderWidth = 0;
            if( borderPenInfo != null ) {
                borderWidth = (int)borderPenInfo.Width;
            }
            PelteMex.Rubicon.Drawing.Shapes.DrawingPath path = ThemeHelper.RoundRect( rect, _radius, borderWidth );

            ThemeHelper.DrawShape( drawer, path, bgBrush, borderPenInfo );
        }
        /// <summary>
        /// The preview halves the radius with integer division, so 25 draws with 12, and then
        /// restores it. The instance itself holds the halved value while the draw runs.
        /// </summary>
        public override void DrawPreview( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state ) {
            int  radius = _radius;
            _radius /= 2;
            Draw( drawer, rect, props, overrideProps, state );
            _radius = radius;
        }

        /// <summary>
        /// Fill clips to the rounded outline inside the margin-shrunk rectangle, with no extra
        /// translate. Fit and any other mode use the base rectangular clip.
        /// </summary>
        public override bool SetClientClipping( AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps ) {
            if( clipContent == ThemeClipContent.Fill ) {
                Rectangle rect = new Rectangle( 0, 0, clipSize.Width, clipSize.Height );
                rect.Inflate( -clipMargin, -clipMargin );
                return ThemeHelper.DoSetClientClipping( dc, transform, ThemeHelper.RoundRect( rect, _radius, props.GetBorderWidth( overrideProps ) ), props, overrideProps );
            } else {
                return base.SetClientClipping( dc, transform, clipSize, clipMargin, clipContent, props, overrideProps );
            }
        }

        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The inset is the larger of half the radius and the border width. A radius of 12 with
            // border 2 insets by 6, and a radius of 6 with border 4 insets by 4.
            int radius = Math.Max( _radius / 2, borderWidth );
            if( rectType == ThemeRect.Client ) {
                return ThemeHelper.InsetRect( rect, radius );
            } else if( rectType == ThemeRect.Window ) {
                return ThemeHelper.InsetRect( rect, -radius );
            }
            return rect;
        }
    }

    public class ThemePathShape : ThemeShape {
        /// <summary>
        /// Step table in unit coordinates, filled by InitShapeData. The base class leaves it null,
        /// so each drawable path shape must supply one.
        /// </summary>
        protected ThemeShapeData[] _data;

        protected virtual void InitShapeData() {
        }

        /// <summary>
        /// InitShapeData is a virtual call made from this constructor, so a derived override runs
        /// before the derived constructor body. The overrides here only assign _data, which needs
        /// no derived state.
        /// </summary>
        public ThemePathShape() {
            InitShapeData();
        }

        /// <summary>
        /// The path is rebuilt from the table on every draw, sized to the current rectangle and pen
        /// width.
        /// </summary>
        public override void Draw( ShapeDrawer drawer, Rectangle rect, PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush, PelteMex.Rubicon.Drawing.Shapes.Pen borderPenInfo ) {
            int borderWidth = 0;
            if( borderPenInfo != null ) {
                borderWidth = (int)borderPenInfo.Width;
            }

            ThemeHelper.DrawShape( drawer, CreatePath( rect, borderWidth ), bgBrush, borderPenInfo );
        }

        /// <summary>
        /// Fill clips to the same outline that Draw produces, using the border width from the
        /// properties inside the margin-shrunk rectangle. Other modes use the base rectangular
        /// clip.
        /// </summary>
        public override bool SetClientClipping( AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps ) {
            if( clipContent == ThemeClipContent.Fill ) {
                Rectangle rect = new Rectangle( 0, 0, clipSize.Width, clipSize.Height );
                rect.Inflate( -clipMargin, -clipMargin );
                return ThemeHelper.DoSetClientClipping( dc, transform, CreatePath( rect, props.GetBorderWidth( overrideProps ) ), props, overrideProps );
            } else {
                return base.SetClientClipping( dc, transform, clipSize, clipMargin, clipContent, props, overrideProps );
            }
        }

        protected virtual PelteMex.Rubicon.Drawing.Shapes.DrawingPath CreatePath( Rectangle rect, int borderWidth ) {
            return CreatePath( _data, rect, borderWidth );
        }
        /// <summary>
        /// Builds the figure in unit coordinates and then maps it into the border-adjusted box from
        /// AdjustBorderRect. Winding fill mode decides how overlapping figures are filled.
        /// </summary>
        protected PelteMex.Rubicon.Drawing.Shapes.DrawingPath CreatePath( ThemeShapeData[] data, Rectangle rect, int borderWidth ) {
            int left, top, width, height;
            IThemeHelper.AdjustBorderRect( rect, borderWidth, out left, out top, out width, out height );

            PelteMex.Rubicon.Drawing.Shapes.DrawingPath path = new PelteMex.Rubicon.Drawing.Shapes.DrawingPath( PelteMex.Rubicon.Drawing.Shapes.FillMode.Winding );

            for( int i = 0; i < data.Length; ++i ) {
                // Start opens a new figure before the element is added, while Close, checked after
                // the element, ends the figure once the element is in.
                if( data[i].Cmd == ShapeCmd.Start ) {
                    path.StartFigure();
                }

                // Lines take Width and Height as their end point; other element values add
                // nothing.
                if( data[i].Element == ShapeElement.Line ) {
                    path.AddLine( data[i].X, data[i].Y, data[i].Width, data[i].Height );
                } else if( data[i].Element == ShapeElement.Arc ) {
                    path.AddArc( data[i].X, data[i].Y, data[i].Width, data[i].Height, data[i].StartAng, data[i].SweepAng );
                } else if( data[i].Element == ShapeElement.Ellipse ) {
                    path.AddEllipse( data[i].X, data[i].Y, data[i].Width, data[i].Height );
                }

                if( data[i].Cmd == ShapeCmd.Close ) {
                    path.CloseFigure();
                }
            }

            // The scale is prepended after the translate, so unit points are scaled by width and
            // height before being offset by left and top. With left 10, top 5, width 80 and height
            // 40, the point (0.5, 1) lands at (50, 45).
            AtomMatrix transform = new AtomMatrix();
            transform.Translate( left, top, AtomMatrixOrder.Prepend );
            transform.Scale( width, height, AtomMatrixOrder.Prepend );

            path.Transform( transform );

            return path;
        }
    }

    /// <summary>
    /// Uses the base rectangle drawing, clipping and insets unchanged.
    /// </summary>
    public class RectangleShapeObj : ThemeShape {
        public override string Name { get { return "Rectangle"; } }
    }

    public class RoundedRect1ShapeObj : ThemeRoundedRectShape {
        public override string Name { get { return "Rounded Rectangle 1"; } }
        /// <summary>
        /// The four rounded variants differ only in radius (6, 12, 25 and 36), which also sets
        /// their client inset through half the radius.
        /// </summary>
        public RoundedRect1ShapeObj() : base( 6 ) {
        }
    }

    public class RoundedRect2ShapeObj : ThemeRoundedRectShape {
        public override string Name { get { return "Rounded Rectangle 2"; } }
        public RoundedRect2ShapeObj() : base( 12 ) {
        }
    }

    public class RoundedRect3ShapeObj : ThemeRoundedRectShape {
        public override string Name { get { return "Rounded Rectangle 3"; } }
        public RoundedRect3ShapeObj() : base( 25 ) {
        }
    }

    public class RoundedRect4ShapeObj : ThemeRoundedRectShape {
        public override string Name { get { return "Rounded Rectangle 4"; } }
        public RoundedRect4ShapeObj() : base( 36 ) {
        }
    }

    public class CircleShapeObj : ThemePathShape {
        public override string Name { get { return "Circle"; } }

        /// <summary>
        /// A single arc starting at 180 degrees and sweeping 360 over the whole unit square, so a
        /// non-square rectangle yields an ellipse.
        /// </summary>
        protected override void InitShapeData() {
            _data = new ThemeShapeData[1] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Arc, 0, 0, 1, 1, 180, 360 ),
            };
        }

        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // Insets 15% of the size on each side plus the border; the capsule and octagon use the
            // same proportions.
            return ScaledRect( rectType, rect, borderWidth, 0.15f, 0.15f, 0.15f, 0.15f );
        }
    }

    public class CapsuleShapeObj : ThemeShape {
        public override string Name { get { return "Capsule"; } }

        /// <summary>
        /// The outline comes from ThemeHelper.Capsule. A null path draws nothing at all.
        /// </summary>
        public override void Draw( ShapeDrawer drawer, Rectangle rect, PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush, PelteMex.Rubicon.Drawing.Shapes.Pen borderPenInfo ) {
            int borderWidth = 0;
            if( borderPenInfo != null ) {
                borderWidth = (int)borderPenInfo.Width;
            }

            PelteMex.Rubicon.Drawing.Shapes.DrawingPath path = ThemeHelper.Capsule( rect, borderWidth );
            if( path == null ) {
                return;
            }

            ThemeHelper.DrawShape( drawer, path, bgBrush, borderPenInfo );
        }

        public override void DrawPreview( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state ) {
            // The preview caps the height at two thirds of the width and centres it vertically.
            // For example, width 90 and height 100 give a cap of 60, so Y moves down by 20 and the
            // height becomes 60.
            int w = 2 * rect.Width / 3;
            if( rect.Height > w ) {
                rect.Y += (rect.Height - w) / 2;
                rect.Height = w;
            }

            Draw( drawer, rect, props, overrideProps, state );
        }

        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            return ScaledRect( rectType, rect, borderWidth, 0.15f, 0.15f, 0.15f, 0.15f );
        }
    }

    public class OctagonShapeObj : ThemePathShape {
        public override string Name { get { return "Octagon"; } }

        protected override void InitShapeData() {
            // Only the four straight sides are listed, as top, right, bottom and left. The corner
            // edges between them come from the path joining one segment's end to the next one's
            // start, and from Close on the last step.
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Line, 0.2929f,  0,       0.7071f,  0,       0, 0 ),
                new ThemeShapeData( ShapeCmd.None,  ShapeElement.Line, 1,       0.2929f,  1,       0.7071f,  0, 0 ),
                new ThemeShapeData( ShapeCmd.None,  ShapeElement.Line, 0.7071f,  1,       0.2929f,  1,       0, 0 ),
                new ThemeShapeData( ShapeCmd.Close, ShapeElement.Line, 0,       0.7071f,  0,       0.2929f,  0, 0 ),
            };
        }
        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            return ScaledRect( rectType, rect, borderWidth, 0.15f, 0.15f, 0.15f, 0.15f );
        }
    }

    /// <summary>
    /// Heart: two lobes, each a 225 degree arc of a quarter-size circle, meeting at the bottom
    /// point through two straight sides.
    /// </summary>
    public class HeartShapeObj : ThemePathShape {
        public override string Name { get { return "Heart"; } }

        protected override void InitShapeData() {
            // Each lobe's arc spans half the width. The two lines run from the right lobe down to
            // the bottom point (0.5, 1) and back up to the left lobe, where Close ends the figure.
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Arc,  0,       0,       0.5f,    0.5f,    135, 225 ),
                new ThemeShapeData( ShapeCmd.None,  ShapeElement.Arc,  0.5f,    0,       0.5f,    0.5f,    180, 225 ),
                new ThemeShapeData( ShapeCmd.None,  ShapeElement.Line, 0.9268f, 0.4268f, 0.5f,    1,       0, 0 ),
                new ThemeShapeData( ShapeCmd.Close, ShapeElement.Line, 0.5f,    1,       0.0732f, 0.4268f, 0, 0 ),
            };
        }

        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The bottom inset is larger (35%) than the top (15%) and the sides (20%). On a
            // 100x100 heart with border 0, this gives a client rectangle 60 wide and 50 high.
            return ScaledRect( rectType, rect, borderWidth, 0.2f, 0.2f, 0.15f, 0.35f );
        }
    }

    public class LeftArrowShapeObj : ThemePathShape {
        public override string Name { get { return "Left Arrow"; } }

        protected override void InitShapeData() {
            // Four disjoint lines trace the outline. The last line ends at the tip (0, 0.5) where
            // the first one starts, so the outline returns to its start without a Close step.
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Line,  0,    0.5f,     0.43f,    0,        0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.43f, 0.25f,   1,        0.25f,    0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   1,    0.75f,    0.43f,    0.75f,    0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.43f, 1,        0,        0.5f,     0, 0 ),
            };
        }
        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The arrowhead side (left) is inset by a quarter of the width, and the tail end only
            // by the border.
            return ScaledRect( rectType, rect, borderWidth, 0.25f, 0, 0.25f, 0.25f );
        }
    }

    public class RightArrowShapeObj : ThemePathShape {
        public override string Name { get { return "Right Arrow"; } }

        protected override void InitShapeData() {
            // Mirror of the left arrow with the head at (1, 0.5). The last line returns to the
            // start point (0, 0.25).
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Line,  0,    0.25f,    0.57f,     0.25f,      0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.57f, 0,        1,         0.5f,       0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.57f, 1,        0.57f,     0.75f,      0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0,    0.75f,    0,         0.25f,      0, 0 ),
            };
        }
        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The head side (right) takes the 25% inset, while the left tail end gets only the
            // border.
            return ScaledRect( rectType, rect, borderWidth, 0, 0.25f, 0.25f, 0.25f );
        }
    }

    public class UpArrowShapeObj : ThemePathShape {
        public override string Name { get { return "Up Arrow"; } }

        protected override void InitShapeData() {
            // The head point is (0.5, 0), and the outline runs from (0, 0.43) around and back to
            // (0, 0.43).
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Line,  0,    0.43f,    0.5f,     0,          0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   1,    0.43f,    0.75f,    0.43f,      0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.75f, 1,        0.25f,    1,          0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.25f, 0.43f,    0,        0.43f,      0, 0 ),
            };
        }
        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The head side (top) takes the 25% inset, and the bottom of the shaft gets only the
            // border.
            return ScaledRect( rectType, rect, borderWidth, 0.25f, 0.25f, 0.25f, 0f );
        }
    }

    public class DownArrowShapeObj : ThemePathShape {
        public override string Name { get { return "Down Arrow"; } }

        protected override void InitShapeData() {
            // The head point is (0.5, 1), and the outline starts and ends at (0, 0.57).
            _data = new ThemeShapeData[4] {
                new ThemeShapeData( ShapeCmd.Start, ShapeElement.Line,  0,      0.57f,     0.25f,      0.57f,      0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.25f,   0,         0.75f,      0,          0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.75f,  0.57f,     1,          0.57f,      0, 0 ),
                new ThemeShapeData( ShapeCmd.None, ShapeElement.Line,   0.5f,   1,        0,          0.57f,      0, 0 ),
            };
        }
        public override Rectangle GetRect( ThemeRect rectType, Rectangle rect, int borderWidth ) {
            // The head side (bottom) takes the 25% inset, and the top of the shaft gets only the
            // border.
            return ScaledRect( rectType, rect, borderWidth, 0.25f, 0.25f, 0, 0.25f );
        }
    }
}
