namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Inner invariant violation for the FileSync file accessor. Thrown where the state machine
/// itself is in an inconsistent or unexpected shape: e.g. a required user/path context is
/// missing or persisted state could not be loaded or saved. Callers can distinguish this
/// from provider/API transport failures via its dedicated type.
/// </summary>
public class InvalidFileSyncStateException : Exception
{
    /// <summary>
    /// The inner exception is optional, so invariant checks can throw without a cause and wrapped
    /// load or save failures can keep theirs.
    /// </summary>
    public InvalidFileSyncStateException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
