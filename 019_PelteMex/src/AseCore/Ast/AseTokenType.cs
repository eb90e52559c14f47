/*
 * Token kinds for script text: brackets, arithmetic and comparison symbols, commas, numbers,
 * strings, words, comments, line ends and empty parameters. EOP, with value 24, comes after every
 * predefined token.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AseTokenType
    {
        None,
        LeftParen,
        RightParen,
        Not,
        Exponent,
        Modulus,
        Multiply,
        Divide,
        Add,
        Subtract,
        LessThan,
        GreaterThan,
        Equal,
        LeftBrace,
        RightBrace,
        LeftBracket,
        RightBracket,
        Comma,
        Numeric,
        String,
        Word,
        Comment,
        EOL,
        EmptyParam,
        /// <summary>End Of Predefined Identifiers</summary>
        EOP
    }
}
