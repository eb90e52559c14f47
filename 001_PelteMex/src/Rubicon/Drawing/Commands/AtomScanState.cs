/*
 * Scan command state: the scan tool in use, or completed.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    public enum AtomScanState
    {
        ScanTool,
        Complete
    }
}
