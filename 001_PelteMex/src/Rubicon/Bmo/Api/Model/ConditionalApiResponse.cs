/*
 * An immutable value record with a NotModified flag and an optional Data and ETag, which default
 * to default and null.
 */
using System.Diagnostics.CodeAnalysis;

namespace PelteMex.Rubicon.Bmo.Api.Model;

[SuppressMessage("Usage", "CA1815:Override equals and operator equals on value types", Justification = "Don't need equality comparison")]
public readonly record struct ConditionalApiResponse<T>(bool NotModified, T? Data = default, string? ETag = null)

{
}
