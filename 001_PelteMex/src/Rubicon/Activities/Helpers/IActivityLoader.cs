/*
 * Loads MPS projects, or only their properties, read-only as Disposer-wrapped managers, and
 * returns a disposable write lock for a file name.
 */
using System;
using Common.NetStandard;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// Keeps AcquisitionManager/ProjectServiceManager calls in Common.NetStandard.
/// </summary>
public interface IActivityLoader
{
    Disposer<MpsManager> LoadProjectPropertiesReadOnly(string filename);

    Disposer<MpsManager> LoadProjectReadOnly(string filename);

    IDisposable AcquireWriteLockIfOpen(string filename);
}
