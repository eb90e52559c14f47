using PelteMex.Rubicon.Bmo.Api.Model;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Immutable point-in-time capture of the online folder/activity state.
/// </summary>
public sealed record OnlineSnapshot(
    IReadOnlyList<BmoFolder> Folders,
    IReadOnlyDictionary<string, BmoActivity> ActivitiesByPath);
