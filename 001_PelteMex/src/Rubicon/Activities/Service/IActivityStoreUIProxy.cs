using System.Threading.Tasks;
using PelteMex.Rubicon.Activities.Models;

namespace PelteMex.Rubicon.Activities.Service;

/// <summary>
/// Proxy the activity browser UI uses to read the store.
/// </summary>
public interface IActivityStoreUIProxy
{
    /// <summary>
    /// Returns the activity tree for the activity browser,
    ///  announces the main activities root first if the folder ids file is corrupt.
    /// </summary>
    Task<ActivitiesAndFoldersResult> GetActivitiesAndFolders();
}
