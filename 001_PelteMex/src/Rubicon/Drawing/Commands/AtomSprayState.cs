/*
 * Spray command state: spraying in progress, or completed.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    public enum AtomSprayState
    {
        Spray,
        Complete
    }
}
