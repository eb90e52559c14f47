using System.Text.RegularExpressions;

namespace PelteMex.Rubicon.Diagnostics;

/// <summary>
/// Removes secrets from diagnostic text before it is written to a log file.
/// </summary>
/// <remarks>
/// Secret-bearing WebService methods are logged by name only — the call arguments are skipped
/// entirely. The patterns scan every value because web messages travel as nested serialized JSON,
/// where a secret can sit far from the argument that named it.
/// </remarks>
public static partial class WebMessageLogRedactor
{
    /// <summary>Text used in place of a redacted value.</summary>
    public const string Mask = "***";

    /// <summary>
    /// WebService methods whose arguments carry secrets. Their names are logged, their arguments are not.
    /// </summary>
    private static readonly HashSet<string> SecretMethodNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "setTokens",
        "setStudentLogin",
        "setConnectionString",
        "setProxyCredentials",
        "performSsoLogin",
        "encrypt",
        "decrypt",
        "encryptLegacy",
        "decryptLegacy",
        "encryptLegacyProxyPassword",
        "decryptLegacyProxyPassword",
    };

    /// <summary>
    /// Masks secrets in <paramref name="value"/>. When <paramref name="methodName"/> is a
    /// secret-bearing method, the whole value is replaced by the mask.
    /// </summary>
    public static string Redact(string? methodName, string value)
    {
        // Method names match case-insensitively, so "SetTokens" is withheld just like "setTokens";
        // a null name falls through to pattern scanning.
        if (methodName is not null && SecretMethodNames.Contains(methodName))
        {
            // The argument text is never inspected here, so no pattern can miss a secret in it.
            return Mask;
        }

        // Each pattern captures the text up to the secret as "key" and keeps it, so a log still
        // shows which field held a secret, e.g. "password=hunter2&x=1" becomes "password=***&x=1".
        value = SecretFormField().Replace(value, "${key}" + Mask);
        value = SecretJsonProperty().Replace(value, "${key}" + Mask);
        // Stops at ';', the separator between connection-string parts, so settings after the key
        // survive.
        value = InstrumentationKey().Replace(value, "${key}" + Mask);
        // Runs before BearerToken: the header pattern consumes an optional scheme word such as
        // "Bearer " and masks the credential after it, and the later Bearer pass then sees only
        // the mask.
        value = AuthorizationHeader().Replace(value, "${key}" + Mask);
        value = BearerToken().Replace(value, "${key}" + Mask);

        // Runs last and without a kept prefix, catching bare tokens that no named field
        // introduced; tokens already masked above no longer start with "eyJ" and are left alone.
        return Jwt().Replace(value, Mask);
    }

    /// <summary>
    /// Redacts a web message rendered through <c>ToString()</c>, where the method name is embedded
    /// as <c>methodName=setTokens; ...</c> rather than carried as structured state.
    /// </summary>
    public static string RedactMessage(string message)
    {
        // Null and empty both yield an empty string, so callers never receive null.
        if (string.IsNullOrEmpty(message))
        {
            return string.Empty;
        }

        // Only the first methodName field is checked; a message naming a secret method in a later
        // field is still pattern-scanned by Redact.
        var methodNameMatch = MethodNameField().Match(message);
        if (methodNameMatch.Success && SecretMethodNames.Contains(methodNameMatch.Groups["name"].Value))
        {
            // Keeps the method name so the log still shows which call happened; everything else in
            // the message is dropped.
            return $"methodName={methodNameMatch.Groups["name"].Value}; {Mask}";
        }

        // Null method name forces pattern scanning even when the message names an ordinary method.
        return Redact(methodName: null, message);
    }

    // OAuth and connection-string secrets in form-encoded bodies and proxy URLs.
    [GeneratedRegex(@"(?<key>\b(?:client_secret|refresh_token|access_token|password|code_verifier)=)[^&""\s]+", RegexOptions.IgnoreCase)]
    private static partial Regex SecretFormField();

    // Secret fields inside JSON, plain or escaped (attribute, connection string and token request payloads).
    [GeneratedRegex(@"(?<key>(?<q>\\*)""(?:client_secret|refresh_token|access_token|password|code_verifier|clientSecret|refreshToken|accessToken|codeVerifier|encryptedPassword|token)\k<q>""\s*:\s*\k<q>"")(?:\\.|[^""\\])*?(?=\k<q>""\s*(?:[,}\]]|\\[nrt]|$)|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex SecretJsonProperty();

    // Application Insights instrumentation key.
    [GeneratedRegex(@"(?<key>\bInstrumentationKey=)[^;""\s]+", RegexOptions.IgnoreCase)]
    private static partial Regex InstrumentationKey();

    // Authorization header values, plain or JSON-escaped (\"Authorization\":\"Bearer ...\").
    [GeneratedRegex(@"(?<key>\bAuthorization\\*""?\s*[:=]\s*\\*""?(?:\w+\s+)?)[^""\\\s,;}]+", RegexOptions.IgnoreCase)]
    private static partial Regex AuthorizationHeader();

    // Bearer tokens that travel outside an Authorization header.
    [GeneratedRegex(@"(?<key>\bBearer\s+)[\w.~+/-]+=*", RegexOptions.IgnoreCase)]
    private static partial Regex BearerToken();

    // JSON Web Tokens, which always open with a base64-encoded JSON header.
    [GeneratedRegex(@"eyJ[\w-]+\.[\w-]+\.[\w-]*")]
    private static partial Regex Jwt();

    /// <summary>
    /// Accepts plain, quoted or backslash-escaped forms such as methodName=x, "methodName":"x" and
    /// \"methodName\":\"x\".
    /// </summary>
    [GeneratedRegex(@"\bmethodName\\*""?\s*[:=]\s*\\*""?(?<name>\w+)", RegexOptions.IgnoreCase)]
    private static partial Regex MethodNameField();
}
