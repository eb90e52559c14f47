/*
 * Scan stop points: None 0, Before 1, After 2, Go 3.
 */
namespace PelteMex.TitanConverter;

public enum TitanStopScanType
{
    None,
    Before,
    After,
    Go
}
