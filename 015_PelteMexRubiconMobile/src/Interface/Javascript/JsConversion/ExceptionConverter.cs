using System.Reflection;
using PelteMex.Rubicon.Mobile.JsConversion;

namespace PelteMex.Rubicon.Interface.Javascript.JsConversion;

/// <summary>
/// Writes an exception as the page's error object: { "name", "message", "stack" }. Wrappers
/// (an AggregateException of one exception, TargetInvocationException) give way to what they wrap.
/// </summary>
public class ExceptionConverter(JsonConverter jsonConverter)
{
    public string ToJsError(Exception exception)
    {
        while (exception is TargetInvocationException { InnerException: not null } or AggregateException { InnerExceptions.Count: 1 })
            exception = exception.InnerException!;

        return jsonConverter.SerializeObject(new
        {
            name = exception.GetType().Name,
            message = exception.Message,
            stack = exception.StackTrace
        });
    }
}
