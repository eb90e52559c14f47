namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// MPS project database record operations that do not require the Mouse.
/// Callers may acquire a write lock via IActivityLoader.AcquireWriteLockIfOpen before calling.
/// </summary>
public interface IProjectRecordService
{
    /// <returns>The new project's id</returns>
    int DuplicateProject(int projectId);
}
