/*
 * Item flags that share TitanButtonFlag's bit values: Hidden 4, Anchored 16.
 */
namespace PelteMex.TitanConverter;

public enum TitanItemFlag
{
    Empty,
    Hidden = 4,
    Anchored = 16
}
