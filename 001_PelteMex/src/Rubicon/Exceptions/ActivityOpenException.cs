namespace PelteMex.Rubicon.Exceptions;

/// <summary>
///     An exception class that indicates any activity open error is an error with the data files.
/// </summary>
public class ActivityOpenException : Exception
{
    public ActivityOpenException()
    {
    }

    public ActivityOpenException(string message) : base(message)
    {
    }

    /// <summary>
    /// This overload keeps the underlying failure as the InnerException, so its cause is not lost
    /// when it is rethrown.
    /// </summary>
    public ActivityOpenException(string message, Exception inner) : base(message, inner)
    {
    }
}
