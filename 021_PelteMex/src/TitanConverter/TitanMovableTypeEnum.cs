/*
 * Movable roles, numbered 0 to 4, with None last.
 */
namespace PelteMex.TitanConverter;

public enum TitanMovableTypeEnum
{
    Movable,
    Target,
    Source,
    LostMovable,
    None
}
