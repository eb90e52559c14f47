using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Diagnostics.SupportPackage;

/// <summary>
/// Serialization of manifest.json, generated at build time: camelCase names, indented for reading
/// by support staff.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(SupportPackageManifest))]
internal partial class SupportPackageJsonContext : JsonSerializerContext
{
}
