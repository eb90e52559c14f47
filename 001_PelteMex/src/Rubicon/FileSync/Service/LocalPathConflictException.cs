using System;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Thrown when a locally initiated move or rename would overwrite another file or folder
/// on the local filesystem.
/// </summary>
public class LocalPathConflictException : InvalidOperationException
{
    /// <summary>
    /// Initializes a new instance of <see cref="LocalPathConflictException"/>.
    /// </summary>
    public LocalPathConflictException(string message) : base(message)
    {
    }
}
