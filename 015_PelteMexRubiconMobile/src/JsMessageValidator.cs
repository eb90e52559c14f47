/*
 * Checks that a JsMessage has the fields its invoke type needs, and that whether ProxyKey is set
 * matches TypeRequiresProxy. It returns the first problem found through an out parameter instead
 * of throwing. The checks for each type run before the proxy checks, so a missing field is
 * reported before a ProxyKey mismatch. requiresProxy is set for every non-null message, even one
 * that fails.
 */
namespace PelteMex.Rubicon.Mobile;

class JsMessageValidator
{
   public static bool TryValidate(JsMessage? message, out Exception? error, out bool requiresProxy)
   {
      // A null message is the only case reported as ArgumentNullException, and it leaves
      // requiresProxy false.
      if(message == null)
      {
         error = new ArgumentNullException(nameof(message));
         requiresProxy = false;
         return false;
      }

      requiresProxy = message.TypeRequiresProxy();
      // A null ProxyKey and an empty one both count as absent.
      bool proxyKeyPresent = string.IsNullOrEmpty(message.ProxyKey) == false;
      // Types with no case here, such as InvokeDispose and InvokeDisposeAll, are checked only by
      // the ProxyKey rules below.
      switch(message.InvokeType)
      {
         case InvokeType.InvokeConstructor:
            if(ValidateField(message.AssemblyName) == false || ValidateField(message.TypeName) == false)
            {
               error = new ValidationException($"{message.InvokeType} requires {nameof(JsMessage.AssemblyName)} and {nameof(JsMessage.TypeName)}.");
               return false;
            }
            // Constructors would also fail the later ProxyKey check, but this gives an error
            // message specific to constructors.
            if(proxyKeyPresent)
            {
               error = new ValidationException($"{message.InvokeType} call is not expected to have {nameof(JsMessage.ProxyKey)}.");
               return false;
            }
            break;
         case InvokeType.InvokeSet:
         case InvokeType.InvokeGet:
            if(ValidateField(message.PropertyName) == false)
            {
               error = new ValidationException($"{message.InvokeType} requires {nameof(JsMessage.PropertyName)}");
               return false;
            }
            if(message.InvokeType == InvokeType.InvokeSet)
            {
               // Parameters can be null if the JSON sends null explicitly, and that counts as
               // zero. Zero or two parameters both fail here.
               if((message.Parameters?.Length ?? 0) != 1)
               {
                  error = new ValidationException($"{message.InvokeType} requires exactly one parameter for {nameof(JsMessage.PropertyName)}.");
                  return false;
               }
            }
            break;
         case InvokeType.InvokeMethod:
            if(ValidateField(message.MethodName) == false)
            {
               error = new ValidationException($"{message.InvokeType} requires {nameof(JsMessage.MethodName)}");
               return false;
            }
            break;
         case InvokeType.InvokeAddEvent:
            if(ValidateField(message.EventName) == false)
            {
               error = new ValidationException($"{message.InvokeType} requires {nameof(JsMessage.EventName)}");
               return false;
            }
            break;
         case InvokeType.InvokeRemoveEvent:
            if(ValidateField(message.EventKey) == false)
            {
               error = new ValidationException($"{message.InvokeType} requires {nameof(JsMessage.EventKey)}");
               return false;
            }
            break;
      }

      // This applies to method, get, set, add-event, remove-event and dispose calls.
      if(requiresProxy && proxyKeyPresent == false)
      {
         error = new ValidationException($"{nameof(JsMessage.ProxyKey)} is required for {message.InvokeType}.");
         return false;
      }

      // This catches InvokeDisposeAll and unlisted types that carry a ProxyKey.
      if(!requiresProxy && proxyKeyPresent)
      {
         error = new ValidationException($"{nameof(JsMessage.ProxyKey)} should not be set for {message.InvokeType}.");
         return false;
      }

      error = null;
      return true;

      // Only null or empty strings are rejected, so a value made only of whitespace passes.
      bool ValidateField(string? field)
      {
         if(string.IsNullOrEmpty(field))
            return false;

         return true;
      }
   }

}

/// <summary>
/// Failures of the message's content use this type, while a null message uses
/// ArgumentNullException.
/// </summary>
class ValidationException: Exception
{
   public ValidationException(string message): base(message)
   {
   }
}
