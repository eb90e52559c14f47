/*
 * Implements IAtlasPort for platforms without activity conversion. Every member throws
 * NotImplementedException naming AtlasPort, except GetFontSubstitutions, which returns an empty
 * list.
 */
using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using ProjectSys;
using PelteMex.TitanConverter;

namespace PelteMex.Rubicon.Rubicon;

public class NullAtlasPort : IAtlasPort
{
    /// <summary>
    /// Throws before either handler runs, so a caller waiting on onComplete gets no callback.
    /// </summary>
    public void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress,
        ConvertActivityCompletionHandler onComplete)
    {
        throw new NotImplementedException(
            $"{nameof(AtlasPort)}.ConvertActivity() was called on a platform that does not support activity conversion.");
    }

    public List<string> GetWarningKeys()
    {
        throw new NotImplementedException(
            $"{nameof(AtlasPort)}.{nameof(GetWarningKeys)}() was called on a platform that does not support activity conversion.");
    }

    /// <summary>
    /// Returns the shared empty array, so listing substitutions works here without an exception.
    /// </summary>
    public IReadOnlyList<FontSubstitution> GetFontSubstitutions()
    {
        return Array.Empty<FontSubstitution>();
    }

    public List<string> ListBoards(string file)
    {
        throw new NotImplementedException(
            $"{nameof(AtlasPort)}.{nameof(ListBoards)}() was called on a platform that does not support activity conversion.");
    }

    /// <summary>
    /// Cancel also throws, so callers must guard cancellation on this platform too.
    /// </summary>
    public void Cancel()
    {
        throw new NotImplementedException(
            $"{nameof(AtlasPort)}.{nameof(Cancel)}() was called on a platform that does not support activity conversion.");
    }
}
