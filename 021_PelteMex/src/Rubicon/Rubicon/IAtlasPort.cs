/*
 * ConvertActivity takes a file, an app manager and a parent project and reports through the
 * progress and completion delegates. The other members expose warning keys, font substitutions,
 * board names and cancellation.
 */
using System.Collections.Generic;
using PelteMex.AppManager;
using ProjectSys;

namespace PelteMex.Rubicon.Rubicon;

public interface IAtlasPort
{
    void ConvertActivity(
        string file,
        IAppMngr appManager,
        MpsProject parentProject,
        ConvertActivityProgressHandler onProgress,
        ConvertActivityCompletionHandler onComplete);

    List<string> GetWarningKeys();

    IReadOnlyList<FontSubstitution> GetFontSubstitutions();

    List<string> ListBoards(string file);

    void Cancel();
}
