/*
 * Maps between a colour stored as a '#'-prefixed hex string of four byte pairs and a call whose
 * four number arguments are those bytes expressed as percentages of 255.
 */
using System;
using System.Linq;
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts.ValueConverters
{
    public class ColorConverter
    {
        public AstNode ToAstNode(ActionBlockParam param)
        {
            // Expects '#' followed by eight hex digits. Each two-digit pair becomes a child
            // number, in red, green, blue, alpha order.
            var colorString = ((LiteralBlock)param.Value).Value;

            var r = ToScritpValue(colorString.Substring(1, 2));
            var g = ToScritpValue(colorString.Substring(3, 2));
            var b = ToScritpValue(colorString.Substring(5, 2));
            var a = ToScritpValue(colorString.Substring(7, 2));

            var node = new AstFunction("NewColor");
            node.Children.Add(r);
            node.Children.Add(g);
            node.Children.Add(b);
            node.Children.Add(a);

            return node;
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            // Reverses the percentage scale for each child in order. About 50.196 becomes 128 and
            // then "80", and 100 becomes 255 and then "FF".
            var nodes = node.Children
                .ToList()
                .Select(p => p.NodeString)
                .Select(v => float.Parse(v))
                .Select(n => (n / 100d) * 255d)
                .Select(Convert.ToInt32)
                .Select(n => n.ToString("X2"));

            var colorString = $"#{string.Join("", nodes)}";

            return new LiteralBlock()
            {
                Raw = node.TextLine,
                ValueType = RubiconValueType.String,
                Value =colorString,
            };
        }

        private AstNumber ToScritpValue(string hex)
        {
            int value = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);

            // Example: "80" is 128, and 128 / 255 * 100 gives about 50.196. The number is written
            // with the invariant culture, so the decimal separator is always '.'.
            return new AstNumber((value / 255.0 * 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
