/*
 * Thirty-five access methods with explicit values 0 through 34 and no gaps. Because each integer
 * is written out, reordering or inserting lines does not renumber existing members, so new members
 * belong at the end with the next value.
 */
namespace PelteMex.TitanConverter;

public enum TitanAccessMethodEnum
{
    PointClick = 0,
    PointKey = 1,
    PointTime = 2,
    TouchRelease = 3,
    TouchTime = 4,
    AutoClick = 5,
    AutoKey = 6,
    StepClickKey = 7,
    StepClickTime = 8,
    StepKeyClick = 9,
    StepKeyKey = 10,
    StepKeyTime = 11,
    InverseClickKey = 12,
    InverseClickTime = 13,
    InverseKeyClick = 14,
    InverseKeyKey = 15,
    InverseKeyTime = 16,
    ArrowsClick = 17,
    ArrowsKey = 18,
    ArrowsTime = 19,
    StepLeftRight = 20,
    InverseLeftRight = 21,
    AutoSwitch = 22,
    StepClickSwitch = 23,
    StepKeySwitch = 24,
    StepSwitchClick = 25,
    StepSwitchKey = 26,
    StepSwitchTime = 27,
    StepSwitchSwitch = 28,
    InverseClickSwitch = 29,
    InverseKeySwitch = 30,
    InverseSwitchClick = 31,
    InverseSwitchKey = 32,
    InverseSwitchTime = 33,
    InverseSwitchSwitch = 34,
}
