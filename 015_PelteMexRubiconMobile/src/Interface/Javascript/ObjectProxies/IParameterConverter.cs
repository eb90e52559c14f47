namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

/// <summary>
/// Turns a value sent by the page into a value of a .NET parameter type.
/// </summary>
public interface IParameterConverter
{
    object? ConvertParameter(object? value, Type parameterType);
}
