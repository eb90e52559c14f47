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
        DoneEdit,

        // The names the design-mode ops use for the same results: keep running, hand over to
        // newOp, give up, finish, and finish with an undo point.
        None = Continue,
        NotConsumed = Continue,
        Accepted = Continue,
        InProgress = Continue,
        Commit = NewOp,
        Cancelled = Cancel,
        Invalid = Cancel,
        Failure = Cancel,
        Error = Cancel,
        DoneNoRedraw = Done,
        // A finished move (UiMoveOp): the undo stack holds the page after each edit, so a move
        // needs its own undo point like every other edit of the page.
        FinishedNoUndo = DoneEdit,
        Save = DoneEdit,
        Undoable = DoneEdit,
        Do = DoneEdit,
        Success = DoneEdit,
        Complete = DoneEdit,
        DoneWithRedraw = DoneEdit,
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
