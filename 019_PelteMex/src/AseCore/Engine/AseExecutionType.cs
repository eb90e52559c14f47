namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// How a new script run relates to ones already running.
    /// </summary>
    public enum AseInterruptType { Exclusive, Interrupt, Concurrent, Default }
    /// <summary>
    /// Idle: finished in its first run. Updating: a function parameter was evaluated. Running,
    /// FinishNow and Progressed are the results the hosts wait for.
    /// </summary>
    public enum AseUpdateResult { Error, Ok, Done, Continue, Idle, Updating, Running, FinishNow, Progressed }
}
