/*
 * Six comparison operators plus Or and And, numbered from 0 in order.
 */
namespace PelteMex.TitanConverter;

public enum TitanComparisonTypeEnum
{
    Equal,
    NotEqual,
    GreaterThan,
    LessThan,
    GreaterThanOrEqual,
    LessThanOrEqual,
    Or,
    And
}
