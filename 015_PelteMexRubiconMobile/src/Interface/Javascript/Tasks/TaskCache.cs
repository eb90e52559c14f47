namespace PelteMex.Rubicon.Interface.Javascript.Tasks;

/// <summary>
/// One finished task holding default(T), shared by every caller.
/// </summary>
public static class TaskCache<T>
{
    public static Task<T?> CompletedTask { get; } = Task.FromResult<T?>(default);
}
