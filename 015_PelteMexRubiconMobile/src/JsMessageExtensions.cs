using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

namespace PelteMex.Rubicon.Mobile;

public static class JsMessageExtensions
{
   /// <summary>
   /// Short, log/trace friendly description of the call the message is making (for instance
   /// "call Panel.SampleMethod #42"), used in error messages.
   /// </summary>
   public static string DescribeCall(this JsMessage message, IObjectProxyTracker proxyTracker)
   {
      // An empty key skips the tracker lookup; the proxy may still be null if the key is not
      // found.
      var proxy = string.IsNullOrEmpty(message.ProxyKey) ? null : proxyTracker.GetProxy(message.ProxyKey);
      return JsCallDescription.Create(message, proxy).ToString();
   }
}
