using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelteMex.Rubicon.Infrastructure;

/// <summary>Reads and writes the DisableStrictSSL setting in the "AppNetworkConfig" section of a JSON
/// config file. Other sections and properties of the file are left intact.</summary>
public sealed class AppConfigFile
{
    private const string NetworkConfigKey = "AppNetworkConfig";
    private const string DisableStrictSslKey = "DisableStrictSSL";

    private readonly string _path;

    public AppConfigFile(string path) => _path = path;

    /// <summary>The stored DisableStrictSSL value, or <c>null</c> when the file has no valid value (missing,
    /// empty, key absent, or a non-boolean value).</summary>
    public bool? ReadDisableStrictSsl() => Load()?[NetworkConfigKey] is JsonObject options
           && options[DisableStrictSslKey] is JsonValue value
           && value.TryGetValue<bool>(out var disable)
               ? disable
               : null;

    /// <summary>Writes <c>DisableStrictSSL</c> into the network-config section, preserving other properties
    /// and leaving the file untouched when already up to date. The file is written to a temp file first and
    /// then moved over the original. Throws if the file contains invalid JSON or cannot be written.</summary>
    public void WriteDisableStrictSsl(bool disable)
    {
        // A missing or empty file starts from an empty object; invalid JSON throws here before
        // anything is written.
        var root = Load() ?? new JsonObject();
        // A section that is missing or not an object is replaced by a new empty object.
        if (root[NetworkConfigKey] is not JsonObject networkConfig)
        {
            networkConfig = new JsonObject();
            root[NetworkConfigKey] = networkConfig;
        }
        // Skips the write when the stored boolean already matches, so the file's timestamp and
        // formatting stay as they are.
        if (networkConfig[DisableStrictSslKey] is JsonValue current
            && current.TryGetValue<bool>(out var currentValue)
            && currentValue == disable)
            return;

        networkConfig[DisableStrictSslKey] = disable;

        // Creating the directory first lets the first write succeed on a fresh install.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        string temp = _path + ".tmp";
        // Writing to a .tmp file and then moving it over the original means a failed write leaves
        // the old file whole.
        File.WriteAllText(temp, root.ToJsonString());
        File.Move(temp, _path, overwrite: true);
    }

    /// <summary>The parsed file, or <c>null</c> when it does not exist or is empty. Invalid JSON throws.</summary>
    private JsonObject? Load()
    {
        var json = File.Exists(_path) ? File.ReadAllText(_path) : null;
        return string.IsNullOrWhiteSpace(json) ? null : JsonNode.Parse(json)!.AsObject();
    }
}
