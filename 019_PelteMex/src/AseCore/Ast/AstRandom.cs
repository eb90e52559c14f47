/*
 * Random choice block. On execution it picks one of its children through the context's random
 * source and hands that child to PushNode with the loop flag false.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstRandom : AstKeyword
    {
        public override AstType Type => AstType.Random;
        public override string NodeString => "RANDOM";

        public override bool CanStep => true;
        public override bool CanExecute => true;
        public override bool IsEndableBlock => true;

        public AstRandom()
        {
        }

        public AstRandom(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstRandom cloned = new AstRandom();
            DoClone(cloned);
            return cloned;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 1), out newNode, out rtrnValue))
                return AstExecResult.Error;

            int numOptions = Children.Count;
            // A trailing END child is not an option: with four children ending in END, the bound
            // passed to Next is 3.
            if (Children.Last.Type == AstType.End)
                numOptions--;

            int rndNum = context.Random.Next(numOptions);
            return PushNode(Children[rndNum], false, out newNode);
        }
    }
}
