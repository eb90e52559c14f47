namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

/// <summary>
/// Creates the configured directories before other code depends on the file system.
/// </summary>
public interface IFilePathService
{
    /// <summary>
    /// Ensures each IPathConfig's directories exist below the base directory. It may be required to do this before the file system is usefully available.
    /// </summary>
    void EnsureFilePathsExists();
}
