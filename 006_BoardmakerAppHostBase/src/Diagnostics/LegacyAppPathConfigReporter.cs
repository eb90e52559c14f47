using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Boardmaker.AppHostBase.Diagnostics;

/// <summary>
/// 7.2 had the storage directory paths configurable. 7.3 does not: the paths are fixed
/// standard locations. This reports - once, at startup - when a 7.3 install still carries
/// a leftover 7.2 'AppPathConfig' section, because 7.3 ignores it and always uses the
/// standard locations. Reported rather than silently ignored, so a site still pointing its
/// files at custom locations is not left wondering.
/// </summary>
public static class LegacyAppPathConfigReporter
{
    /// <summary>
    /// Warns once at startup when appconfig.json still has an AppPathConfig section, because those
    /// paths are now ignored.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    private const string AppConfigFileName = "appconfig.json";
    private const string SectionName = "AppPathConfig";

    public static void ReportIfPresent(string boardmakerSharedDataPath)
    {
        string appConfigPath = Path.Combine(boardmakerSharedDataPath, AppConfigFileName);

        IReadOnlyList<string> configured = ReadConfiguredValues(appConfigPath);

        // If the section is absent or holds no non-blank string values, nothing is reported.
        if (configured.Count == 0)
        {
            return;
        }

        Log.Warn("{Section} in '{Path}' is not supported in 7.3 and is ignored - the standard 7.3"
                + " locations are used instead. Content written by 7.2 may still be at the configured"
                + " paths: {Values}",
            SectionName, appConfigPath, string.Join(", ", configured));
    }

    internal static IReadOnlyList<string> ReadConfiguredValues(string appConfigPath)
    {
        try
        {
            if (!File.Exists(appConfigPath))
            {
                return Array.Empty<string>();
            }

            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(appConfigPath));

            // A section that is missing or is not a JSON object counts as nothing configured.
            if (!document.RootElement.TryGetProperty(SectionName, out JsonElement section)
                || section.ValueKind != JsonValueKind.Object)
            {
                return Array.Empty<string>();
            }

            List<string> values = new List<string>();

            foreach (JsonProperty property in section.EnumerateObject())
            {
                // Only non-blank string values are listed, each as name='value'. Numbers, nested
                // objects and empty strings are skipped.
                if (property.Value.ValueKind == JsonValueKind.String)
                {
                    string? text = property.Value.GetString();

                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        values.Add($"{property.Name}='{text}'");
                    }
                }
            }

            return values;
        }
        catch (Exception ex)
        {
            // A file that cannot be read or parsed must not block startup, so it is logged as a
            // warning and treated as empty.
            Log.Warn(ex, "Could not check {Section} in '{Path}'; continuing without it.", SectionName, appConfigPath);
            return Array.Empty<string>();
        }
    }
}
