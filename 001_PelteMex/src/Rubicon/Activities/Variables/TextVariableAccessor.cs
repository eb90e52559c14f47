/*
 * Text goes out as the ToString of the engine value, with null staying null; incoming objects are
 * wrapped as they are, without being turned into strings.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class TextVariableAccessor : BaseVariableAccessor
    {
        public TextVariableAccessor(IRendererValueConverter converter) 
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            return var?.Value?.ToString();
        }
        
        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            return new AseSingleVar(var);
        }
    }
}
