using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

/// <summary>
/// The named execution contexts of the page connection. Page calls run on the default context
/// unless they name another or their proxy has one; "jsContext" takes the page's answers to .NET.
/// </summary>
public static class RubiconExecutionContexts
{
    private const string DefaultContextName = "default";
    private const string JsContextName = "jsContext";

    private static readonly ConcurrentDictionary<string, Lazy<ExecutionContext>> Contexts = new();
    private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;

    /// <summary>
    /// Null before <see cref="Initialize"/> and after <see cref="Shutdown"/>.
    /// </summary>
    public static IExecutionContext? DefaultExecutionContext { get; private set; }

    public static void Initialize(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
        DefaultExecutionContext = GetExecutionContext(DefaultContextName);
    }

    /// <summary>
    /// Creates the context on first use.
    /// </summary>
    public static IExecutionContext GetExecutionContext(string name)
    {
        return Contexts.GetOrAdd(name, n => new Lazy<ExecutionContext>(
            () => new ExecutionContext(n, n == JsContextName, _loggerFactory.CreateLogger<ExecutionContext>()))).Value;
    }

    public static void Shutdown()
    {
        DefaultExecutionContext = null;
        foreach (var name in Contexts.Keys)
        {
            if (Contexts.TryRemove(name, out var context) && context.IsValueCreated)
                context.Value.Dispose();
        }
    }
}
