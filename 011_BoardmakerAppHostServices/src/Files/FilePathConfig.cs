/*
 * Exposes every string property of IPathConfig, including properties from the interfaces it
 * extends, as a dictionary keyed by the camel-cased property name. A null value throws
 * ConfigurationException.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;
using System.Reflection;

namespace Boardmaker.AppHostServices.Files;

[RubiconObjectProxyable]
public class FilePathConfig
{
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }

    private readonly IPathConfig _pathConfig;

    public FilePathConfig(IPathConfig pathConfig)
    {
        _pathConfig = pathConfig;
    }

    public Dictionary<string, string> GetFilePathConfig()
    {
        // Reflection on an interface type omits its base interfaces' properties, so those
        // interfaces are added explicitly.
        var properties = new[] { typeof(IPathConfig) }
            .Concat(typeof(IPathConfig).GetInterfaces())
            .SelectMany(t => t.GetProperties());

        return properties
            .Where(pt => pt.PropertyType == typeof(string))
            .ToDictionary(
                pt => ToCamelCase(pt.Name),
                pt => pt.GetValue(_pathConfig) as string
                    ?? throw new ConfigurationException($"Missing {nameof(IPathConfig)}.{pt.Name} value."));
    }

    private static string ToCamelCase(string s)
    {
        var chars = s.ToCharArray();
        // Only the first character is lowered, so UserDataPath becomes userDataPath.
        chars[0] = char.ToLowerInvariant(chars[0]);
        return new string(chars);
    }
}
