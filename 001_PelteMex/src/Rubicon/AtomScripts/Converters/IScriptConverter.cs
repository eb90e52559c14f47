/*
 * Maps ScriptBlocks and AstNodes both ways, renders nodes to script text, and flags supported
 * nodes.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public interface IScriptConverter
    {
        bool IsNodeSupported(AstNode node);

        AstNode ToAstNode(ScriptBlock scriptBlock);

        string ToScript(AstNode node);

        ScriptBlock ToScriptBlock(AstNode node);
    }
}
