/*
 * Layout bits for AST nodes, one power of two each from 1 to 32, which combine under [Flags].
 */
namespace PelteMex.AseCore.Ast
{
	using System;

    [Flags]
    public enum AstFlag { None = 0, NewLine = 1, Outdent = 2, Outdent2 = 4, IndentNext = 8, HasComment = 16, IsGroup = 32 }
}
