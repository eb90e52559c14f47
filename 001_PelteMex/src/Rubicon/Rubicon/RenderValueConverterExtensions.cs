/*
 * Generic wrapper that passes typeof(T) to the converter and casts the returned object to T.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RenderValueConverterExtensions
    {
        public static T ConvertTo<T>(this IRendererValueConverter conveter, object value)
        {
            return (T) conveter.ConvertTo(value, typeof(T));
        }
    }
}
