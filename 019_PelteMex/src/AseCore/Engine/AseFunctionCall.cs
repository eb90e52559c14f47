/*
 * Turns an evaluated call node into a function name and an argument array by popping one value
 * from the context for each child node. For "Call" and "CallMacro" the first popped value supplies
 * the function name and is removed from the argument count; "CallMacro" also sets MacroOnly.
 */
using System;

using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Engine
{
// -------------------------------------------------------------------
public class AseFunctionCall
{
    public string      Name;              // function name
    public object[]    Params;            // object param array
    public bool        MacroOnly;         // macro usage only

    public AseFunctionCall(AseContext context, AstFunction funcNode)
    {
        if (funcNode == null)
        {
            // A null node leaves Name and Params both null.
            return;
        }

        AstNode node = funcNode.Children.First;
        int listCount = funcNode.Children.Count;

        Params = Array.Empty<object>();

        if (string.Compare(funcNode.Name, "Call", StringComparison.OrdinalIgnoreCase) == 0)
        {
            node = SetCallParams(context, funcNode, node);
            if (node == null)
            {
                // Without a usable name value, Params stays empty and Name stays null.
                return;
            }

            // adjust array count
            listCount--;
        }
        else if (string.Compare(funcNode.Name, "CallMacro", StringComparison.OrdinalIgnoreCase) == 0)
        {
            node = SetCallParams(context, funcNode, node);
            if (node == null)
            {
                return;
            }

            MacroOnly = true;

            // adjust array count
            listCount--;
        }
        else
        {
            Name = funcNode.Name;
        }

        Params = (listCount != 0) ? new object[ listCount ] : Array.Empty<object>();

        int index = 0;
        // Each remaining child costs exactly one PopParam, so Params fills from index 0 in pop
        // order.
        for (; node != null; node = node.Next)
        {
            Params[ index ] = context.PopParam(funcNode);
            ++index;
        }
    }

    private AstNode SetCallParams(AseContext context, AstNode funcNode, AstNode nameNode)
    {
        if (nameNode == null)
        {
            return null;
        }

        object val = context.PopParam(funcNode);
        if (val == null)
        {
            return null;
        }

        Name = val.ToString();
        return nameNode.Next;
    }
}
}
