/*
 * Drives RubiconObject from the page side: each test posts JsMessage JSON to Invoke and reads the
 * scripts that the object sends back through the runner given to its constructor. Post waits for
 * the setSuccess or setError script that carries the message's callback id. Args parses that
 * script's argument list as JSON, so Success and Error can return its payload. Proxied objects are
 * addressed by the key stored under KeyName in each returned descriptor, so constructors, calls,
 * gets, sets, event subscriptions and dispose are chained by passing keys from one answer into the
 * next message.
 */
using System.Drawing;
using System.Text.Json;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Interop.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Mobile.JsConversion;
using PelteMex.Rubicon.Mobile.ObjectAccessors;
using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Mobile.Services.Files;
using PelteMex.Rubicon.Rubicon;

namespace Program.Tests.RubiconMobile;

/// <summary>RubiconObject and its runtime are process-wide (JsCallbackContext, execution contexts): run alone.</summary>
[CollectionDefinition(nameof(RubiconObjectTests), DisableParallelization = true)]
public class RubiconObjectCollection;

/// <summary>
/// The page's side of the bridge: JsMessage JSON posted to RubiconObject.Invoke, built on 015's own
/// InteropDotnetModule registrations, and the scripts the program runs in the page in answer.
/// </summary>
[Collection(nameof(RubiconObjectTests))]
public sealed class RubiconObjectTests : IDisposable
{
    /// <summary>
    /// The property under which each proxy descriptor carries its instance key; Key reads this
    /// property.
    /// </summary>
    private const string KeyName = "ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C";
    private readonly Autofac.IContainer _container;
    private readonly RubiconObject _page;
    /// <summary>
    /// Every script the page runner has received; it is locked because Scripts and WaitFor read it
    /// while answers to pending calls may still be adding to it.
    /// </summary>
    private readonly List<string> _scripts = [];

    public RubiconObjectTests()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterModule<InteropDotnetModule>();
        builder.RegisterInstance(new PathConfig()).As<IPathConfig>();
        _container = builder.Build();
        // The runner records each script and always answers "null", so any script that expects a
        // result from the page gets a JSON null.
        _page = new RubiconObject(script => { lock (_scripts) _scripts.Add(script); return Task.FromResult("null"); }, _container);
        JsCallbackContext.SetInitialized();
    }

    public void Dispose()
    {
        // The page is disposed before the container it resolves services from.
        _page.Dispose();
        _container.Dispose();
    }

    [Fact]
    public async Task PageDrivesEngineObjectsThroughProxies()
    {
        // InvokeConstructor answers with a descriptor listing the public members;
        // InputManagerFactory exposes only Factory.
        var factory = await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon","typeName":"PelteMex.Rubicon.Input.InputManagerFactory","callbackId":"1"}""");
        Assert.Equal(["Factory"], Success(factory, "1").GetProperty("methods").EnumerateArray().Select(m => m.GetString()));
        // Calling Factory with an empty argument array returns the input manager's proxy, whose
        // key the later calls use.
        var manager = Key(Success(await Post(Call(Key(Success(factory, "1")), "Factory", "[]", "2")), "2"));

        // The arguments are positional JSON values for AddInjectedScreenModelItem's parameters,
        // and the answer is the new item's proxy with its property names.
        var item = Success(await Post(Call(manager, "AddInjectedScreenModelItem", """[1,2,30,40,"btn-bridge","cue"]""", "3")), "3");
        Assert.Contains("Highlighted", item.GetProperty("properties").EnumerateArray().Select(p => p.GetString()));
        var key = Key(item);
        // InvokeAddEvent answers with an event key, and raising the event later sends a script
        // addressed to that key.
        var eventKey = Success(await Post($$"""{"type":"InvokeAddEvent","proxyKey":"{{key}}","eventName":"Highlight","callbackId":"4"}"""), "4").GetString();
        // A setter answers with JSON null.
        Assert.Equal(JsonValueKind.Null, Success(await Post(Set(key, "HighlightColor", "\"#00FF00FF\"", "5")), "5").ValueKind);
        Assert.Equal(JsonValueKind.Null, Success(await Post(Set(key, "Highlighted", "true", "6")), "6").ValueKind);
        // Setting Highlighted to true raises Highlight, and the callback's arguments include true
        // and the colour set just before, so the colour must be set first.
        Assert.Contains($"rubicon.RubiconService.invokeJsCallback(\"{eventKey}\", [true,\"#00FF00FF\",0,false]);", Scripts);
        Assert.True(Success(await Post($$"""{"type":"InvokeGet","proxyKey":"{{key}}","propertyName":"Highlighted","callbackId":"7"}"""), "7").GetBoolean());

        await Post($$"""{"type":"InvokeRemoveEvent","proxyKey":"{{key}}","eventKey":"{{eventKey}}","callbackId":"8"}""");
        await Post(Set(key, "Highlighted", "false", "9"));
        // After InvokeRemoveEvent, setting Highlighted back to false raises no second callback, so
        // exactly one script for this event key remains.
        Assert.Single(Scripts, s => s.Contains($"invokeJsCallback(\"{eventKey}\""));

        Assert.Equal(JsonValueKind.Null, Success(await Post($$"""{"type":"InvokeDispose","proxyKey":"{{key}}","callbackId":"10"}"""), "10").ValueKind);
        // Once disposed, the key no longer resolves, and InvokeGet answers an
        // InvalidOperationException by name.
        Assert.Equal("InvalidOperationException", Error(await Post($$"""{"type":"InvokeGet","proxyKey":"{{key}}","propertyName":"Highlighted","callbackId":"11"}"""), "11").GetProperty("name").GetString());
        // A message without proxyKey fails validation with this exact message.
        var bad = Error(await Post("""{"type":"InvokeGet","propertyName":"Highlighted","callbackId":"12"}"""), "12");
        Assert.Equal(("ValidationException", "ProxyKey is required for InvokeGet."), (bad.GetProperty("name").GetString(), bad.GetProperty("message").GetString()));
        // An unknown method name answers MissingMethodException through setError rather than
        // leaving the call unanswered.
        Assert.Equal("MissingMethodException", Error(await Post(Call(manager, "Nope", "[]", "13")), "13").GetProperty("name").GetString());
    }

    [Fact]
    public void ProxiesFromThePageArriveByKeyOrDescriptor()
    {
        // Uses the container's tracker and converter directly, without posting any messages.
        var tracker = _container.Resolve<IObjectProxyTracker>();
        var json = (JsonConverter)_container.Resolve<IRendererValueConverter>();
        var converter = new ParameterConverter(tracker, json);
        var item = new VirtualScreenModelItem(new Rectangle(1, 2, 3, 4), ScreenModelItemFlags.IsSelectable);
        // The proxy is built with the same tracker that the converter looks up keys in.
        var proxy = ObjectProxy.CreateProxyForObject(new ObjectProxyServices(converter, new ObjectAccessor(), tracker, NullLogger.Instance), item);
        JsonElement Page(string value) => JsonDocument.Parse(value).RootElement;

        // A bare key string resolves to the item for an interface type, the full serialized
        // descriptor resolves to it for the concrete type, asking for IObjectProxy returns the
        // proxy itself, and a string target keeps the key as text.
        Assert.Same(item, converter.ConvertParameter(Page($"\"{proxy.InstanceKey}\""), typeof(IScreenModelItem)));
        Assert.Same(item, converter.ConvertParameter(Page(json.SerializeObject(proxy)), typeof(VirtualScreenModelItem)));
        Assert.Same(proxy, converter.ConvertParameter(Page($"\"{proxy.InstanceKey}\""), typeof(IObjectProxy)));
        Assert.Equal(proxy.InstanceKey, converter.ConvertParameter(Page($"\"{proxy.InstanceKey}\""), typeof(string)));
    }

    [Fact]
    public async Task AsyncResultsWaitForThePageToAnswerThroughItsTracker()
    {
        var translator = Key(Success(await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon.Mobile","typeName":"PelteMex.Rubicon.Mobile.Services.TranslationService","callbackId":"1"}"""), "1"));
        // Both calls are left pending; each sends an invokeJsCallbackAsync script to
        // "translationService" and waits for the page to answer.
        var hello = Post(Call(translator, "TranslateAsync", """[{"Key":"hello","DefaultValue":"Hello"}]""", "2"));
        var bye = Post(Call(translator, "TranslateAsync", """[{"Key":"bye","DefaultValue":"Bye"}]""", "3"));
        // Finds the async callback script for the given key and reads its third argument, the
        // tracker proxy through which the page completes the call.
        async Task<string> Tracker(string key) => Key(Args(await WaitFor($"invokeJsCallbackAsync(\"translationService\", {{\"key\":\"{key}\""), "invokeJsCallbackAsync", "translationService")[2]);

        // SetResult takes the result as JSON text, so "\"Hallo\"" resolves the hello call with the
        // string Hallo.
        await Post(Call(await Tracker("hello"), "SetResult", """["\"Hallo\""]""", "4"));
        await Post(Call(await Tracker("bye"), "SetError", """["no table"]""", "5"));
        Assert.Equal("Hallo", Success(await hello, "2").GetString());
        var error = Error(await bye, "3");
        // The page's error reaches the caller as a plain Exception whose message ends with the
        // page's text after "$".
        Assert.Equal(("Exception", "JsCallbackTracker: Error from RunAsyncCallback invokation: $no table"), (error.GetProperty("name").GetString(), error.GetProperty("message").GetString()));
    }

    [Fact]
    public async Task APageErrorCodePastInt32ReachesTheWaitingCall()
    {
        var translator = Key(Success(await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon.Mobile","typeName":"PelteMex.Rubicon.Mobile.Services.TranslationService","callbackId":"1"}"""), "1"));
        var hello = Post(Call(translator, "TranslateAsync", """[{"Key":"hello","DefaultValue":"Hello"}]""", "2"));
        var tracker = Key(Args(await WaitFor("invokeJsCallbackAsync(\"translationService\""), "invokeJsCallbackAsync", "translationService")[2]);
        // 2147942402 is larger than int.MaxValue (2147483647), yet SetError still answers null and
        // passes the number into the waiting call's error message.
        Assert.Equal(JsonValueKind.Null, Success(await Post(Call(tracker, "SetError", "[2147942402]", "3")), "3").ValueKind);
        Assert.Equal("JsCallbackTracker: Error from RunAsyncCallback invokation: $2147942402", Error(await hello, "2").GetProperty("message").GetString());
    }

    [Fact]
    public async Task AMethodCallWithNullParametersIsAnswered()
    {
        var factory = Key(Success(await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon","typeName":"PelteMex.Rubicon.Input.InputManagerFactory","callbackId":"1"}"""), "1"));
        // A "parameters" value of JSON null is taken as no arguments, so Factory runs and answers
        // with the manager's methods.
        Assert.Contains("AddInjectedScreenModelItem", Success(await Post(Call(factory, "Factory", "null", "2")), "2").GetProperty("methods").EnumerateArray().Select(m => m.GetString()));
    }

    [Fact]
    public async Task AFailingConstructorReportsItsOwnException()
    {
        // No InputManagerFactory constructor matches a single argument, so the answer is
        // MissingMethodException with the type name in its message.
        var error = Error(await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon","typeName":"PelteMex.Rubicon.Input.InputManagerFactory","parameters":[1],"callbackId":"1"}"""), "1");
        Assert.Equal("MissingMethodException", error.GetProperty("name").GetString());
        Assert.Contains("InputManagerFactory", error.GetProperty("message").GetString());
    }

    [Fact]
    public async Task EngineRubiconEventsReachTheHandlersThePageRegistered()
    {
        // The constructor receives a single null argument.
        var tts = Key(Success(await Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon","typeName":"PelteMex.Rubicon.TTS.TextToSpeechInterface","parameters":[null],"callbackId":"1"}"""), "1"));
        // Reading SendOperationProgress returns an event object proxy, and RegisterHandler ties
        // that proxy to the page handler id "progress-1".
        var progressEvent = Key(Success(await Post($$"""{"type":"InvokeGet","proxyKey":"{{tts}}","propertyName":"SendOperationProgress","callbackId":"2"}"""), "2"));
        await Post(Call(progressEvent, "RegisterHandler", """["progress-1"]""", "3"));
        // A Progress of 0.5 raises the event, and the page receives invokeJsCallback("progress-1",
        // …) whose second argument carries the value under the camel-case name "progress".
        await Post(Call(tts, "VoiceInstallationProgress", """[{"Progress":0.5}]""", "4"));
        var progress = Args(await WaitFor("invokeJsCallback(\"progress-1\""), "invokeJsCallback", "progress-1")[1];
        Assert.Equal(0.5, progress.GetProperty("progress").GetDouble());
    }

    [Fact]
    public async Task ACallbackThatReturnsAValueAnswersThePageWithIt()
    {
        // Both callbacks are built from delegates, one synchronous and one returning a Task; their
        // proxies are reached by key without any constructor message.
        var length = (RubiconCallback)RubiconCallbackBuilder.Instance.Create<string, int>(text => text.Length);
        var later = (RubiconCallback)RubiconCallbackBuilder.Instance.Create<string, int>(async text => await Task.FromResult(text.Length * 2));
        // The int results come back as the strings "3" and "6", and the Task-returning callback is
        // awaited before the answer is sent.
        Assert.Equal("3", Success(await Post(Call(length.Proxy.InstanceKey, "Callback", """["abc"]""", "1")), "1").GetString());
        Assert.Equal("6", Success(await Post(Call(later.Proxy.InstanceKey, "Callback", """["abc"]""", "2")), "2").GetString());
    }

    private List<string> Scripts
    {
        // A copy is taken under the lock so callers can enumerate it while answers are still being
        // added.
        get { lock (_scripts) return [.. _scripts]; }
    }

    /// <summary>
    /// parameters is inserted as raw JSON, so it must already be a JSON array or null.
    /// </summary>
    private static string Call(string proxyKey, string method, string parameters, string id) =>
        $$"""{"type":"InvokeMethod","proxyKey":"{{proxyKey}}","methodName":"{{method}}","parameters":{{parameters}},"callbackId":"{{id}}"}""";

    /// <summary>
    /// The value is raw JSON wrapped in a one-element array, so a string value needs its own
    /// quotes.
    /// </summary>
    private static string Set(string proxyKey, string property, string value, string id) =>
        $$"""{"type":"InvokeSet","proxyKey":"{{proxyKey}}","propertyName":"{{property}}","parameters":[{{value}}],"callbackId":"{{id}}"}""";

    private static string Key(JsonElement proxy) => proxy.GetProperty(KeyName).GetString()!;

    /// <summary>Posts the message as the page does; returns the script that answers its callback id.</summary>
    private async Task<string> Post(string json)
    {
        var message = JsonSerializer.Deserialize<JsMessage>(json)!;
        await _page.Invoke(message);
        // Matches any rubicon.RubiconService.set… script whose first argument is this callback id;
        // the earliest match wins, so ids must be unique within a test, and xUnit gives each test
        // a new instance with an empty script list.
        return await WaitFor(s => s.StartsWith("rubicon.RubiconService.set") && s.Contains($"(\"{message.CallbackId}\", "), json);
    }

    private Task<string> WaitFor(string part) => WaitFor(s => s.Contains(part), part);

    private async Task<string> WaitFor(Func<string, bool> match, string what)
    {
        // Polls up to 200 times with a 25 ms delay after each miss, about 5 seconds, before timing
        // out.
        for (var i = 0; i < 200; i++, await Task.Delay(25))
        {
            if (Scripts.FirstOrDefault(match) is { } script)
                return script;
        }

        throw new TimeoutException("No script for " + what);
    }

    private static JsonElement Success(string script, string id) => Args(script, "setSuccess", id)[1];

    private static JsonElement Error(string script, string id) => Args(script, "setError", id)[1];

    /// <summary>The arguments of a rubicon.RubiconService call script, the first being <paramref name="first"/>.</summary>
    private static JsonElement[] Args(string script, string function, string first)
    {
        Assert.StartsWith($"rubicon.RubiconService.{function}(\"{first}\", ", script);
        Assert.EndsWith(");", script);
        // The text between the first '(' and the closing ");" is wrapped in brackets and parsed as
        // a JSON array, so setSuccess("2", "Hallo"); gives ["2","Hallo"] with the payload at index
        // 1; Clone keeps the elements usable independently of the parsed document.
        var args = JsonDocument.Parse("[" + script[(script.IndexOf('(') + 1)..^2] + "]").RootElement.Clone();
        return [.. args.EnumerateArray()];
    }
}
