/*
 * Numeric literal that parses its token once at construction and evaluates to the stored double.
 */
using System.Drawing;
using System.Globalization;

namespace PelteMex.AseCore.Ast
{
    public class AstNumber : AstLiteral
    {
        protected double _value;

        /// <summary>
        /// Shows up to ten decimals with at least one integer digit, so 0.5 displays as 0.5 rather
        /// than .5, and 2 displays as 2.
        /// </summary>
        public override string NodeString => _value.ToString("#0.##########");
        public override Color Color => LiteralNumberColor;

        public override AstLiteralType LiteralType => AstLiteralType.Number;

        protected AstNumber()
        {
        }

        public AstNumber(string tokenVal)
        {
            // Parsing uses the invariant culture with NumberStyles.Number, so "1,234.5" gives
            // 1234.5. A token that fails to parse leaves the value at 0.
            double.TryParse(tokenVal, NumberStyles.Number, CultureInfo.InvariantCulture, out _value);
        }

        public override AstNode Clone()
        {
            AstNumber cloned = new AstNumber();
            DoClone(cloned);
            return cloned;
        }

        protected override void DoClone(AstNode destNode)
        {
            if (destNode is not AstNumber cloned)
                return;

            cloned._value = _value;

            base.DoClone(destNode);
        }

        public override object Evaluate(IAstExecContext context)
        {
            return _value;
        }
    }
}
