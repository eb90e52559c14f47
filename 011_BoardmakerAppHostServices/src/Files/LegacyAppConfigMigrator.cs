/*
 * MigrateIfNeeded reads the destination file, then walks the legacy folders in order and merges
 * from the first readable one whose network section is not empty, then stops. The destination
 * object and its section are passed by ref into CopyMissingKeys, which creates them when they are
 * absent. Failures outside a single legacy read are logged as a warning and swallowed.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// Copies the <c>AppNetworkConfig</c> keys that the destination <c>appconfig.json</c>
/// lacks from the first legacy <c>appconfig.json</c> that has any of them.
/// The legacy file is only read and is left in place.
/// </summary>
public static class LegacyAppConfigMigrator
{
    private const string AppConfigFileName = "appconfig.json";

    private const string NetworkConfigKey = "AppNetworkConfig";

    public static void MigrateIfNeeded(string destinationFolder, params string[] legacyFolders)
    {
        try
        {
            var destinationPath = Path.Combine(destinationFolder, AppConfigFileName);
            var destination = Read(destinationPath);
            // A malformed destination file or a non-object section throws here, and the outer
            // catch then ends the whole migration.
            var destinationNetwork = ReadNetworkSection(destination, destinationPath);

            foreach (var legacyFolder in legacyFolders)
            {
                // Blank entries are skipped, and so is the destination folder itself, which keeps
                // a file from merging into itself.
                if (string.IsNullOrWhiteSpace(legacyFolder) || PathsEqual(legacyFolder, destinationFolder))
                    continue;

                var legacyPath = Path.Combine(legacyFolder, AppConfigFileName);
                JsonObject? legacyNetwork;
                // A missing, unreadable or malformed legacy file only skips that candidate.
                try
                {
                    legacyNetwork = ReadNetworkSection(Read(legacyPath), legacyPath);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Legacy appconfig migration: could not read '{Legacy}'; trying the next candidate.",
                        legacyPath);
                    continue;
                }

                if (legacyNetwork is null || legacyNetwork.Count == 0)
                    continue;

                var copied = CopyMissingKeys(legacyNetwork, ref destination, ref destinationNetwork);
                // The first candidate that has settings ends the search even when it adds nothing,
                // so later folders are not consulted.
                if (copied.Count == 0)
                {
                    Log.Debug("Legacy appconfig migration: '{Legacy}' has no keys the destination is missing.",
                        legacyPath);
                    return;
                }

                Write(destinationFolder, destinationPath, destination);
                Log.Info(
                    "Legacy appconfig migration: copied {Count} network setting(s) from '{Legacy}' to '{Destination}' ({Keys}). The legacy file was left in place.",
                    copied.Count, legacyPath, destinationPath, string.Join(", ", copied));
                return;
            }
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Legacy appconfig migration failed; continuing without it.");
        }
    }

    private static List<string> CopyMissingKeys(JsonObject legacyNetwork,
        ref JsonObject? destination, ref JsonObject? destinationNetwork)
    {
        var copied = new List<string>();
        // For example, a destination of {A:1} and a legacy section of {A:2,B:3} copies only B, and
        // A keeps the value 1.
        foreach (var (key, value) in legacyNetwork)
        {
            if (destinationNetwork?.ContainsKey(key) == true)
                continue;

            // When the destination file or section is missing, new objects are created here and
            // returned through the ref parameters for Write.
            destination ??= [];
            if (destinationNetwork is null)
            {
                destinationNetwork = [];
                destination[NetworkConfigKey] = destinationNetwork;
            }
            // A JsonNode can have only one parent, so the legacy value is cloned rather than moved
            // between trees.
            destinationNetwork[key] = value?.DeepClone();
            copied.Add(key);
        }

        return copied;
    }

    private static JsonObject? ReadNetworkSection(JsonObject? config, string path)
    {
        if (config?.TryGetPropertyValue(NetworkConfigKey, out var node) != true)
            return null;

        return node as JsonObject
            ?? throw new JsonException($"'{path}' must contain an object at '{NetworkConfigKey}'.");
    }

    private static JsonObject? Read(string path)
    {
        // A missing file or one holding only whitespace counts as no config rather than as an
        // error.
        if (!File.Exists(path))
            return null;

        var text = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(text))
            return null;

        return JsonNode.Parse(text)?.AsObject()
            ?? throw new JsonException($"'{path}' must contain a JSON object.");
    }

    /// <summary>
    /// Writes via a temp file and a move so an interrupted write cannot leave a
    /// half-written appconfig.json behind.
    /// </summary>
    private static void Write(string folder, string path, JsonObject config)
    {
        Directory.CreateDirectory(folder);
        // An existing .tmp file is overwritten, and it lives in the target's folder.
        var tmpPath = path + ".tmp";
        File.WriteAllText(tmpPath, config.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(tmpPath, path, overwrite: true);
    }

    /// <summary>
    /// Full paths are compared without their trailing separators. The comparison is case-sensitive
    /// on Linux and Android and ignores case elsewhere, so C:\Data\ equals c:\data on Windows.
    /// </summary>
    private static bool PathsEqual(string left, string right)
        => string.Equals(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(left)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(right)),
            OperatingSystem.IsLinux() || OperatingSystem.IsAndroid()
                ? StringComparison.Ordinal
                : StringComparison.OrdinalIgnoreCase);

    private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
}
