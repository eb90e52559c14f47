/*
 * Bridges messages from JavaScript to C# objects and reports each outcome back to JavaScript. The
 * constructor takes shared services from the app scope, builds the parameter, exception and proxy
 * helpers, opens a child scope holding the per-connection ones, and installs them into the static
 * callback context, builders, printer factory and execution contexts. Invoke validates a message,
 * finds its proxy by key, picks an execution context and runs the requested action.
 * HandleTaskResult then writes setSuccess or setError script, keyed by the message's CallbackId,
 * through the JS invoker. Dispose shuts the execution contexts down and releases the child scope
 * once.
 */
using Autofac;
using Common.NetStandard.Diagnostics;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Interop.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile.JsConversion;
using PelteMex.Rubicon.Mobile.ObjectAccessors;
using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Mobile
{

    /**
     * Provides connection between mobile C# code and javascript functions
     * used when running a board.
     *
     * This is non-static and presented to javascript as a C# object.
     */
    public sealed class RubiconObject : IDisposable
    {
        /// <summary>
        /// Runs a string of JavaScript source and yields a task of its string reply; every result
        /// and error callback to JavaScript goes through it without being awaited.
        /// </summary>
        private readonly Func<string, Task<string>> _jsInvoker;

        // Services resolved from DI
        private readonly ILogger _logger;
        /// <summary>
        /// Child scope owned by this object: it is handed to every constructed proxy, used by the
        /// printer factory at print time, and disposed in Dispose.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Proxy registry from the app scope, keyed by ProxyKey; Invoke reads it for targets and
        /// empties or trims it on dispose messages.
        /// </summary>
        private readonly IObjectProxyTracker _proxyTracker;
        /// <summary>
        /// Single converter used to serialize results into the setSuccess script and shared with
        /// the callback context, builders and exception converter.
        /// </summary>
        private readonly JsonConverter _jsonConverter;
        private readonly ExceptionConverter _exceptionConverter;
        private readonly ObjectProxyServices _proxyServices;
        /// <summary>
        /// Makes Dispose idempotent.
        /// </summary>
        private bool _isDisposed;

        /**
         * @param jsInvoker: Function to invoke javascript function.
         */
        public RubiconObject(Func<string, Task<string>> jsInvoker, ILifetimeScope appScope)
        {
            _jsInvoker = jsInvoker;

            // Resolve shared JSON serialization settings and logger from DI
            _logger = appScope.Resolve<ILogger<RubiconObject>>();
            _proxyTracker = appScope.Resolve<IObjectProxyTracker>();
            // The interface must resolve to the concrete JsonConverter, because the parameter and
            // exception converters need that type; otherwise construction fails here.
            _jsonConverter = appScope.Resolve<IRendererValueConverter>() as JsonConverter
                ?? throw new InvalidOperationException("Failed to resolve JsonConverter from IRendererValueConverter.");
            
            // Create converters for serialization and exception handling
            var parameterConverter = new ParameterConverter(_proxyTracker, _jsonConverter);
            _exceptionConverter = new ExceptionConverter(_jsonConverter);
            // One proxy-services instance is shared by the child scope, the JS callback context,
            // both builders and every proxy created in CreateObject.
            _proxyServices = new ObjectProxyServices(parameterConverter, new ObjectAccessor(), _proxyTracker, _logger);

            // Create a new lifetime scope per board opening and register the
            // connection-specific converters/services.
            _lifetimeScope = appScope.BeginLifetimeScope(cb =>
            {
                // Registered as existing instances, so anything resolved from the child scope that
                // needs these interfaces gets the very objects built above.
                cb.RegisterInstance(parameterConverter)
                    .As<IParameterConverter>();
                cb.RegisterInstance(_proxyServices)
                    .As<IObjectProxyServices>();
            });

            // Register callback delegate with context using shared value converter
            // json and proxy services
            JsCallbackContext.SetJsCallbackContext(_jsonConverter, jsInvoker, _proxyServices);

            // Register callback and event builders
            RubiconCallbackBuilder.SetInstance(new RubiconCallbackFactory(_jsonConverter, _proxyServices));
            RubiconEventBuilder.SetInstance(new RubiconEventFactory(_jsonConverter, _proxyServices));

            // Wire up the message window printer factory to use the app scope
            // so that printing works in the mobile app where no Spool service is registered.
            // We use a closure over _lifetimeScope since it's created before this lambda executes.
            global::AtlasCore.Refactor.AppManager.MessageWindowPrinterFactory.Register(
                () => _lifetimeScope.Resolve<global::AtlasCore.Refactor.AppManager.IMessageWindowPrinter>());

            // Paired with RubiconExecutionContexts.Shutdown in Dispose.
            RubiconExecutionContexts.Initialize(appScope.Resolve<ILoggerFactory>());
        }

        /**
         * Invokes a javascript command.
         *
         * All javascript code should be executed through this call.
         */
        public Task Invoke(JsMessage message)
        {
            // requiresProxyObject reports whether this message targets an existing proxy; on a
            // failed check the error goes to JavaScript and a completed task is returned.
            if (!JsMessageValidator.TryValidate(message, out var exception, out var requiresProxyObject))
            {
                return HandleTaskException(message, exception!, "Invalid JS message.");
            }

            // Used to track the object proxy
            IObjectProxy? proxy = requiresProxyObject
                ? _proxyTracker.GetProxy(message.ProxyKey!)
                : null;
            // A key that no longer resolves is tolerated only for method and dispose calls; get,
            // set and event calls on a missing proxy are reported as errors.
            if (proxy == null && requiresProxyObject)
            {
                switch (message.InvokeType)
                {
                    case InvokeType.InvokeMethod:
                    case InvokeType.InvokeDispose:
                    case InvokeType.InvokeDisposeAll:
                        // Gracefully ignore calls against disposed proxies during board navigation.
                        _logger.LogDebug(
                            "Proxy not found for ProxyKey=[{ProxyKey}], type=[{Type}], detail=[{Detail}]. The object was likely already disposed. Returning null.",
                            message.ProxyKey, message.InvokeType, message.MethodName ?? message.EventKey);

                        // The completed task carries a null result, so JavaScript receives
                        // setSuccess with null instead of an error.
                        return HandleTaskResult(message, proxy, TaskCache<object>.CompletedTask);

                    default:
                        // Otherwise, error out.
                        var invalidOperationException = new InvalidOperationException(
                            $"Failed to find ObjectProxy for ProxyKey=[{message.ProxyKey}] and Message=[{message}]");
                        return HandleTaskException(message, invalidOperationException, "ObjectProxy not found.");
                }
            }

            // Only method and constructor calls turn their parameters into an object array; a
            // property set reads the first raw element itself.
            var parameters = (message.InvokeType is InvokeType.InvokeMethod or InvokeType.InvokeConstructor)
               ? ToObjectArray(message.Parameters)
               : null;

            // An explicit ContextName wins, then the proxy's own context, then the default.
            // Example: a constructor message with no ContextName has no proxy, so it runs on the
            // default context, and the object it creates keeps that context for later calls.
            var executionContext = string.IsNullOrEmpty(message.ContextName)
                ? (proxy?.ExecutionContext ?? RubiconExecutionContexts.DefaultExecutionContext)
                : RubiconExecutionContexts.GetExecutionContext(message.ContextName);

            // Determine what to run.
            // Start with a default successful task and override below
            // based on the Javascript Invoke command.
            Task<object?> task = TaskCache<object>.CompletedTask;
            // The placeholder already holds a null result, so the remove-event and dispose cases,
            // which run synchronously on the calling thread, report success with null.
            switch (message.InvokeType)
            {
                case InvokeType.InvokeConstructor:
                    // Creates an object proxy. This is required to track the constructed object.
                    task = executionContext.RunAsync(() => CreateObject(message, parameters!, executionContext));
                    break;
                case InvokeType.InvokeMethod:
                    task = executionContext.RunAsync(() => proxy!.InvokeMethod(message.MethodName!, parameters!));
                    break;
                case InvokeType.InvokeGet: // Returns the property
                    task = executionContext.RunAsync(() => proxy!.InvokeGet(message.PropertyName!));
                    break;
                case InvokeType.InvokeSet: // Sets the property
                    // Parameters[0] goes through as the raw JsonElement, not through
                    // ToObjectArray.
                    task = executionContext.RunAsync(() => proxy!.InvokeSet(message.PropertyName!, message.Parameters[0]));
                    break;
                case InvokeType.InvokeAddEvent: // Attaches event to object
                    // RaiseEvent becomes the handler, so each raised event is forwarded to
                    // JavaScript through JsCallbackContext.
                    task = executionContext.RunAsync(() => proxy!.InvokeAddEventHandler(message.EventName!, RaiseEvent));
                    break;
                case InvokeType.InvokeRemoveEvent:
                    // Runs outside any execution context, so an exception here leaves Invoke
                    // directly and no setError is sent.
                    proxy!.InvokeRemoveEventHandler(message.EventKey!);
                    break;
                case InvokeType.InvokeDispose: // Remove the object proxy.
                    _proxyTracker.RemoveProxy(message.ProxyKey!);
                    break;
                case InvokeType.InvokeDisposeAll: // Remove all object proxies.
                    _proxyTracker.Clear();
                    break;
                // This throw also leaves Invoke directly, before any callback is written.
                default:
                    // Throw for invalid invoke types
                    throw new InvalidOperationException($"Unexpected InvokeType '{message.InvokeType}'.");
            }

            return HandleTaskResult(message, proxy, task);
        }

        /// <summary>
        /// Boxes each JsonElement unchanged into an object slot; null or empty input gives the
        /// shared empty array. Example: two elements give an object[2] holding the same two
        /// JsonElements.
        /// </summary>
        private static object[] ToObjectArray(JsonElement[] parameters)
        {
            if (parameters is null || parameters.Length == 0)
                return Array.Empty<object>();

            var converted = new object[parameters.Length];
            for (var index = 0; index < parameters.Length; index++)
                converted[index] = parameters[index];
            return converted;
        }

        /**
         * Configures a task to send a success or error callback once it successes/failes.
         */
        private Task HandleTaskResult(JsMessage message, IObjectProxy? proxy, Task<object?> task)
        {
            // The message and proxy reach the continuation as a state tuple; ExecuteSynchronously
            // runs it on the thread that completes the task. The returned task is the continuation
            // itself, so a fault inside it surfaces there.
            return task.ContinueWith(
                (t, state) =>
                {
                    var (message, proxy) = ((JsMessage Message, IObjectProxy? Proxy))state!;
                    // Without a CallbackId the continuation throws, and JavaScript receives no
                    // success or error call.
                    var callbackId = message.CallbackId
                        ?? throw new InvalidOperationException("Can't set result/error without a CallbackId");

                    switch (t.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            var serializedResult = _jsonConverter.SerializeObject(t.Result);
                            // The serialized result is inlined as a literal argument. Example:
                            // callbackId 7 and result 5 give
                            // rubicon.RubiconService.setSuccess("7", 5);
                            InvokeJavascriptNoWait($"rubicon.RubiconService.setSuccess(\"{callbackId}\", {serializedResult});", callbackId);
                            break;

                        case TaskStatus.Faulted:
                            var faultedCall = JsCallDescription.Create(message, proxy);
                            _logger.LogError(t.Exception?.Unwrap(),
                                "HandleTaskResult: {CallVerb} {TypeName}.{MemberName} #{CallbackId} @{ProxyKeyPrefix} faulted",
                                faultedCall.Verb, faultedCall.TypeName, faultedCall.MemberName, callbackId, faultedCall.ProxyKeyPrefix);
                            // The whole AggregateException is converted for JavaScript, while only
                            // the unwrapped exception is logged.
                            InvokeJavascriptNoWait($"rubicon.RubiconService.setError(\"{callbackId}\", {_exceptionConverter.ToJsError(t.Exception!)});", callbackId);
                            break;

                        case TaskStatus.Canceled:
                            var canceledCall = JsCallDescription.Create(message, proxy);
                            _logger.LogWarning(
                                "HandleTaskResult: {CallVerb} {TypeName}.{MemberName} #{CallbackId} @{ProxyKeyPrefix} canceled",
                                canceledCall.Verb, canceledCall.TypeName, canceledCall.MemberName, callbackId, canceledCall.ProxyKeyPrefix);
                            // JavaScript receives a newly created TaskCanceledException, not the
                            // cancellation from the task.
                            InvokeJavascriptNoWait($"rubicon.RubiconService.setError(\"{callbackId}\", {_exceptionConverter.ToJsError(new TaskCanceledException())});", callbackId);
                            break;

                        default:
                            break;
                    }
                },
                (message, proxy),
                TaskContinuationOptions.ExecuteSynchronously);
        }

        private Task HandleTaskException(JsMessage message, Exception exception, string logMessage)
        {
            // No proxy is passed because none has been resolved at this point.
            var errorCall = JsCallDescription.Create(message, null);
            _logger.LogError(exception,
                "JsMessage error: {Message} {CallVerb} {TypeName}.{MemberName} #{CallbackId} @{ProxyKeyPrefix}",
                logMessage, errorCall.Verb, errorCall.TypeName, errorCall.MemberName, message.CallbackId, errorCall.ProxyKeyPrefix);
            InvokeJavascriptNoWait($"rubicon.RubiconService.setError(\"{message.CallbackId}\", {_exceptionConverter.ToJsError(exception)});", message.CallbackId!);
            // The error has already been sent to JavaScript, so Invoke's caller sees a completed
            // task.
            return Task.CompletedTask;
        }

        private void InvokeJavascriptNoWait(string javascript, string callbackId)
        {
            // The task is not awaited; the two continuations below only log a fault or
            // cancellation, and a successful run does nothing more.
            var task = _jsInvoker(javascript);
            task.ContinueWith(
                static (t, state) =>
                {
                    // Static lambdas with state tuples, so the continuations capture nothing from
                    // this instance.
                    var (logger, callbackId, javascript) = ((ILogger Logger, string CallbackId, string Javascript))state!;
                    logger.LogError(t.Exception?.Unwrap(),
                        "InvokeJs faulted #{CallbackId}: {Javascript}",
                        callbackId, Truncate(javascript, 100));
                },
                (_logger, callbackId, javascript),
                TaskContinuationOptions.OnlyOnFaulted);

            task.ContinueWith(
                static (t, state) =>
                {
                    var (logger, callbackId, javascript) = ((ILogger Logger, string CallbackId, string Javascript))state!;
                    logger.LogWarning(
                        "InvokeJs canceled #{CallbackId}: {Javascript}",
                        callbackId, Truncate(javascript, 100));
                },
                (_logger, callbackId, javascript),
                TaskContinuationOptions.OnlyOnCanceled);
        }

        /// <summary>
        /// Handler given to proxies for their events: forwards the event id and arguments to
        /// JavaScript and returns that callback's task.
        /// </summary>
        private static Task<object?> RaiseEvent(string eventId, object[] eventParams)
        {
            return JsCallbackContext.RunCallback<object>(eventId, eventParams);
        }

        /**
         * Constructs a new object proxy and adds to the proxy tracker.
         */
        private object CreateObject(JsMessage message, object[] parameters, IExecutionContext executionContext)
        {
            string assemblyName = message.AssemblyName!;
            string typeName = message.TypeName!;
            // Resolves the proxy type from the message's assembly and type names; both must be
            // set.
            Type objectType = ObjectProxy.GetProxyType(assemblyName, typeName);

            // The proxy type needs a constructor taking proxy services, lifetime scope, argument
            // array and execution context in this order, or Activator throws. The new instance
            // becomes the task result that HandleTaskResult serializes.
            var instance = Activator.CreateInstance(objectType, _proxyServices, _lifetimeScope, parameters, executionContext);
            return instance ?? throw new InvalidOperationException("Failed to create instance of " + typeName + ".");
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;

            // Execution contexts shut down before the child scope is released.
            RubiconExecutionContexts.Shutdown();
            _lifetimeScope.Dispose();
        }

        private static string Truncate(string javascript, int maxLength)
        {
            // Null or short input is returned as is; longer input keeps maxLength - 1 characters
            // plus an ellipsis. Example: 150 characters with limit 100 give 99 characters and "…",
            // 100 in all.
            return (javascript == null) || (javascript.Length <= maxLength)
                ? javascript
                : String.Concat(javascript.AsSpan(0, maxLength - 1), "…");
        }
    }
}
