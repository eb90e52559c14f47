/*
 * Converts between the engine's AseRectangle and a private Rectangle object with X, Y, Width and
 * Height. The renderer converter reads the incoming object into that shape, and null maps to null
 * in either direction.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class RectangleVariableAccessor : BaseVariableAccessor
    {
        public RectangleVariableAccessor(IRendererValueConverter converter) 
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            // var.Value must be an AseRectangle or null, or the cast throws.
            AseRectangle rectangle = (AseRectangle)var.Value;
            // Xpos and Ypos become X and Y; Width and Height keep their names.
            return rectangle == null ? null : new Rectangle(rectangle.Xpos, rectangle.Ypos, rectangle.Width, rectangle.Height);
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            var rectangle = _converter.ConvertTo<Rectangle>(var);
            // A null conversion gives an AseSingleVar holding a null AseVariable, not a null
            // return.
            return rectangle == null
                ? new AseSingleVar((AseVariable)null)
                : new AseSingleVar(new AseRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// The shape exchanged with the project side: four doubles, with a parameterless
        /// constructor and settable properties.
        /// </summary>
        private class Rectangle
        {
            public double X {get; set;}
            public double Y {get; set;}
            public double Width { get; set;}
            public double Height { get; set;}

            public Rectangle() { }

            public Rectangle(double x, double y, double width, double height)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
        }
    }
}
