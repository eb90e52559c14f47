namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Target account folder id and display name for an activity's online move.
/// </summary>
public readonly record struct OnlineActivityMove(int TargetFolderId, string Name);
