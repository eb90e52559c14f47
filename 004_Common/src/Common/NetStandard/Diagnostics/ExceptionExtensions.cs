using System;
using System.Reflection;

namespace Common.NetStandard.Diagnostics;

public static class ExceptionExtensions
{
    /// <summary>
    /// Unwraps exceptions that are wrappers around the exception of interest.
    /// This is the case for <see cref="AggregateException"/> ("One or
    /// more errors occurred.") and <see cref="TargetInvocationException"/>
    /// ("Exception has been thrown by the target of an invocation.").
    /// </summary>
    public static Exception Unwrap(this Exception ex)
    {
        // An aggregate is flattened first so nested aggregates collapse into one list of inner
        // exceptions.
        if (ex is AggregateException aex)
        {
            aex = aex.Flatten();
            // A single inner exception replaces the aggregate; with two or more, the flattened
            // aggregate itself is kept.
            ex = aex.InnerExceptions.Count == 1 ? aex.InnerExceptions[0] : aex;
        }

        // Invocation wrappers can nest, so peel them until one has no inner exception, which is
        // then returned as is.
        while (ex is TargetInvocationException
                && ex.InnerException != null)
        {
            ex = ex.InnerException;
        }

        return ex;
    }

    /// <summary>
    /// Returns the messages of the <see cref="Unwrap"/>ed exception, appended with the
    /// GetBaseException() message (unless it is identical).
    /// Useful to get original exception message, not that of an unwrapped exception.
    /// </summary>
    public static string UnwrappedAndBaseMessage(this Exception ex)
    {
        var unwrapped = ex.Unwrap();
        // GetBaseException follows the whole inner chain, so it can reach deeper than Unwrap does.
        var baseEx = ex.GetBaseException();
        // Only distinct messages are joined, so a single cause is not printed twice.
        return unwrapped.Message == baseEx.Message ? unwrapped.Message : $"{unwrapped.Message} - {baseEx.Message}";
    }
}
