/*
 * Converts a value to a runtime type, or deserializes a string to T.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IRendererValueConverter
{
    object ConvertTo(object value, Type toType);
    
    T DeserializeObject<T>(string value);
}
