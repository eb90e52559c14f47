namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// How a new script run relates to ones already running.
    /// </summary>
    public enum AseInterruptType { Exclusive, Interrupt, Concurrent, Default }
    public enum AseUpdateResult { Error, Ok, Done, Continue }
}
