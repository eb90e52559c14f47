using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
///     Describes a local/online conflict returned from sync push.
/// </summary>
public record ConflictDescription
{
    /// <summary>
    ///     The local file path of the item that caused a conflict.
    /// </summary>
    required public string FilePath { get; set; }

    /// <summary>
    ///     True if the item was deleted online.
    /// </summary>
    public bool DeletedOnline { get; set; }

    /// <summary>
    ///     The <see cref="DateTime"/> that the item was last updated locally.
    /// </summary>
    public DateTime LocalLastUpdated { get; set; }

    /// <summary>
    ///     The <see cref="DateTime"/> that the item was last updated online.
    /// </summary>
    public DateTime? OnlineLastUpdated { get; set; }
}
