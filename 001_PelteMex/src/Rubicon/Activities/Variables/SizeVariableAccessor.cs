/*
 * Converts between the engine's AseSize and a private Width/Height object. The renderer converter
 * reads the incoming object into that shape, and null maps to null in either direction.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class SizeVariableAccessor : BaseVariableAccessor
    {
        public SizeVariableAccessor(IRendererValueConverter converter) 
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            // var.Value must be an AseSize or null, or the cast throws.
            AseSize size = (AseSize)var.Value;
            return size == null ? null : new Size(size.Width, size.Height);
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            var size = _converter.ConvertTo<Size>(var);
            // A null conversion gives an AseSingleVar holding a null AseVariable.
            return size == null
                ? new AseSingleVar((AseVariable)null)
                : new AseSingleVar(new AseSize(size.Width, size.Height));
        }

        /// <summary>
        /// The shape exchanged with the project side: Width and Height as doubles, settable, with a
        /// parameterless constructor.
        /// </summary>
        private class Size
        {
            public double Width { get; set; }
            public double Height { get; set; }

            public Size() { }

            public Size(double width, double height)
            {
                Width = width;
                Height = height;
            }
        }
    }
}
