using System.Text;

namespace PelteMex.Rubicon.Mobile;

/// <summary>
/// Static metadata about a single JavaScript → C# call, used for tracing and error reporting.
/// This is a record of known or inferred data about a call that is being traced/logged.
/// </summary>
internal sealed record JsCallDescription(
   InvokeType InvokeType,
   string? TypeName,
   string? MemberName,
   string? CallbackId,
   string? ProxyKeyPrefix)
{
   public const string UnknownTypeName = "?";
   public const string ConstructorMemberName = "ctor";

   // This is the maximum length of the prefix of a proxy key that will be included in the
   // JsCallDescription ToString output.
   private const int ProxyKeyPrefixLength = 8;

   /// <summary>
   /// Trace/log abbreviation characterizing the category of invoke this is.
   /// </summary>
   public string Verb => InvokeType switch
   {
      InvokeType.InvokeConstructor => "new",
      InvokeType.InvokeMethod => "call",
      InvokeType.InvokeGet => "get",
      InvokeType.InvokeSet => "set",
      InvokeType.InvokeAddEvent => "add",
      InvokeType.InvokeRemoveEvent => "remove",
      InvokeType.InvokeDispose => "dispose",
      InvokeType.InvokeDisposeAll => "disposeAll",
      _ => InvokeType.ToString()
   };

   /// <summary>
   /// Builds a description from a message and the proxy it was aimed at (if any). The type name is taken
   /// from the proxy instance when a proxy exists, otherwise short of the message's type name for
   /// constructors, and omitted for calls that need a proxy but did not give us one.
   /// </summary>
   public static JsCallDescription Create(JsMessage message, Interface.Javascript.ObjectProxies.IObjectProxy? proxy)
   {
      var member = message.InvokeType switch
      {
         InvokeType.InvokeConstructor => ConstructorMemberName,
         InvokeType.InvokeMethod => message.MethodName,
         InvokeType.InvokeGet or InvokeType.InvokeSet => message.PropertyName,
         InvokeType.InvokeAddEvent => message.EventName,
         InvokeType.InvokeRemoveEvent => message.EventKey,
         _ => null
      };

      // Constructors have no proxy yet, so the name comes from the message; calls that need a
      // proxy use the live instance's runtime type, or "?" when none was found. Other calls, such
      // as disposeAll, carry no type at all.
      var typeName = message.InvokeType == InvokeType.InvokeConstructor
         ? ShortTypeName(message.TypeName)
         : message.TypeRequiresProxy()
            ? proxy?.Instance.GetType().Name ?? UnknownTypeName
            : null;

      // Empty strings become null so ToString treats missing and blank fields alike and never
      // prints a bare separator.
      return new JsCallDescription(message.InvokeType, typeName, NullIfEmpty(member), NullIfEmpty(message.CallbackId), ToProxyKeyPrefix(message.ProxyKey));
   }

   /// <summary>
   /// Single line summary of the description, meant to be either logged or added to a trace.
   /// </summary>
   public override string ToString()
   {
      // Example output: "call Panel.SampleMethod #42 @abcdef01".
      var builder = new StringBuilder(Verb);
      if (TypeName is not null)
      {
         builder.Append(' ').Append(TypeName);
         // The member is shown only after a type name; with no type the output stays "verb #id
         // @key".
         if (MemberName is not null)
            builder.Append(InvokeType == InvokeType.InvokeRemoveEvent ? ' ' : '.').Append(MemberName);
      }
      if (CallbackId is not null)
         builder.Append(" #").Append(CallbackId);
      if (ProxyKeyPrefix is not null)
         builder.Append(" @").Append(ProxyKeyPrefix);
      return builder.ToString();
   }

   /// <summary>
   /// Keeps only the text after the last '.' or '+', so "A.B.Outer+Inner" gives "Inner" and a name
   /// with neither comes back whole.
   /// </summary>
   private static string? ShortTypeName(string? fullTypeName)
      => string.IsNullOrEmpty(fullTypeName) ? UnknownTypeName : fullTypeName[(fullTypeName.LastIndexOfAny(['.', '+']) + 1)..];

   /// <summary>
   /// At most eight characters: "abcdef0123" becomes "abcdef01", while "abc" stays "abc".
   /// </summary>
   private static string? ToProxyKeyPrefix(string? proxyKey)
      => string.IsNullOrEmpty(proxyKey) ? null : proxyKey[..int.Min(proxyKey.Length, ProxyKeyPrefixLength)];

   private static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;
}
