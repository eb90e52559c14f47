/*
 * Extension methods that build file names for an activity from its Name.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public static class BmoActivityExtension
{
    public const string LocalFileExtension = ".bpf";

    /// <summary>
    /// The dot is added here, so Name "plan" with Extension "xyz" gives "plan.xyz".
    /// </summary>
    public static string GetNameWithExtension(this BmoActivity activity) => $"{activity.Name}.{activity.Extension}";
    /// <summary>
    /// Ignores Extension, so Name "plan" gives "plan.bpf".
    /// </summary>
    public static string GetLocalFileName(this BmoActivity activity) => $"{activity.Name}{LocalFileExtension}";
}
