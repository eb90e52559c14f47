/*
 * Snapback state: 0 not applicable, 1 on, 2 off.
 */
namespace PelteMex.TitanConverter;

public enum TitanSnapbackEnum
{
    NotApplicable,
    SnapbackOn,
    SnapbackOff
}
