using System.Text.Json;

namespace PelteMex.Rubicon.Utils.Extensions;

/// <summary>
/// JSON in the web shape (camelCase names, case-insensitive reading), used for service payloads,
/// stored sync state and log output.
/// </summary>
public static class JsonExtensions
{
    public static readonly JsonSerializerOptions DefaultJsonSerializerSettings = new(JsonSerializerDefaults.Web);

    public static string ToJson<T>(this T value) => JsonSerializer.Serialize(value, DefaultJsonSerializerSettings);

    /// <summary>
    /// Without throwOnError, text that does not parse as T gives default instead of an exception.
    /// </summary>
    public static T? FromJson<T>(this string json, bool throwOnError = true)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, DefaultJsonSerializerSettings);
        }
        catch (JsonException) when (!throwOnError)
        {
            return default;
        }
    }
}
