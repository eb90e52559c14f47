/*
 * Describes one call from JavaScript into C#, read from and written to JSON using the camelCase
 * names below. The call can construct a type, call a method, get or set a property, add or remove
 * an event, or dispose. Only the fields for that kind of call are filled in. ToString gives a
 * one-line trace of the fields that are set, and TypeRequiresProxy says which kinds must point at
 * an existing object through ProxyKey.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Mobile;

public class JsMessage
{
   [JsonPropertyName("methodName")]
   public string? MethodName { get; set; }

   [JsonPropertyName("eventName")]
   public string? EventName { get; set; }

   [JsonPropertyName("eventKey")]
   public string? EventKey { get; set; }

   /// <summary>
   /// The invoke type goes into JSON as the enum member's name, such as "InvokeMethod", rather than
   /// as a number.
   /// </summary>
   [JsonPropertyName("type")]
   [JsonConverter(typeof(JsonStringEnumConverter))]
   public InvokeType InvokeType { get; set; }

   [JsonPropertyName("typeName")]
   public string? TypeName { get; set; }

   [JsonPropertyName("propertyName")]
   public string? PropertyName { get; set; }

   [JsonPropertyName("contextName")]
   public string? ContextName { get; set; }

   [JsonPropertyName("assemblyName")]
   public string? AssemblyName { get; set; }

   [JsonPropertyName("callbackId")]
   public string? CallbackId { get; set; }

   /// <summary>
   /// This defaults to empty rather than null when the JSON leaves it out, and an empty key means
   /// no target object.
   /// </summary>
   [JsonPropertyName("proxyKey")]
   public string ProxyKey { get; set; } = string.Empty;

   [JsonPropertyName("parameters")]
   public JsonElement[] Parameters { get; set; } = [];

   /// <summary>
   /// The output always starts with the type, followed only by the fields that are not empty, for
   /// example "Type=[InvokeGet];PropertyName=[Width];ProxyKey=[k1];". Parameters are never
   /// included.
   /// </summary>
   public override string ToString()
   {
      var builder = new StringBuilder();
      builder.Append($"Type=[{InvokeType}];");
      if (!string.IsNullOrEmpty(TypeName))
         builder.Append($"TypeName=[{TypeName}];");
      if (!string.IsNullOrEmpty(MethodName))
         builder.Append($"MethodName=[{MethodName}];");
      if (!string.IsNullOrEmpty(EventKey))
         builder.Append($"EventKey=[{EventKey}];");
      if (!string.IsNullOrEmpty(EventName))
         builder.Append($"EventName=[{EventName}];");
      if (!string.IsNullOrEmpty(PropertyName))
         builder.Append($"PropertyName=[{PropertyName}];");
      if (!string.IsNullOrEmpty(ContextName))
         builder.Append($"ContextName=[{ContextName}];");
      if (!string.IsNullOrEmpty(CallbackId))
         builder.Append($"CallbackId=[{CallbackId}];");
      if (!string.IsNullOrEmpty(ProxyKey))
         builder.Append($"ProxyKey=[{ProxyKey}];");
      return builder.ToString();
   }

   /// <summary>
   /// InvokeConstructor, InvokeDisposeAll and any value not listed return false.
   /// </summary>
   internal bool TypeRequiresProxy()
      => InvokeType is InvokeType.InvokeMethod or InvokeType.InvokeGet or InvokeType.InvokeSet or InvokeType.InvokeAddEvent or InvokeType.InvokeRemoveEvent or InvokeType.InvokeDispose;
}
