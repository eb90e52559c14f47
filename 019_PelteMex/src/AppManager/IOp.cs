namespace PelteMex.AppManager
{
    // AtomOP Result Type
    public enum OpResult
    {
        Continue,
        Done,
        Cancel,
        /// <summary>
        /// NewOp signals that another operation should take over from this one.
        /// </summary>
        NewOp,
        DoneEdit
    }

    /// <summary>
    /// A unit of interactive work run repeatedly until its OpResult leaves Continue.
    /// </summary>
    public interface IOp
    {
        string Name { get; }
        OpResult Execute();
    }
}
