/*
 * Converts between the engine's AsePosition and a private X/Y Position object. The renderer
 * converter reads the incoming object into a Position, and null becomes null in either direction.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class PositionVariableAccessor : BaseVariableAccessor
    {
        public PositionVariableAccessor(IRendererValueConverter converter)
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint,
            ProjectSys.MpsContext projectContext)
        {
            // var.Value must be an AsePosition or null; any other type makes the cast throw
            // InvalidCastException.
            AsePosition position = (AsePosition)var.Value;
            return position == null ? null : new Position(position.Xpos, position.Ypos);
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            var position = _converter.ConvertTo<Position>(var);
            // When conversion yields null, an AseSingleVar holding a null AseVariable is returned.
            // The cast picks which constructor receives the null.
            return position == null
                ? new AseSingleVar((AseVariable)null)
                : new AseSingleVar(new AsePosition(position.X, position.Y));
        }

        /// <summary>
        /// The shape exchanged with the project side: X and Y as doubles, with a parameterless
        /// constructor and settable properties.
        /// </summary>
        private class Position
        {
            public double X { get; set; }
            public double Y { get; set; }

            public Position()
            {
            }

            public Position(double x, double y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
