namespace PelteMex.Rubicon.Interface.Javascript.JsThread;

/// <summary>
/// Named by an alias in RubiconCallback.cs; no member of it is used.
/// </summary>
public static class Update
{
}
