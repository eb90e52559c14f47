/*
 * Lists block kinds: random blocks, if/else branches, and Any/All groupings.
 */
namespace PelteMex.TitanConverter;

public enum TitanBlockEnum
{
    Null,
    RandomWithoutOption,
    RandomWithOption,
    If,
    ElseIf,
    Else,
    AnyRandom,
    AnyIf,
    AnyConditional,
    All
}
