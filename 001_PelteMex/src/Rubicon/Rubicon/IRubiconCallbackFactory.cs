/*
 * Wraps delegates of several shapes into one callback type: with or without an argument, with or
 * without a return value, and synchronous or Task-returning.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IRubiconCallbackFactory
{
    IRubiconCallback Create<T>(Action<T> action);
    
    IRubiconCallback Create(Func<Task> action);
    
    IRubiconCallback Create<TReturn>(Func<TReturn> action);
    
    IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action);

    IRubiconCallback Create<T>(Func<T, Task> action);

    IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action);

    IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action);
}
