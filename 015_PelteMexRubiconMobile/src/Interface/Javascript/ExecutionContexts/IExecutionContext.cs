namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

/// <summary>
/// Runs work for the page one item at a time, in the order it was queued.
/// </summary>
public interface IExecutionContext
{
    Task RunAsync(Action action);

    Task<T> RunAsync<T>(Func<T> func);

    /// <summary>
    /// The returned task ends when the function's task ends; the context moves on to the next item
    /// as soon as the function returns its task.
    /// </summary>
    Task<T> RunAsync<T>(Func<Task<T>> func);
}
