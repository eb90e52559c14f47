using System.Collections.Concurrent;
using System.Buffers;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Bmo.SignalR
{
  /// <summary>
  /// A <see cref="IHubProtocol"/> wrapper that does not let the server's invocations of hub methods the client does not
  /// define break the connection.
  ///
  /// By default SignalR, when it can bind an invocation's method name to a client hub method, deserializes the first
  /// argument to that method's parameter type - and throws when the payload does not fit, which tears the connection
  /// down and reconnects forever. The JSON hub protocol exposes no per-event escape hatch for that binding, so this
  /// sits in front of the wrapped protocol instead: invocations of methods the client handles pass through untouched,
  /// while invocations of any other method are bound to no parameter types - SignalR then deserializes no arguments and
  /// casts none to the per-event callback types - and are surfaced as a <see cref="PingMessage"/>, which the hub
  /// connection loop ignores.
  ///
  /// The consequence, which is the point: the connection survives and the dispatcher hears nothing of the event - the
  /// client never applies it. That is a deliberate limitation rather than full support for the events; it is what lets
  /// the connection live until the client grows a handler for them.
  /// </summary>
  internal sealed partial class UnhandledMethodsHubProtocol : IHubProtocol
  {
    private readonly IHubProtocol _inner;
    private readonly IReadOnlySet<string> _handledMethods;
    private readonly IReadOnlySet<string> _ignoredMethods;
    private readonly ILogger _logger;
    /// <summary>
    /// Records which methods have already been logged, so each unexpected method is warned about
    /// only once for the life of this protocol instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _reportedMethods = new(StringComparer.Ordinal);

    public UnhandledMethodsHubProtocol(
      IHubProtocol inner,
      IReadOnlySet<string> handledMethods,
      IReadOnlySet<string> ignoredMethods,
      ILogger logger)
    {
      _inner = inner;
      _handledMethods = handledMethods;
      _ignoredMethods = ignoredMethods;
      _logger = logger;
    }

    public string Name => _inner.Name;

    public int Version => _inner.Version;

    public TransferFormat TransferFormat => _inner.TransferFormat;

    public bool IsVersionSupported(int version) => _inner.IsVersionSupported(version);

    public ReadOnlyMemory<byte> GetMessageBytes(HubMessage message) => _inner.GetMessageBytes(message);

    public void WriteMessage(HubMessage message, IBufferWriter<byte> output) => _inner.WriteMessage(message, output);

    public bool TryParseMessage(
      ref ReadOnlySequence<byte> input,
      IInvocationBinder binder,
      [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out HubMessage? message)
    {
      // The binder is wrapped on every parse so that unhandled methods bind to no parameter types
      // before the inner protocol deserializes anything.
      if (!_inner.TryParseMessage(ref input, new HandledMethodsBinder(binder, _handledMethods), out message))
      {
        return false;
      }

      // A binding failure on an unhandled method is also turned into a ping, so it never reaches
      // the connection as an error.
      if (message is InvocationMessage or InvocationBindingFailureMessage
          && (message is InvocationMessage invocation ? invocation.Target : ((InvocationBindingFailureMessage)message).Target) is { } method
          && !_handledMethods.Contains(method))
      {
        // Methods in the ignored set are expected and stay silent. TryAdd keeps concurrent parses
        // from logging the same method twice.
        if (!_ignoredMethods.Contains(method) && _reportedMethods.TryAdd(method, true))
        {
          LogUnexpectedMethod(method);
        }

        // The hub connection loop ignores ping messages, so the invocation is dropped and the
        // connection stays up.
        message = PingMessage.Instance;
      }

      return true;
    }

    [LoggerMessage(
      Level = LogLevel.Warning,
      Message = "Ignoring SignalR invocations of unexpected method {Method} (logged once).")]
    private partial void LogUnexpectedMethod(string method);

    /// <summary>
    /// Reports no parameter types for the client's unhandled methods, so SignalR deserializes no arguments.
    /// </summary>
    private sealed class HandledMethodsBinder : IInvocationBinder
    {
      private readonly IInvocationBinder _inner;
      private readonly IReadOnlySet<string> _handledMethods;

      public HandledMethodsBinder(IInvocationBinder inner, IReadOnlySet<string> handledMethods)
      {
        _inner = inner;
        _handledMethods = handledMethods;
      }

      public IReadOnlyList<Type> GetParameterTypes(string methodName)
      {
        // An empty list makes SignalR read no arguments, so any payload shape is accepted for
        // these methods.
        return _handledMethods.Contains(methodName) ? _inner.GetParameterTypes(methodName) : [];
      }

      public Type? GetReturnType(string invocationId) => _inner.GetReturnType(invocationId);

      public Type? GetStreamItemType(string streamId) => _inner.GetStreamItemType(streamId);
    }
  }
}
