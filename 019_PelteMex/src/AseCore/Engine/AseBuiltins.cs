namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// Names the resources (AseBuiltins.resources) that hold the descriptions of the built-in
    /// functions whose own types carry none.
    /// </summary>
    internal sealed class AseBuiltins
    {
    }
}
